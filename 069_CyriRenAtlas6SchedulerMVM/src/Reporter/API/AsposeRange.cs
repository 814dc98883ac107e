/*
 * Wraps an Aspose.Cells Range so that report, formula and control code can read, reshape, fill and
 * restructure a block of a worksheet through one object. Aspose holds positions zero-based, while
 * Row, Column, Left, Top, Right and Bottom are one-based, so methods that build a new range from
 * them subtract 1 again. Each wrapper registers itself with a shared WorkbookEvents object, row
 * and column inserts or deletes are reported to that object, and derived wrappers (offsets,
 * resizes, single cells, tables, the sheet) receive the same instance. DeleteRange and ResizeRange
 * capture an address first, run a caller callback, then resolve a fresh wrapper from that address.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Aspose.Cells;
    using Aspose.Cells.Tables;
    using CommonClient.AddIn.Excel;
    using CommonClient.AddIn.Excel.Formula;
    using CommonClient.AddIn.Excel.Reporting;
    using CommonClient.AddIn.Excel.ControlResolver;

    public class AsposeRange : IReportRange, IRange, IFormulaRange, IAsposeRange, IControlRange
    {
        #region Constructors

        /// <summary>
        /// Private so that construction goes through Create, which filters out null ranges; every
        /// instance is registered with the shared events object as it is built.
        /// </summary>
        private AsposeRange(Range range, WorkbookEvents events)
        {
            Range = range;
            this.WorkbookEvents = events;
            this.WorkbookEvents.Register(this);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Returns null instead of throwing when range is null, so callers chaining lookups must
        /// check the result.
        /// </summary>
        public static AsposeRange Create(Range range, Workbook workbook, WorkbookEvents events)
        {
            if (range == null)
            {
                return null;
            }

            return new AsposeRange(range, events) { Workbook = workbook };
        }

        public static AsposeRange Create(Cell cell, Workbook workbook, WorkbookEvents events)
        {
            if (cell == null)
            {
                return null;
            }

            // Turns a single cell into a 1x1 range at its zero-based row and column.
            return Create(cell.Worksheet.Cells.CreateRange(cell.Row, cell.Column, 1, 1), workbook, events);
        }

        #endregion Public Methods

        #region Private Properties

        private WorkbookEvents WorkbookEvents { get; }

        #endregion Private Properties

        #region Public Properties

        public Range Range { get; set; }

        #endregion Public Properties

        private Workbook Workbook { get; set; }

        private string Address
        {
            get
            {
                return Range.RefersTo;
            }
        }

        public int Left
        {
            get
            {
                return Column;
            }
        }

        public int Right
        {
            get
            {
                // One-based last column, e.g. FirstColumn 2 (Column 3) with 3 columns gives 3 + 3
                // - 1 = 5.
                return Column + ColumnCount - 1;
            }
        }

        public int Top
        {
            get
            {
                return Row;
            }
        }

        public int Bottom
        {
            get
            {
                // One-based last row, e.g. FirstRow 9 (Row 10) with 4 rows gives 10 + 4 - 1 = 13.
                return Row + RowCount - 1;
            }
        }

        public int RowCount
        {
            get
            {
                return Range.RowCount;
            }
        }

        public int ColumnCount
        {
            get
            {
                return Range.ColumnCount;
            }
        }

        private int Row
        {
            get
            {
                return GetRow(Range);
            }
        }

        private int Column
        {
            get
            {
                return GetColumn(Range);
            }
        }

        /// <summary>
        /// Picks the first table touching this range and maps the range's left column to a table
        /// column by its distance from the table's data start, e.g. data starting at column 2 and
        /// range at column 4 gives index 2. This assumes the range starts inside the table's
        /// columns.
        /// </summary>
        AsposeListColumn GetListColumn()
        {
            ListObject listObject = GetTablesInRange(Range).FirstOrDefault();
            if (listObject != null)
            {
                int startColumn = GetColumn(listObject.DataRange);
                int columnOfRange = Column - startColumn;
                ListColumn listColumn = listObject.ListColumns[columnOfRange];

                return AsposeListColumn.Create(this.Workbook, listObject, listColumn, this.WorkbookEvents);
            }

            return null;
        }

        #region Public Properties

        public AsposeWorksheet Worksheet
        {
            get
            {
                return AsposeWorksheet.Create(Range.Worksheet, Workbook, this.WorkbookEvents);
            }
        }

        #endregion Public Properties

        #region Public Methods

        public AsposeListObject GetListObject()
        {
            // Only the first intersecting table is wrapped; null when no table overlaps.
            return GetTablesInRange(Range).Select(listobject => AsposeListObject.Create(listobject, Workbook, this.WorkbookEvents)).FirstOrDefault();
        }

        private void SetFormula(string formula)
        {
            // Only the top-left cell receives the formula, whatever the range size.
            Cell cell = Range[0, 0];
            if (cell != null)
            {
                cell.Formula = formula;
            }
        }

        #endregion Public Methods

        #region Private Methods

        public AsposeRange Resize(int? numRows, int? numColumns)
        {
            // Only the row count is checked; null keeps the current row count.
            if (numRows?.CompareTo(0) < 0)
            {
                throw new ArgumentException("Cannot resize negative rows");
            }

            // The top-left corner stays fixed and only the size changes; null for either dimension
            // keeps the current value.
            return Create(Range.Worksheet.Cells.CreateRange(Row - 1, Column - 1, numRows ?? Range.RowCount, numColumns ?? Range.ColumnCount), Workbook, this.WorkbookEvents);
        }

        public AsposeRange Offset(int? rowOffset, int? columnOffset)
        {
            // Null offsets count as 0 and the size is kept, so Offset(1, null) moves the block
            // down one row.
            return Create(Range.Worksheet.Cells.CreateRange(Row + (rowOffset ?? 0) - 1, Column + (columnOffset ?? 0) - 1, Range.RowCount, Range.ColumnCount), Workbook, this.WorkbookEvents);
        }

        /// <summary>
        /// Lazy iterator that tests each table on the range's sheet for overlap with the range
        /// using one-based rectangles.
        /// </summary>
        private static IEnumerable<ListObject> GetTablesInRange(Range range)
        {
            var rn = range;
            var ws = range.Worksheet;

            var rangeRect = new RangeRect(GetRow(rn), GetColumn(rn), rn.RowCount, rn.ColumnCount);

            foreach (var lst in ws.ListObjects)
            {
                if (range.Worksheet.Index == ws.Index && AsposeListObject.GetListObjectRect(lst).IntersectsWith(rangeRect))
                {
                    yield return lst;
                }
            }
        }

        /// <summary>
        /// Converts Aspose's zero-based FirstRow to the one-based row used by RangeRect and the
        /// public properties.
        /// </summary>
        private static int GetRow(Range rn)
        {
            return rn.FirstRow + 1;
        }

        private static int GetColumn(Range rn)
        {
            return rn.FirstColumn + 1;
        }

        private void DeleteName(string name)
        {
            Workbook.Worksheets.Names.Remove(name);
        }

        private void DeleteListObjects()
        {
            // ToList materializes the matching tables before any are removed, so removing from
            // ListObjects does not change the collection the lazy query is still walking.
            foreach (var lst in GetTablesInRange(Range).ToList())
            {
                var index = Range.Worksheet.ListObjects.IndexOf(lst);
                Range.Worksheet.ListObjects.RemoveAt(index);

                //workaround to delete all content within range as DeleteListObject only dumps the flat file outside of the previous object
                Range.Worksheet.Cells.CreateRange(lst.StartRow, lst.StartColumn, lst.EndRow - lst.StartRow + 1, lst.EndColumn - lst.StartColumn + 1).Value = null;
            }
        }

        /// <summary>
        /// Returns null unless the address parses and names an existing worksheet, so an address
        /// without a sheet part gives no range.
        /// </summary>
        private AsposeRange GetRange(string address)
        {
            var excelAddress = ExcelAddress.Parse(address);
            if (excelAddress != null)
            {
                var ws = this.Workbook.Worksheets[excelAddress.SheetName];
                if (ws != null)
                {
                    return Create(ws.Cells.CreateRange(address), Workbook, this.WorkbookEvents);
                }
            }

            return null;
        }

        #endregion Private Methods

        #region Public Methods

        public string GetName()
        {
            return this.Range.Name;
        }

        public void InsertRows(int numRows)
        {
            var rn = Range;

            // Inserts at the range's zero-based first row with references updated, then reports
            // the one-based row to WorkbookEvents.
            rn.Worksheet.Cells.InsertRows(rn.FirstRow, numRows, true);
            WorkbookEvents.OnInsertRow(rn.FirstRow + 1, numRows);
        }

        public void DeleteRows(int numRows)
        {
            var rn = Range;

            rn.Worksheet.Cells.DeleteRows(rn.FirstRow, numRows, true);
            WorkbookEvents.OnDeleteRow(rn.FirstRow + 1, numRows);
        }

        public void InsertColumns(int numColumns)
        {
            var rn = Range;

            rn.Worksheet.Cells.InsertColumns(rn.FirstColumn, numColumns, true);
            WorkbookEvents.OnInsertColumn(rn.FirstColumn + 1, numColumns);
        }

        public void DeleteColumns(int numColumns)
        {
            var rn = Range;

            rn.Worksheet.Cells.DeleteColumns(rn.FirstColumn, numColumns, true);
            WorkbookEvents.OnDeleteColumn(rn.FirstColumn + 1, numColumns);
        }

        private object Value
        {
            get
            {
                return Range.Value;
            }

            set
            {
                Range.Value = value;
            }
        }

        /// <summary>
        /// First cell of the range, used by the wrap-text setter.
        /// </summary>
        private Cell Cell => Range[0, 0];

        #region Native Formula Helpers

        /// <summary>
        /// Builds 1x1 ranges from each initialized cell's absolute position for GetCells.
        /// </summary>
        private IEnumerable<Range> EnumerateRanges()
        {
            return EnumerateCells()
                   .Select(cell => this.Range.Worksheet.Cells.CreateRange(cell.Row, cell.Column, 1, 1));
        }

        public IEnumerable<Cell> EnumerateCells()
        {
            for (var row = 0; row < Range.RowCount; row++)
            {
                for (var col = 0; col < Range.ColumnCount; col++)
                {
                    // GetCellOrNull returns null for cells never created, and those are skipped,
                    // so the count can be below RowCount times ColumnCount.
                    var cell = Range.GetCellOrNull(row, col);
                    if (cell != null)
                    {
                        yield return cell;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike EnumerateCells, null cells are kept so every list has ColumnCount entries aligned
        /// with the range's columns.
        /// </summary>
        public IEnumerable<IList<Cell>> EnumerateRows()
        {
            for (var row = 0; row < Range.RowCount; row++)
            {
                var list = new List<Cell>();
                for (var col = 0; col < Range.ColumnCount; col++)
                {
                    var cell = Range.GetCellOrNull(row, col);
                    list.Add(cell);
                }

                yield return list;
            }
        }
        #endregion Native Formula Helpers

        /// <summary>
        /// startRow and endRow are offsets from the range's first row, and the table spans the full
        /// width with a header row. Last() takes the table just added, assuming Add appends, and
        /// columns are auto-fitted across the whole sheet.
        /// </summary>
        IReportListObject ConvertToListObject(string listObjectName, int startRow, int endRow)
        {
            var ws = this.Range.Worksheet;

            ws.ListObjects.Add(this.Range.FirstRow + startRow, this.Range.FirstColumn, this.Range.FirstRow + endRow, this.Range.FirstColumn + this.ColumnCount - 1, true);
            var tbl = ws.ListObjects.Last();
            tbl.TableStyleType = TableStyleType.TableStyleMedium2;

            tbl.DisplayName = listObjectName;

            ws.AutoFitColumns();

            return AsposeListObject.Create(tbl, this.Workbook, this.WorkbookEvents);
        }

        private IEnumerable<AsposeRange> GetCells()
        {
            return EnumerateRanges()
                .Select(rn => Create(rn, Workbook, WorkbookEvents))
                .Where(n => n != null);
        }

        /// <summary>
        /// Yields each defined name whose range lies on this sheet and overlaps this range; names
        /// that resolve to no range are skipped.
        /// </summary>
        public IEnumerable<string> GetNamesInRange()
        {
            var rect = GetRangeRect();

            foreach (var name in this.Workbook.Worksheets.Names)
            {
                var rn = name.GetRange();
                if (rn != null && rn.Worksheet == Range.Worksheet)
                {
                    var rect2 = new RangeRect(GetRow(rn), GetColumn(rn), rn.RowCount, rn.ColumnCount);
                    if (rect.IntersectsWith(rect2))
                    {
                        yield return name.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Recalculates before reading, so a formula cell returns a fresh result rather than
        /// whatever value was last stored.
        /// </summary>
        public static object ResolveValue(Cell cell)
        {
            CalculateCell(cell);
            return cell.Value;
        }

        public static void CalculateCell(Cell cell)
        {
            cell.Calculate(true, null);
        }

        #endregion Public Methods

        #region IReportRange

        void IReportRange.CreateName(string name)
        {
            Range.Name = name;
        }

        IReportListObject IReportRange.GetListObject()
        {
            return GetListObject();
        }

        IReportRange IReportRange.DeleteRange(string name, Action<IReportRange> deleteAction)
        {
            // The address is captured before anything is removed, because the callback may shift
            // or delete the cells this Range points to.
            var address = this.Address;

            DeleteListObjects();
            DeleteName(name);

            // Converts one-based Row to zero-based first and last rows, e.g. Row 5 with 3 rows
            // ungroups zero-based rows 4 to 6.
            Range.Worksheet.Cells.UngroupRows(Row - 1, Row + Range.RowCount - 2, true);

            deleteAction.Invoke(this);

            // Returns a new wrapper on the saved address, or null if it does not resolve.
            return GetRange(address);
        }

        IReportRange IReportRange.ResizeRange(int numRows, int numColumns, Action<IReportRange> resizeAction)
        {
            // New block anchored at the same top-left corner with the requested size; its address
            // is kept so the result can be re-resolved after the callback.
            var rangeResize = Range.Worksheet.Cells.CreateRange(Row - 1, Column - 1, numRows, numColumns);
            var address = rangeResize.RefersTo;

            resizeAction.Invoke(Create(rangeResize, Workbook, WorkbookEvents));

            return GetRange(address);
        }

        /// <summary>
        /// Writes one row at a time: each row of the 2D array is copied into a flat array and
        /// imported horizontally. For a range at B3 (Row 3, Column 2), data row 1 lands at
        /// zero-based row 3, column 1.
        /// </summary>
        void IReportRange.SetData(object[,] data)
        {
            var range = Range;
            var numCols = data.GetLength(1);
            
            for (var row = 0; row < data.GetLength(0); row++)
            {
                var rowData = new object[numCols];
                for (var col = 0; col < numCols; col++)
                {
                    rowData[col] = data[row, col];
                }

                range.Worksheet.Cells.ImportObjectArray(rowData, Row + row - 1, Column - 1, false);
            }
        }

        IReportListObject IReportRange.ConvertToListObject(string listObjectName, int startRow, int endRow)
        {
            return ConvertToListObject(listObjectName, startRow, endRow);
        }

        RangeRect IReportRange.GetRangeRect()
        {
            return GetRangeRect();
        }

        private RangeRect GetRangeRect()
        {
            return new RangeRect(Row, Column, RowCount, ColumnCount);
        }

        public override string ToString()
        {
            return Range.RefersTo;
        }

        #endregion IReportRange

        #region IFormulaRange

        string IReportRange.Formula
        {
            set
            {
                SetFormula(value);
            }
        }

        /// <summary>
        /// An indent of 0 returns at once, leaving existing indent levels unchanged; otherwise each
        /// first-column cell gets the level through a copy of its style.
        /// </summary>
        void InsertIndent(int indent)
        {
            if (indent == 0)
                return;

            for (var row = 0; row < Range.RowCount; row++)
            {
                var cell = Range[row, 0];
                if (cell != null)
                {
                    var style = cell.GetStyle();
                    if (style != null)
                    {
                        style.IndentLevel = indent;
                        cell.SetStyle(style);
                    }
                }
            }
        }

        public void IndentFirstColumn(int indent)
        {
            // Narrows to the first column, keeping the row count, before indenting.
            this.Resize(null, 1).InsertIndent(indent);
        }

        void IReportRange.GroupRows()
        {
            // Groups the range's rows, zero-based from Row - 1 to the last row.
            Range.Worksheet.Cells.GroupRows(Row - 1, Row + Range.RowCount - 2);
            if (Range?.Worksheet?.Outline != null && Range.Worksheet.Outline.SummaryRowBelow)
            {
                // Turning SummaryRowBelow off puts the outline's summary row above each group.
                Range.Worksheet.Outline.SummaryRowBelow = false;
            }
        }

        void IReportRange.InsertEntireColumn()
        {
            // Inserts as many whole columns as the range spans at its first column, moving its
            // contents right.
            InsertColumns(ColumnCount);
        }

        void IReportRange.InsertEntireRow()
        {
            InsertRows(RowCount);
        }

        void IReportRange.DeleteEntireColumn()
        {
            DeleteColumns(ColumnCount);
        }

        void IReportRange.DeleteEntireRow()
        {
            var rowCount = this.RowCount;
            this.DeleteRows(rowCount);
        }

        object IReportRange.Style
        {
            set
            {
                // Only Aspose Style objects are applied, with every style attribute; any other
                // value is ignored.
                var nativeStyle = value as Style;
                if (nativeStyle != null)
                    this.Range.ApplyStyle(nativeStyle, new StyleFlag { All = true });
            }
        }

        string IReportRange.GetAddress()
        {
            return this.Address;
        }

        public IReportRange OffsetResize(int? offsetRow, int? offsetColumn, int? resizeRowCount, int? resizeColumnCount)
        {
            // need native tracking within cell validator. This is to track that this.Range does not get replaced by an automated insert
            AsposeRange range = this;
            // Offset is skipped when both offsets are null, so only Resize builds a new range.
            if (offsetRow != null || offsetColumn != null)
            {
                range = this.Offset(offsetRow, offsetColumn);
            }

            return range.Resize(resizeRowCount, resizeColumnCount);
        }

        public IReportRange GetOffsetCell(int? offsetRow, int? offsetColumn)
        {
            // Returns a single cell at the given offset from the top-left corner.
            return OffsetResize(offsetRow, offsetColumn, 1, 1);
        }

        void IFormulaRange.SetWrapText(bool isWrap)
        {
            // Only the first cell's wrap setting is changed.
            var style = Cell.GetStyle();
            style.IsTextWrapped = isWrap;
            Cell.SetStyle(style);
        }
        #endregion IFormulaRange

        #region IFormulaRange

        bool IFormulaRange.IsInListObject
        {
            get
            {
                return GetTablesInRange(Range).Any();
            }
        }

        IFormulaListColumn IFormulaRange.GetListColumn()
        {
            return GetListColumn();
        }

        string IFormulaRange.Formula
        {
            get
            {
                // Null when the top-left cell has never been created.
                return Range.GetCellOrNull(0, 0)?.Formula;
            }

            set
            {
                SetFormula(value);
            }
        }

        IEnumerable<IFormulaRange> IFormulaRange.GetNativeFormulaCells()
        {
            return GetCells();
        }
        #endregion IFormulaRange

        #region IAsposeRange

        IAsposeWorksheet IAsposeRange.Worksheet => Worksheet;

        #endregion IAsposeRange

        #region IControlRange

        int IControlRange.Row => Row;

        IControlListObject IControlRange.GetListObject()
        {
            return GetListObject();
        }

        public void ClearContent()
        {
            this.Range.Value = null;
        }

        IControlRange IControlRange.Offset(int? row, int? column)
        {
            return Offset(row, column);
        }
        IControlRange IControlRange.Resize(int? numRows, int? numColumns)
        {
            return Resize(numRows, numColumns);
        }

        /// <summary>
        /// Yields the recalculated value of each initialized cell in row-major order; uninitialized
        /// cells give no entry.
        /// </summary>
        IEnumerable<object> IControlRange.GetValues(bool isFormatted)
        {
            foreach (var cell in EnumerateCells())
            {
                yield return ResolveValue(cell);
            }
        }

        #endregion IControlRange
    }
}
