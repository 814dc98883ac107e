/*
 * Adapts a GetControlValueDelegate to ReferenceResolverBase: GetControlValues forwards each
 * parameter to the delegate given at construction and returns its result unchanged.
 */
using System.Xml.Serialization;

using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.AddIn.Common;

using Telerik.Windows.Controls;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class ReferenceResolver : ReferenceResolverBase
    {
        public ReferenceResolver(GetControlValueDelegate getControlValuesCallback) => GetControlValuesCallback = getControlValuesCallback;

        private GetControlValueDelegate GetControlValuesCallback { get; set; }

        public override ResolveControlResult GetControlValues(ResolveControlParameter parameter) => GetControlValuesCallback(parameter);
    }
}
