/*
 * Finds the table that contains a range and the column of that table under the range's first
 * column.
 */
using AtlasFormulas;
using CyriRen.Atlas6.CommonClient.AddIn.Excel;
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel.Common
{
    public class RangeHelper : IRange
    {
        public static ListColumnResult GetListColumnInRange(Microsoft.Office.Interop.Excel.Range range)
        {
            var listObject = ExcelCore.GetListObject(range);

            if (listObject != null)
            {
                var listObjectStartColumn = listObject.Range.Column;
                // Offset from the table's left edge: a table starting in column C (3) and a range
                // in column E (5) give 2.
                var columnIndex = range.Column - listObjectStartColumn;

                return new ListColumnResult(listObject, ExcelCore.GetListObjectColumnByIndex(listObject, columnIndex));
            }

            // A range outside any table yields null rather than a result with empty members.
            return null;
        }        

        public class ListColumnResult
        {
            public ListObject ListObject { get; set; }

            public ListColumn Column { get; set; }

            public ListColumnResult(ListObject listObject, ListColumn column)
            {
                this.ListObject = listObject;
                this.Column = column;
            }
        }
    }
}
