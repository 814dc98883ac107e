// Stands in for Aspose.Cells' Worksheet, Cells, Outline, CellArea, FindOptions and ShiftType:
// the members the Atlas parts call, over a ClosedXML worksheet. Rows and columns are 0-based as
// in Aspose; ClosedXML's are 1-based.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aspose.Cells.Tables;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public enum ShiftType { None, Down, Left, Right, Up }

    public enum LookInType { Formulas, Values, OnlyFormulas }

    public enum LookAtType { Contains, EntireContent, StartWith, EndWith }

    public struct CellArea
    {
        public int StartRow;
        public int StartColumn;
        public int EndRow;
        public int EndColumn;
    }

    public class FindOptions
    {
        internal CellArea? Area { get; private set; }
        public bool CaseSensitive { get; set; }
        public bool SearchNext { get; set; } = true;
        public LookInType LookInType { get; set; }
        public LookAtType LookAtType { get; set; }

        public void SetRange(CellArea area)
        {
            Area = area;
        }
    }

    public class Outline
    {
        private readonly IXLWorksheet _sheet;

        internal Outline(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public bool SummaryRowBelow
        {
            get => _sheet.Outline.SummaryVLocation == XLOutlineSummaryVLocation.Bottom;
            set => _sheet.Outline.SummaryVLocation = value ? XLOutlineSummaryVLocation.Bottom : XLOutlineSummaryVLocation.Top;
        }
    }

    public class Worksheet
    {
        internal Worksheet(Workbook workbook, IXLWorksheet sheet)
        {
            Workbook = workbook;
            Xl = sheet;
            Cells = new Cells(this);
            ListObjects = new ListObjectCollection(this);
            Outline = new Outline(sheet);
        }

        internal IXLWorksheet Xl { get; }

        public Workbook Workbook { get; }

        public string Name
        {
            get => Xl.Name;
            set => Xl.Name = value;
        }

        public int Index => Xl.Position - 1;

        public Cells Cells { get; }

        public ListObjectCollection ListObjects { get; }

        public Outline Outline { get; }

        public ArrayList GetSelectedRanges()
        {
            var list = new ArrayList();
            foreach (var range in Xl.SelectedRanges)
            {
                list.Add(Cells.Wrap(range));
            }
            return list;
        }

        public void SelectRange(int startRow, int startColumn, int totalRows, int totalColumns, bool removeOthers)
        {
            if (removeOthers)
            {
                Xl.SelectedRanges.RemoveAll();
            }
            Xl.SelectedRanges.Add(Xl.Range(startRow + 1, startColumn + 1, startRow + totalRows, startColumn + totalColumns));
        }

        public void AutoFitColumns()
        {
            Xl.ColumnsUsed().AdjustToContents();
        }
    }

    public class Cells : IEnumerable
    {
        private readonly Dictionary<(int, int), Cell> _cells = new Dictionary<(int, int), Cell>();

        internal Cells(Worksheet worksheet)
        {
            Worksheet = worksheet;
        }

        internal Worksheet Worksheet { get; }

        private IXLWorksheet Xl => Worksheet.Xl;

        internal Range Wrap(IXLRange range)
        {
            return CreateRange(range.RangeAddress.FirstAddress.RowNumber - 1, range.RangeAddress.FirstAddress.ColumnNumber - 1,
                range.RowCount(), range.ColumnCount());
        }

        /// <summary>The cell at a 0-based position; one object per position while it is in use.</summary>
        public Cell this[int row, int column]
        {
            get
            {
                if (!_cells.TryGetValue((row, column), out var cell))
                {
                    cell = new Cell(Worksheet, row, column);
                    _cells[(row, column)] = cell;
                }
                return cell;
            }
        }

        public Cell this[string cellName]
        {
            get
            {
                var address = Xl.Cell(cellName).Address;
                return this[address.RowNumber - 1, address.ColumnNumber - 1];
            }
        }

        /// <summary>Cells that hold a value or a formula.</summary>
        internal IEnumerable<Cell> UsedCells()
        {
            return Xl.CellsUsed(XLCellsUsedOptions.Contents)
                .Select(c => this[c.Address.RowNumber - 1, c.Address.ColumnNumber - 1]);
        }

        internal IEnumerable<Cell> FormulaCells()
        {
            return Xl.CellsUsed(XLCellsUsedOptions.Contents, c => c.HasFormula)
                .Select(c => this[c.Address.RowNumber - 1, c.Address.ColumnNumber - 1]);
        }

        /// <summary>
        /// Row and column moves make the cached cells stale: they are dropped, and callers read cells again.
        /// </summary>
        private void Moved()
        {
            _cells.Clear();
        }

        /// <summary>
        /// Only cells that hold a value or a formula are counted here, while Aspose.Cells counts
        /// every instantiated cell, styled empty ones included.
        /// </summary>
        public int Count => Xl.CellsUsed(XLCellsUsedOptions.Contents).Count();

        private IXLRange Used => Xl.RangeUsed(XLCellsUsedOptions.Contents);

        public int MinRow => (Used?.RangeAddress.FirstAddress.RowNumber ?? 1) - 1;
        public int MinColumn => (Used?.RangeAddress.FirstAddress.ColumnNumber ?? 1) - 1;
        public int MaxRow => (Used?.RangeAddress.LastAddress.RowNumber ?? 0) - 1;
        public int MaxColumn => (Used?.RangeAddress.LastAddress.ColumnNumber ?? 0) - 1;

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            return new Range(Worksheet, firstRow, firstColumn, totalRows, totalColumns);
        }

        /// <summary>An A1 address, with or without a sheet name, '=' or '$'.</summary>
        public Range CreateRange(string address)
        {
            var text = address.TrimStart('=');
            var bang = text.LastIndexOf('!');
            if (bang >= 0)
            {
                text = text.Substring(bang + 1);
            }
            return Wrap(Xl.Range(text.Replace("$", string.Empty)));
        }

        /// <summary>
        /// Finds the next cell after previousCell (row by row) whose formula (or value) holds the text.
        /// </summary>
        public Cell Find(object what, Cell previousCell, FindOptions findOptions)
        {
            // SearchNext is read by nothing here, so each call searches forward from previousCell;
            // in Aspose.Cells setting it to false searches backward.
            var text = what?.ToString() ?? string.Empty;
            var comparison = findOptions.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var area = findOptions.Area ?? new CellArea { StartRow = MinRow, StartColumn = MinColumn, EndRow = MaxRow, EndColumn = MaxColumn };
            var after = previousCell != null && previousCell.Worksheet == Worksheet ? (previousCell.Row, previousCell.Column) : (-1, int.MaxValue);

            foreach (var cell in UsedCells().OrderBy(c => c.Row).ThenBy(c => c.Column))
            {
                if (cell.Row < area.StartRow || cell.Row > area.EndRow || cell.Column < area.StartColumn || cell.Column > area.EndColumn) continue;
                if (cell.Row < after.Item1 || (cell.Row == after.Item1 && cell.Column <= after.Item2)) continue;

                var content = findOptions.LookInType == LookInType.Values ? cell.StringValue
                    : cell.IsFormula ? cell.Formula : findOptions.LookInType == LookInType.OnlyFormulas ? null : cell.StringValue;
                if (content == null) continue;

                bool found;
                switch (findOptions.LookAtType)
                {
                    case LookAtType.EntireContent: found = string.Equals(content, text, comparison); break;
                    case LookAtType.StartWith: found = content.StartsWith(text, comparison); break;
                    case LookAtType.EndWith: found = content.EndsWith(text, comparison); break;
                    default: found = content.IndexOf(text, comparison) >= 0; break;
                }
                if (found) return cell;
            }
            return null;
        }

        /// <summary>
        /// updateReference is ignored here and in the other three row and column moves, and
        /// ClosedXML shifts the cells either way; in Aspose.Cells it chooses whether references in
        /// other worksheets are updated.
        /// </summary>
        public void InsertRows(int rowIndex, int totalRows, bool updateReference)
        {
            Xl.Row(rowIndex + 1).InsertRowsAbove(totalRows);
            Moved();
        }

        public void DeleteRows(int rowIndex, int totalRows, bool updateReference)
        {
            Xl.Rows(rowIndex + 1, rowIndex + totalRows).Delete();
            Moved();
        }

        public void InsertColumns(int columnIndex, int totalColumns, bool updateReference)
        {
            Xl.Column(columnIndex + 1).InsertColumnsBefore(totalColumns);
            Moved();
        }

        public void DeleteColumns(int columnIndex, int totalColumns, bool updateReference)
        {
            Xl.Columns(columnIndex + 1, columnIndex + totalColumns).Delete();
            Moved();
        }

        /// <summary>Inserts cells over the area's columns (Down) or rows (Right), shifting the cells below or beside it.</summary>
        public void InsertRange(CellArea area, int shiftNumber, ShiftType shiftType)
        {
            var range = Xl.Range(area.StartRow + 1, area.StartColumn + 1, area.EndRow + 1, area.EndColumn + 1);
            if (shiftType == ShiftType.Down)
            {
                range.FirstRow().InsertRowsAbove(shiftNumber);
            }
            else
            {
                range.FirstColumn().InsertColumnsBefore(shiftNumber);
            }
            Moved();
        }

        public void DeleteRange(int startRow, int startColumn, int endRow, int endColumn, ShiftType shiftType)
        {
            Xl.Range(startRow + 1, startColumn + 1, endRow + 1, endColumn + 1)
                .Delete(shiftType == ShiftType.Left ? XLShiftDeletedCells.ShiftCellsLeft : XLShiftDeletedCells.ShiftCellsUp);
            Moved();
        }

        public void GroupRows(int firstIndex, int lastIndex)
        {
            Xl.Rows(firstIndex + 1, lastIndex + 1).Group();
        }

        public void UngroupRows(int firstIndex, int lastIndex, bool isAll)
        {
            foreach (var row in Xl.Rows(firstIndex + 1, lastIndex + 1))
            {
                while (row.OutlineLevel > 0)
                {
                    row.Ungroup();
                    if (!isAll) break;
                }
            }
        }

        public void ImportObjectArray(object[] objArray, int firstRow, int firstColumn, bool isVertical)
        {
            for (var i = 0; i < objArray.Length; i++)
            {
                this[firstRow + (isVertical ? i : 0), firstColumn + (isVertical ? 0 : i)].PutValue(objArray[i]);
            }
        }

        public void ImportArrayList(ArrayList arrayList, int firstRow, int firstColumn, bool isVertical)
        {
            ImportObjectArray(arrayList.ToArray(), firstRow, firstColumn, isVertical);
        }

        public IEnumerator GetEnumerator()
        {
            return UsedCells().ToList().GetEnumerator();
        }
    }
}
