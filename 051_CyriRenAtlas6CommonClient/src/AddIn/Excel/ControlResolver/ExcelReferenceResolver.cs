/*
 * Adapts ExcelControlResolver to ReferenceResolverBase, so the base class obtains control values
 * by passing each request straight to the wrapped resolver's Resolve method.
 */
using CyriRen.Atlas6.CommonClient.AddIn.Common;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver
{
    public class ExcelReferenceResolver : ReferenceResolverBase
    {
        public ExcelReferenceResolver(ExcelControlResolver controlResolver)
        {
            ControlResolver = controlResolver;
        }

        public ExcelControlResolver ControlResolver { get; set; }


        public override ResolveControlResult GetControlValues(ResolveControlParameter parameter)
        {
            return ControlResolver.Resolve(parameter);
        }
    }
}
