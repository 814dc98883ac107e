/*
 * Wraps an Aspose.Cells table so report and control code can resize it, fill it and set its totals
 * without Excel. Instances come only from Create and share the workbook and its WorkbookEvents
 * with the range and column wrappers they hand out. A report first calls Transform to size the
 * table, then UpdateData to write the header and rows, then formatting and totals. Transform
 * reports each sheet row insertion or deletion to WorkbookEvents so other wrappers can track the
 * shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Cells;
using Aspose.Cells.Tables;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Excel;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    /// <summary>
    /// Adapts one Aspose.Cells table to the report and control interfaces.
    /// </summary>
    public class AsposeListObject : IReportListObject, IListObject, IControlListObject
    {
        private AsposeListObject(ListObject listObject, Workbook workbook, WorkbookEvents workbookEvents)
        {
            ListObject = listObject;
            Workbook = workbook;
            WorkbookEvents = workbookEvents;
        }

        /// <summary>
        /// Returns null for a null table, so a lookup that finds no table passes straight through.
        /// </summary>
        public static AsposeListObject Create(ListObject listObject, Workbook workbook, WorkbookEvents workbookEvents)
        {
            return listObject == null ? null : new AsposeListObject(listObject, workbook, workbookEvents);
        }

        public ListObject ListObject { get; }

        private Workbook Workbook { get; }

        private WorkbookEvents WorkbookEvents { get; }

        /// <summary>
        /// The sheet is reached through the data range, so row insertions and deletions act on the
        /// table's own sheet.
        /// </summary>
        private Worksheet Worksheet => ListObject.DataRange.Worksheet;

        public string Name => ListObject.DisplayName;

        public int ColumnCount => ListObject.ListColumns.Count;

        /// <summary>
        /// The table's whole area, 1-based, header and totals included.
        /// </summary>
        public static RangeRect GetListObjectRect(ListObject listObject)
        {
            // Aspose positions are 0-based, so one is added to each. For example, StartRow 2,
            // EndRow 5, StartColumn 0, EndColumn 3 give row 3, column 1, 4 rows and 4 columns.
            return new RangeRect(listObject.StartRow + 1, listObject.StartColumn + 1, listObject.EndRow - listObject.StartRow + 1, listObject.EndColumn - listObject.StartColumn + 1);
        }

        public RangeRect GetRangeRect()
        {
            return GetListObjectRect(ListObject);
        }

        public AsposeRange DataBodyRange => AsposeRange.Create(ListObject.DataRange, Workbook, WorkbookEvents);

        public bool ShowHeaders
        {
            get => ListObject.ShowHeaderRow;
            set => ListObject.ShowHeaderRow = value;
        }

        /// <summary>
        /// No filter is set when a workbook runs without Excel, so there is none to clear.
        /// </summary>
        public void ClearColumnFilters()
        {
        }

        public AsposeListColumn GetColumnByIndex(int columnIndex)
        {
            return AsposeListColumn.Create(Workbook, ListObject, ListObject.ListColumns[columnIndex], WorkbookEvents);
        }

        public AsposeListColumn GetColumnByName(string columnName)
        {
            return AsposeListColumn.Create(Workbook, ListObject, ListObject.ListColumns[columnName], WorkbookEvents);
        }

        /// <summary>
        /// The given row count includes the header. Data rows are added or removed as whole sheet
        /// rows at the end of the data body, so cells below the table move with it; the table then
        /// spans the given columns.
        /// </summary>
        void IReportListObject.Transform(IReportRange startRange, int numRows, int numColumns, int rowOffset)
        {
            ClearColumnFilters();
            var dataRange = ListObject.DataRange;
            // The old values are cleared first, so rows kept from a larger earlier report hold no
            // stale data.
            dataRange.Value = null;

            var currentRows = dataRange.RowCount;
            // At least one data row is kept even for a header-only result. For example, numRows 10
            // gives 9 data rows, and numRows 1 or 0 gives 1.
            var dataRows = Math.Max(numRows - 1, 1);
            if (dataRows > currentRows)
            {
                // Rows go in after the last current data row. With FirstRow 5 and 4 rows, 5 more
                // for 9 are inserted at 0-based row 9. The event is told 1-based row 10.
                Worksheet.Cells.InsertRows(dataRange.FirstRow + currentRows, dataRows - currentRows, true);
                WorkbookEvents.OnInsertRow(dataRange.FirstRow + currentRows + 1, dataRows - currentRows);
            }
            else if (dataRows < currentRows)
            {
                // Surplus rows are removed from the end. With FirstRow 5, 6 rows and 2 wanted, 4
                // rows go from 0-based row 7, reported to the event as row 8.
                Worksheet.Cells.DeleteRows(dataRange.FirstRow + dataRows, currentRows - dataRows, true);
                WorkbookEvents.OnDeleteRow(dataRange.FirstRow + dataRows + 1, currentRows - dataRows);
            }

            var startRow = ListObject.StartRow;
            var startColumn = ListObject.StartColumn;
            // The new last row counts the header and totals rows when shown. For example, startRow
            // 0, a header, 9 data rows and no totals give endRow 9.
            var endRow = startRow + (ShowHeaders ? 1 : 0) + dataRows - 1 + (ListObject.ShowTotals ? 1 : 0);
            ListObject.Resize(startRow, startColumn, endRow, startColumn + numColumns - 1, ShowHeaders);
        }

        /// <summary>
        /// Expects Transform to have sized the table. The arrays are written at their own size from
        /// the table's first cells, so larger arrays spill past the table.
        /// </summary>
        void IReportListObject.UpdateData(object[,] headerRow, object[,] dataRows)
        {
            if (ShowHeaders)
            {
                Worksheet.Cells.CreateRange(ListObject.StartRow, ListObject.StartColumn, 1, headerRow.GetLength(1)).Value = headerRow;
            }

            // An empty data array writes nothing and leaves the cleared data row blank.
            if (dataRows.GetLength(0) > 0)
            {
                var dataRange = ListObject.DataRange;
                Worksheet.Cells.CreateRange(dataRange.FirstRow, dataRange.FirstColumn, dataRows.GetLength(0), dataRows.GetLength(1)).Value = dataRows;
            }
        }

        /// <summary>
        /// Without Excel there is no table format to carry over: the report is written unformatted.
        /// </summary>
        IListObjectFormat IReportListObject.GetFormat(ClientQuery previousQuery, ClientQuery query, bool isCompactReport)
        {
            return null;
        }

        void IReportListObject.ApplyFormat(IListObjectFormat format, ClientQuery query, bool isInteractive)
        {
            // With GetFormat returning null here, no format is applied. The autofilter buttons are
            // shown only for an interactive report.
            format?.ApplyFormat(query, this);
            ListObject.ShowAutoFilter = isInteractive;
        }

        List<object> IReportListObject.GetListObjectHeaders()
        {
            return ListObject.ListColumns.Select(column => (object)column.Name).ToList();
        }

        /// <summary>
        /// Totals are set only when there is exactly one aggregation per column. A first column
        /// with no aggregation holds the label.
        /// </summary>
        void IReportListObject.SetTotals(string totalLabel, IList<Aggregation> totals)
        {
            // When the counts differ, nothing is changed and the totals row stays as it was.
            if (totals.Count == ListObject.ListColumns.Count)
            {
                // All None hides the totals row. For example, [None, Sum, Count] with label
                // "Total" shows the row with "Total" in the first column, a sum in the second and
                // a count in the third.
                if (totals.Any(total => total != Aggregation.None))
                {
                    ListObject.ShowTotals = true;
                    for (var i = 0; i < totals.Count; i++)
                    {
                        // Only Sum and Count are mapped; any other aggregation leaves the column
                        // with no calculation.
                        var calculation = TotalsCalculation.None;
                        switch (totals[i])
                        {
                            case Aggregation.Sum:
                                calculation = TotalsCalculation.Sum;
                                break;
                            case Aggregation.Count:
                                calculation = TotalsCalculation.Count;
                                break;
                        }

                        if (i == 0 && calculation == TotalsCalculation.None)
                        {
                            ListObject.ListColumns[i].TotalsRowLabel = totalLabel;
                        }
                        else
                        {
                            ListObject.ListColumns[i].TotalsCalculation = calculation;
                        }
                    }
                }
                else
                {
                    ListObject.ShowTotals = false;
                }
            }
        }

        /// <summary>
        /// The interface members forward to the public ones, so both paths return the same
        /// wrappers.
        /// </summary>
        IControlRange IControlListObject.DataBodyRange => DataBodyRange;

        IControlListColumn IControlListObject.GetColumnByName(string columnName) => GetColumnByName(columnName);

        IControlListColumn IControlListObject.GetColumnByIndex(int columnIndex) => GetColumnByIndex(columnIndex);
    }
}
