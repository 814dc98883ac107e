/*
 * Extension methods that connect Aspose.Cells tables (ListObject) with ranges. They turn a table's
 * inclusive start and end row and column indices into counts, build a Range over the table's area,
 * add a table that covers a given range, and select a range given by an address string.
 */
using Aspose.Cells;
using Aspose.Cells.Tables;
using System;

namespace CyriRen.Atlas6.Scheduler.MVM.Common
{
    public static class Extension
    {
        public static int GetRowCount(this ListObject lo)
        {
            // Start and end rows are both inclusive, so a table on rows 2 to 5 has 5 - 2 + 1 = 4
            // rows.
            return lo.EndRow - lo.StartRow + 1;
        }

        public static int GetColumnCount(this ListObject lo)
        {
            return lo.EndColumn - lo.StartColumn + 1;
        }

        public static Range GetRange(this ListObject lo)
        {
            // Reaches the worksheet through DataRange, then spans StartRow to EndRow and
            // StartColumn to EndColumn of the table.
            return lo.DataRange.Worksheet.Cells.CreateRange(lo.StartRow, lo.StartColumn, lo.GetRowCount(), lo.GetColumnCount());
        }

        public static Range GetRange(this Cells cells, ListObject lo)
        {
            return cells.CreateRange(lo.StartRow, lo.StartColumn, lo.GetRowCount(), lo.GetColumnCount());
        }
        public static ListObject AddTable(this ListObjectCollection collections, Range cells, bool hasHeader)
        {
            // Add takes inclusive end indices, so a range that starts at row 3 with 4 rows ends at
            // row 3 + 4 - 1 = 6. The returned index is then used to fetch the new table.
            var id = collections.Add(cells.FirstRow, cells.FirstColumn, cells.FirstRow + cells.RowCount - 1, cells.FirstColumn + cells.ColumnCount - 1, hasHeader);
            return collections[id];
        }

        public static void SelectRange(this Worksheet sheet, string address)
        {
            var range = sheet.Cells.CreateRange(address);
            sheet.SelectRange(range.FirstRow, range.FirstColumn, range.RowCount, range.ColumnCount, true);
        }
    }
}
