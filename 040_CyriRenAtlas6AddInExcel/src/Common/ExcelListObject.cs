/*
 * Wraps an Excel table (ListObject) so that report, formula and control code can rebuild and
 * format it through interfaces. A report rewrite calls Transform first, which clears filters,
 * deletes every data row and re-inserts the required number of rows without overlapping other
 * tables. It then calls UpdateData to write the header and body values. GetFormat and ApplyFormat
 * choose and apply a full or basic table format, and SetTotals configures the totals row. Column
 * and range access for controls is delegated to ExcelListColumn and ExcelRange wrappers built over
 * the same ListObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AtlasFormulas;
using CyriRen.Atlas6.AddIn.Excel.ReportWriter;
using CyriRen.Atlas6.CommonClient.AddIn.Excel;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using Microsoft.Office.Interop.Excel;
using ListObject = Microsoft.Office.Interop.Excel.ListObject;

namespace CyriRen.Atlas6.AddIn.Excel.Common
{
    public class ExcelListObject : IReportListObject, IListObject, IControlListObject
    {
        private ExcelListObject(ListObject listObject)
        {
            ListObject = listObject;
        }

        public ListObject ListObject { get; }

        /// <summary>
        /// Returns null for a null ListObject, so callers such as GetCollidingListObjectBelow can
        /// pass a "not found" result straight through.
        /// </summary>
        public static ExcelListObject Create(ListObject listObject)
        {
            if (listObject == null)
            {
                return null;
            }
            return new ExcelListObject(listObject);
        }

        /// <summary>
        /// First sheet row of the whole table range, which is the header row when headers are
        /// shown. It is used to measure the gap to a colliding table.
        /// </summary>
        private int Row
        {
            get { return ListObject.Range.Row; }
        }

        private ExcelRange DataBodyRange
        {
            get
            {
                return ExcelRange.Create(ListObject.DataBodyRange);
            }
        }

        /// <summary>
        /// Deletes the whole sheet rows under the body, not just table cells, so DataBodyRange
        /// becomes null afterwards. Nothing happens when the table already has no body.
        /// </summary>
        private void RemoveListObjectDataRows()
        {
            if (ListObject.DataBodyRange != null)
            {
                ListObject.Range.ClearFormats();
                ListObject.DataBodyRange.Clear();
                // in excel, if the listobject is added with no data rows, deleting all rows of the listobject will collapse the whole listobject row.
                ListObject.DataBodyRange.EntireRow.Delete();
            }
        }

        /// <summary>
        /// Sets the column count, then grows the body to the given number of data rows, splitting
        /// insertions so they never run into another table lying in the rows being added.
        /// </summary>
        private void Resize(int rows, int columns)
        {
            var listObject = ListObject;
            // For example, a 3-column table resized to 5 gives deltaColumns 2 and a range resize;
            // an equal count skips the resize.
            var deltaColumns = columns - listObject.Range.Columns.Count;
            if (deltaColumns < 0 || deltaColumns > 0)
            {
                var resizeRange = listObject.Range.Resize[System.Type.Missing, columns];
                listObject.Resize(resizeRange);
            }

            if (rows > 0)
            {
                var localRows = rows;

                // add one dummy row if the listobject DataBodyRange is null.
                const string dummyAlphabet = "a";
                // Writing a value into the first cell under the header makes Excel create a
                // one-row body, which counts as one of the requested rows.
                if (listObject.DataBodyRange == null)
                {
                    // the range offset must move down 1 row, as in row 1 there is only the header row.
                    listObject.HeaderRowRange.Offset[1]
                        .Resize[1, 1].Value2 = dummyAlphabet;
                    localRows -= 1;   
                }

                // resize listObject in respect of any collidings with other existing listObjects.
                // insert more rows at the bottom of the DataBodyRange until the required number of rows is added. 
                // To avoid overlapping cells, the ListObject range must first extend downwards until it reaches the previous ListObject's row, then the ListObject's rows insertion
                // is determined by its DataBodyRange.
                if (listObject.DataBodyRange == null)
                {
                    // Reached only if the dummy write did not produce a body; the loop below needs
                    // DataBodyRange to resize from.
                    throw new Exception("ListObject's DataBodyRange cannot be null");
                }
                while (localRows > 0)
                {
                    // Spans localRows rows starting at the body's first row, which is the block of
                    // sheet rows the next insertion would cover.
                    var resizedRange = listObject.DataBodyRange.Resize[localRows];

                    var collidingListObjectBelow = this.GetCollidingListObjectBelow(resizedRange.EntireRow);
                    if (collidingListObjectBelow != null)
                    {
                        // Example: the body starts at row 3, 4 rows remain and another table
                        // begins at row 5. That gives 5 - 3 = 2, so 2 rows are inserted now and
                        // the remaining 2 are handled on the next pass, once the other table has
                        // shifted down.
                        var rowsTillCollidingListObject = collidingListObjectBelow.Row - resizedRange.Row;
                        var rowsToInsert = Math.Min(localRows, rowsTillCollidingListObject);
                        if (rowsToInsert>0)
                        {
                            resizedRange = resizedRange.Resize[rowsToInsert];
                            resizedRange.EntireRow.Insert(XlInsertShiftDirection.xlShiftDown);
                        }
                        else
                        {
                            // Happens when the colliding table starts at or above the body's first
                            // row, leaving no free row to insert.
                            throw new Exception("Rows to insert is negative. Should never occur");
                        }
                        localRows -= rowsToInsert;
                        
                    }
                    else
                    {
                        resizedRange.EntireRow.Insert();
                        // No table intersects, so all remaining rows are inserted in one step and
                        // the loop ends.
                        localRows -= localRows;
                    }
                }   
            }
        }
        

        /// <summary>
        /// Scans every other table on the sheet, matched by name, and returns the one whose range
        /// intersects the given rows and has the smallest starting row number, meaning the one
        /// nearest the top. Returns null when none intersects.
        /// </summary>
        private ExcelListObject GetCollidingListObjectBelow(Range range)
        {
            var thisListObject = this;
            var ws = range.Worksheet;
            ListObject lowestCollidingListObject = null;
            var app = ListObject.Application;
            foreach (ListObject lo in ws.ListObjects)
            {
                if (!lo.Name.Equals(thisListObject.Name))
                {
                    var listObjectRange = lo.Range;
                    if (range.CellsIntersect(listObjectRange, app))
                    {
                        if (lowestCollidingListObject == null)
                        {
                            lowestCollidingListObject = lo;
                        }
                        else if (lo.Range.Row < lowestCollidingListObject.Range.Row)
                        {
                            lowestCollidingListObject = lo;
                        }
                    }
                }
            }

            return ExcelListObject.Create(lowestCollidingListObject);
        }

        private string Name
        {
            get { return ListObject.Name; }
        }

        public bool ShowHeaders
        {
            get => ListObject.ShowHeaders;
            set
            {
                ListObject.ShowHeaders = value;
            }
        }

        public void ClearColumnFilters()
        {
            ListObject.ClearListObjectFilters();
        }
        

        string IReportListObject.Name
        {
            get { return Name; }
        }

        /// <summary>
        /// Expects rows to include the header row, so only rows - 1 data rows are created. Filters
        /// are cleared before the existing data rows are deleted and the body is rebuilt.
        /// </summary>
        void IReportListObject.Transform(IReportRange reportRange, int rows, int columns, int rowOffset)
        {
            ClearColumnFilters();
            var dataRows = rows - 1;
            RemoveListObjectDataRows();
            Resize(dataRows, columns);
        }

        void IReportListObject.UpdateData(object[,] headerRow, object[,] dataRows)
        {
            // Clears the whole sheet row, including cells beyond the table's columns, before the
            // new header values are written.
            ListObject.HeaderRowRange.EntireRow.ClearContents();
            ListObject.HeaderRowRange.Value2 = headerRow;
            
            if (ListObject.ShowTotals)
            {
                ListObject.TotalsRowRange.EntireRow.ClearContents();
            }

            // With zero data rows nothing is written to the body. Otherwise the array is assigned
            // to DataBodyRange, so its size should match the body Transform produced.
            if (dataRows.GetLength(0) > 0)
            {
                ListObject.DataBodyRange.Value2 = dataRows;
            }

            
        }

        /// <summary>
        /// Uses the full format only when the query's presentation is a ReportPresentationBase. The
        /// full format is the default there, and the style's IsRetainFullFormat overrides it when
        /// set. A null query or any other presentation gets the basic format.
        /// </summary>
        IListObjectFormat IReportListObject.GetFormat(ClientQuery previousQuery, ClientQuery currentQuery, bool isCompactReport)
        {
            var isFullFormat = false;
            if (currentQuery != null)
            {
                if (currentQuery.Presentation is ReportPresentationBase presentation)
                {
                    isFullFormat = true;
                    var style = presentation.Style;
                    if (style != null)
                    {
                        if (style.IsRetainFullFormat.HasValue)
                        {
                            isFullFormat = style.IsRetainFullFormat.Value;
                        }
                    }
                }
            }

            if (isFullFormat)
            {
                return ReportWriter.ListObjectFormat.CreateFormat(previousQuery,ListObject, ListObject.Application, isCompactReport);

            }

            return new BasicListObjectFormat(previousQuery, ListObject, ListObject.Application)
            {
                IsCompactReport = isCompactReport
            };
        }

        /// <summary>
        /// Without a format object, the default format is applied. In both cases the autofilter
        /// buttons are shown only for interactive reports.
        /// </summary>
        void IReportListObject.ApplyFormat(IListObjectFormat format, ClientQuery currentQuery, bool isInteractive)
        {
            var listObject = ListObject;
            if (listObject != null)
            {
                if (format != null)
                {
                    format.ApplyFormat(currentQuery, this);
                }
                else
                {
                    ReportWriter.ListObjectFormat.ApplyDefaultFormat(currentQuery, listObject);
                }
                listObject.ShowAutoFilter = isInteractive;
            }
        }

        List<object> IReportListObject.GetListObjectHeaders()
        {
            return ListObjectFormat.GetListObjectHeaders(ListObject);
        }

        /// <summary>
        /// Does nothing unless there is exactly one aggregation per table column. If every entry is
        /// None, the totals row is hidden. Sum and Count map to Excel totals, and any other value
        /// maps to no calculation. Example: [None, Sum, Count] with label "Total" shows "Total"
        /// under column 1, a sum under column 2 and a count under column 3.
        /// </summary>
        void IReportListObject.SetTotals(string totalLabel, IList<Aggregation> totalAggregation)
        {
            if (totalAggregation.Count == ListObject.ListColumns.Count)
            {
                if (totalAggregation.Any(total => total != Aggregation.None))
                {
                    ListObject.ShowTotals = true;
                    for (var i = 0; i < totalAggregation.Count; i++)
                    {
                        var xlTotalsCalculation = XlTotalsCalculation.xlTotalsCalculationNone;
                        switch (totalAggregation[i])
                        {
                            case Aggregation.Sum:
                                xlTotalsCalculation = XlTotalsCalculation.xlTotalsCalculationSum;
                                break;
                            case Aggregation.Count:
                                xlTotalsCalculation = XlTotalsCalculation.xlTotalsCalculationCount;
                                break;
                        }

                        if ((i == 0) && (xlTotalsCalculation == XlTotalsCalculation.xlTotalsCalculationNone))
                        {
                            // ListColumns is 1-based, hence i + 1. The label goes in the first
                            // column only when that column has no calculation.
                            ListObject.ListColumns[(i + 1)].Total.Value = totalLabel;
                        }
                        else
                        {
                            ListObject.ListColumns[(i + 1)].TotalsCalculation = xlTotalsCalculation;
                        }
                    }
                }
                else
                {
                    ListObject.ShowTotals = false;
                }
            }
        }

        public RangeRect GetRangeRect()
        {
            return ExcelRange.Create(ListObject.Range).GetRangeRect();
        }

        IControlRange IControlListObject.DataBodyRange => DataBodyRange;

        IControlListColumn IControlListObject.GetColumnByName(string columnName)
        {
            return ExcelListColumn.Create(ListObject, ListObject.GetListObjectColumnByName(columnName));
        }

        IControlListColumn IControlListObject.GetColumnByIndex(int columnIndex)
        {
            return ExcelListColumn.Create(ListObject, ListObject.GetListObjectColumnByIndex(columnIndex));
        }
    }
}
