/*
 * Keeps an Excel range together with a label for it and its sheet name. The label is the defined
 * name's local text when built from a Name, or the range's address text when built from a bare
 * Range. The two static factories are the only way to create one, since both constructors are
 * private.
 */
using AtlasFormulas;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel
{
    public class ControlDetails
    {
        public static ControlDetails CreateForName( Name name )
        {
            return new ControlDetails( name );
        }

        public static ControlDetails CreateForRange( Range range )
        {
            return new ControlDetails( range );
        }

        private ControlDetails( Name name )
        {
            Worksheet worksheet = name.RefersToRange.Worksheet;
            RangeName = ExcelCore.GetLocalNameString( name );
            SheetName = worksheet.Name;
            Range = name.RefersToRange;                       
        }

        private ControlDetails( Range range )
        {
            Worksheet worksheet = range.Worksheet;
            RangeName = ExcelCore.ExcelAddressToString( range );
            SheetName = worksheet.Name;
            Range = range;
        }

    
        /// <summary>
        /// RangeName and SheetName can be reassigned after construction, while Range is fixed by
        /// the constructor.
        /// </summary>
        public string RangeName { get; set; }
        public string SheetName { get; set; }
        public Range Range { get; private set; }
    }
}
