/*
 * Wraps an Excel Range for report writing, formula handling and control access, exposing each
 * operation through several interfaces that share one wrapped range. The A1 address and
 * Application are captured once at construction. Operations that delete or reshape cells, such as
 * DeleteRange and ResizeRange, therefore resolve a fresh range from an address string afterwards
 * instead of reusing the old wrapper. Offset and resize helpers return new wrappers rather than
 * changing this one, and tables found in the range are wrapped as ExcelListObject.
 */
using System;
using System.Collections.Generic;
using AtlasFormulas;
using CyriRen.Atlas6.CommonClient.AddIn.Excel;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Formula;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting;
using Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas6.AddIn.Excel.Common
{
    public class ExcelRange : IReportRange, IRange, IFormulaRange, IControlRange
    {
        /// <summary>
        /// The cached Address does not follow later row or column shifts on the sheet. ToString and
        /// IReportRange.GetAddress return this snapshot.
        /// </summary>
        private ExcelRange(Range range)
        {
            Range = range;
            Address = Range.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1];
            Application = range.Application;
        }

        public override string ToString()
        {
            return Address;
        }
        

        public Range Range { get; }

        private Application Application { get; }

        private string Address { get; }

        public static ExcelRange Create(Range range)
        {
            if (range == null)
            {
                return null;
            }
            return new ExcelRange(range);
        }

        private ExcelListObject GetListObject()
        {
            return ExcelListObject.Create(AtlasFormulas.ExcelCore.GetListObject(Range));
        }

        /// <summary>
        /// A null row count passes Type.Missing so the current height is kept, and columns behave
        /// the same way. For example, Resize(null, 3) keeps the row count and makes the range 3
        /// columns wide.
        /// </summary>
        private ExcelRange Resize(int? numRows, int? numColumns)
        {
            var range = Range;
            ExcelRange resizedRange;
            if (numRows != null && numColumns != null)
            {
                resizedRange = ExcelRange.Create(range.Resize[numRows, numColumns]);
            }
            else if (numRows != null)
            {
                resizedRange = ExcelRange.Create(range.Resize[numRows]);
            }
            else
            {
                resizedRange = ExcelRange.Create(range.Resize[Type.Missing, numColumns]);
            }
            return resizedRange;
        }

        /// <summary>
        /// A null argument is passed as Type.Missing, so only the given direction moves. For
        /// example, Offset(2, null) moves two rows down in the same columns.
        /// </summary>
        private ExcelRange Offset(int? row, int? column)
        {
            if (row != null && column != null)
            {
                return ExcelRange.Create(Range.Offset[row, column]);
            }
            else if (row != null)
            {
                return ExcelRange.Create(Range.Offset[row]);
            }
            else
            {
                return ExcelRange.Create(Range.Offset[Type.Missing, column]);
            }
        }

        private ExcelWorksheet Worksheet
        {
            get
            {
                return ExcelWorksheet.Create(Range.Worksheet);
            }
        }

        /// <summary>
        /// Computes the address from the range now, unlike the Address cached at construction.
        /// </summary>
        private string GetAddress()
        {
            return Range.ExcelAddressToString();
        }

        public int Row
        {
            get { return Range.Row; }
        }

        private int Column
        {
            get { return Range.Column; }
        }

        private void SetFormula(string formula)
        {
            Range.SetFormula(formula);
        }

        private int RowCount
        {
            get { return Range.Rows.Count; }
        }

        private int ColumnCount
        {
            get { return Range.Columns.Count; }
        }

        string IReportRange.GetAddress()
        {
            return Address;
        }

        IReportListObject IReportRange.GetListObject()
        {
            return GetListObject();
        }
        

        /// <summary>
        /// Deletes every table the range belongs to, one at a time until the lookup finds none. It
        /// then removes the named workbook name if present, ungroups rows and runs the caller's
        /// deleteAction. The address is saved first so the returned wrapper is resolved afresh from
        /// it after the sheet has changed.
        /// </summary>
        public IReportRange DeleteRange(string name, Action<IReportRange> deleteAction)
        {
            var range = GetAddress();
            var listObject = AtlasFormulas.ExcelCore.GetListObject(Range);
            while(listObject != null)
            {
                listObject.ClearListObjectFilters();
                listObject.Delete();
                listObject = AtlasFormulas.ExcelCore.GetListObject(Range);
            }

            // GetName result is null-checked, so a name that does not exist is skipped.
            var workBookName = Application.GetName(name);
            workBookName?.Delete();
            AtlasFormulas.ExcelCore.UngroupRows(Range);
            deleteAction(this);
            return Create(AtlasFormulas.ExcelCore.GetRange(range, Application));
        }

        /// <summary>
        /// The new size is measured from the range's top-left cell. The address is taken before
        /// resizeAction runs, and the range is looked up again from it, so the result reflects the
        /// sheet after the callback.
        /// </summary>
        public IReportRange ResizeRange(int rows, int columns, Action<IReportRange> resizeAction)
        {
            var range = Range.Resize[rows, columns];
            var addressStr = range.ExcelAddressToString();
            resizeAction(Create(range));
            range = AtlasFormulas.ExcelCore.GetRange(addressStr, Application);
            return Create(range);
        }

        void IReportRange.SetData(object[,] data)
        {
            Range.Value2 = data;
        }

        /// <summary>
        /// Adds the name to the active workbook's Names, pointing at this range; the remaining
        /// optional arguments are left as Missing.
        /// </summary>
        void IReportRange.CreateName(string name)
        {
            var range = Range;
            Application.ActiveWorkbook.Names.Add(name, range, Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing, Type.Missing, Type.Missing);
        }

        /// <summary>
        /// startRow and endRow are row offsets from the top of this range, both inclusive, and the
        /// width is kept. Example: range starting at A10 with startRow 2 and endRow 5 gives 4 rows,
        /// sheet rows 12 to 15. The first of these is taken as the header row.
        /// </summary>
        IReportListObject IReportRange.ConvertToListObject(string listObjectName, int startRow, int endRow)
        {
            var listObjectRange = Range;

            var numRows = endRow - startRow + 1;
            var rowStartPointer = listObjectRange.Offset[startRow, 0];

            var sourceRange = rowStartPointer.Resize[numRows];
            var lo = listObjectRange.Worksheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, sourceRange,
                Type.Missing, XlYesNoGuess.xlYes);

            lo.Name = listObjectName;
            return ExcelListObject.Create(lo);
        }

        object IReportRange.Style
        {
            set { Range.Style = value; }
        }

        string IReportRange.Formula { set => SetFormula(value); }


        /// <summary>
        /// After grouping, sets the sheet's outline summary rows to appear above each group.
        /// </summary>
        void IReportRange.GroupRows()
        {
            Range.GroupRows();
            this.Worksheet.Worksheet.SetOutlineSummaryRow(XlSummaryRow.xlSummaryAbove);
        }

        void IReportRange.IndentFirstColumn(int indent)
        {
            // Only the first column of each row is indented.
            Range.Rows.Resize[Type.Missing, 1].InsertIndent(indent);
        }

        void IReportRange.InsertEntireColumn()
        {
            Range.EntireColumn.Insert();
        }

        void IReportRange.InsertEntireRow()
        {
            Range.EntireRow.Insert();
        }

        void IReportRange.DeleteEntireColumn()
        {
            Range.EntireColumn.Delete();
        }

        void IReportRange.DeleteEntireRow()
        {
            Range.EntireRow.Delete();
        }

        public RangeRect GetRangeRect()
        {
            return new RangeRect(Row, Column, RowCount, ColumnCount);
        }

        /// <summary>
        /// Skips the offset when both offsets are null, but always resizes. For example,
        /// GetOffsetCell(1, null) moves one row down and shrinks to a single cell.
        /// </summary>
        public IReportRange OffsetResize(int? offsetRow, int? offsetColumn, int? resizeRowCount, int? resizeColumnCount)
        {
            var range = this;

            if (offsetRow != null || offsetColumn != null)
            {
                range = Offset(offsetRow, offsetColumn);
            }

            return range.Resize(resizeRowCount, resizeColumnCount);
        }

        public IReportRange GetOffsetCell(int? offsetRow, int? offsetColumn)
        {
            return OffsetResize(offsetRow, offsetColumn, 1, 1);
        }

        void IFormulaRange.SetWrapText(bool isWrap)
        {
            Range.SetWrapText(isWrap);
        }

        bool IFormulaRange.IsInListObject => Range.GetListObject() != null;

        string IFormulaRange.Formula
        {
            get
            {
                return Range.GetFormula();
            }
            set
            {
                SetFormula(value);
            }
        }

        /// <summary>
        /// Returns null when the range is not inside a table column.
        /// </summary>
        IFormulaListColumn IFormulaRange.GetListColumn()
        {
            var result = RangeHelper.GetListColumnInRange(Range);
            if (result != null)
            {
                return ExcelListColumn.Create(result.ListObject, result.Column);
            }

            return null;
        }

        IControlRange IControlRange.Offset(int? row, int? column)
        {
            return Offset(row, column);
        }

        IControlRange IControlRange.Resize(int? numRows, int? numColumns)
        {
            return Resize(numRows, numColumns);
        }

        IControlListObject IControlRange.GetListObject()
        {
            return GetListObject();
        }

        /// <summary>
        /// Returns cells from this range located by searching for the given text fragment. The
        /// search runs lazily as the caller enumerates the results.
        /// </summary>
        public IEnumerable<IFormulaRange> GetNativeFormulaCells()
        {
            foreach (var cell in AtlasFormulas.ExcelCore.FindInRange("IFERROR(NOT(CONCATENATE", Range))
            {
                var formulaRange = ExcelRange.Create(cell);
                if (formulaRange != null)
                {
                    yield return formulaRange;
                }
            }
        }

        public void ClearContent()
        {
            Range.ClearContents();
        }

        IEnumerable<object> IControlRange.GetValues(bool isFormatted)
        {
            return Range.ExtractRangeValues(isFormatted);
        }

        int IControlRange.Row => Row;
    }
}
