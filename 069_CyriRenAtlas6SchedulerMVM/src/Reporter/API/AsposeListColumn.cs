/*
 * Wraps an Aspose.Cells table column so the add-in's control, list-column and formula interfaces
 * can read its name and the cells under its header. Create returns null instead of throwing when
 * the workbook, table or column is missing. The data-body range is worked out from the column's
 * current full range minus any header and totals row, then wrapped together with the workbook and
 * the shared workbook events.
 */
using Aspose.Cells;
using Aspose.Cells.Tables;
using CyriRen.Atlas6.CommonClient.AddIn.Excel;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    public class AsposeListColumn : IControlListColumn, IListColumn, IFormulaListColumn
    {
        private AsposeListColumn(Workbook workbook, ListObject listObject, ListColumn column, WorkbookEvents workbookEvents)
        {
            Workbook = workbook;
            ListObject = listObject;
            Column = column;
            WorkbookEvents = workbookEvents;
        }

        public static AsposeListColumn Create(Workbook workbook, ListObject listObject, ListColumn column, WorkbookEvents workbookEvents)
        {
            if (workbook == null || listObject == null || column == null)
                return null;
            return new AsposeListColumn(workbook, listObject, column, workbookEvents);
        }

        private Workbook Workbook { get; }

        private ListObject ListObject { get; set; }

        private ListColumn Column { get; set; }

        private WorkbookEvents WorkbookEvents { get; set; }
        
        IControlRange IControlListColumn.DataBodyRange => DataBodyRange;

        public string Name => Column.Name;

        /// <summary>
        /// Recomputed on every access, so it follows the table if rows are added or removed after
        /// this wrapper was created.
        /// </summary>
        public AsposeRange DataBodyRange => AsposeRange.Create(GetDataRange(Column, ListObject), Workbook, WorkbookEvents);

        /// <summary>
        /// Trims the header row from the top and the totals row from the bottom, keeping one column
        /// wide; e.g. a column range starting at row 4 with 10 rows, header and totals both shown,
        /// becomes 8 rows starting at row 5.
        /// </summary>
        public static Range GetDataRange(ListColumn listColumn, ListObject listObject)
        {
            Range range = listColumn.Range;

            int firstRow = range.FirstRow;
            int rows = range.RowCount;

            if (listObject.ShowHeaderRow)
            {
                firstRow++;
                rows--;
            }

            if (listObject.ShowTotals)
            {
                rows--;
            }

            return range.Worksheet.Cells.CreateRange(firstRow, range.FirstColumn, rows, 1);
        }

        IFormulaRange IFormulaListColumn.DataBodyRange => DataBodyRange;
    }
}
