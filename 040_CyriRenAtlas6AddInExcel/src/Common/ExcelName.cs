/*
 * Wraps an interop Name so it can be deleted; Create turns null into null, so a wrapper always
 * holds a name.
 */
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel.Common
{
    public class ExcelName
    {
        private ExcelName(Name name)
        {
            Name = name;
        }

        public static ExcelName Create(Microsoft.Office.Interop.Excel.Name name)
        {
            if (name == null)
            {
                return null;
            }

            return new ExcelName(name);
        }

        public void Delete()
        {
            Name.Delete();
        }

        private Name Name { get; set; }
    }
}
