// Stands in for Aspose.Cells' Range, Name and NameCollection: a rectangle of a ClosedXML sheet
// (0-based) and the workbook's and sheets' defined names.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public class Range : IEnumerable
    {
        internal Range(Worksheet worksheet, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            Worksheet = worksheet;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public Worksheet Worksheet { get; }
        public int FirstRow { get; }
        public int FirstColumn { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }

        internal IXLRange Xl => Worksheet.Xl.Range(FirstRow + 1, FirstColumn + 1, FirstRow + RowCount, FirstColumn + ColumnCount);

        internal string Address => Xl.RangeAddress.ToStringFixed(XLReferenceStyle.A1, true);

        /// <summary>"=Sheet!$A$1:$B$2"</summary>
        public string RefersTo => "=" + Address;

        /// <summary>The name that refers to exactly this range; setting it adds a workbook name.</summary>
        public string Name
        {
            get => Worksheet.Workbook.Worksheets.Names.FirstOrDefault(n => n.Refers(this))?.Text;
            set => Worksheet.Workbook.Worksheets.Names.Add(value, this);
        }

        public Cell this[int row, int column] => Worksheet.Cells[FirstRow + row, FirstColumn + column];

        /// <summary>The cell at the offset when it holds a value or formula, else null.</summary>
        public Cell GetCellOrNull(int row, int column)
        {
            var xl = Worksheet.Xl.Cell(FirstRow + row + 1, FirstColumn + column + 1);
            return xl.IsEmpty(XLCellsUsedOptions.Contents) ? null : this[row, column];
        }

        /// <summary>One cell's value, or the values as object[,]; setting a value fills every cell (null clears).</summary>
        public object Value
        {
            get
            {
                if (RowCount == 1 && ColumnCount == 1) return this[0, 0].Value;
                var values = new object[RowCount, ColumnCount];
                for (var r = 0; r < RowCount; r++)
                    for (var c = 0; c < ColumnCount; c++)
                        values[r, c] = this[r, c].Value;
                return values;
            }
            set
            {
                if (value == null)
                {
                    Xl.Clear(XLClearOptions.Contents);
                    return;
                }
                var values = value as object[,];
                for (var r = 0; r < RowCount; r++)
                    for (var c = 0; c < ColumnCount; c++)
                        this[r, c].PutValue(values != null ? values[r, c] : value);
            }
        }

        public bool IsIntersect(Range range)
        {
            return range.Worksheet == Worksheet
                && range.FirstRow < FirstRow + RowCount && FirstRow < range.FirstRow + range.RowCount
                && range.FirstColumn < FirstColumn + ColumnCount && FirstColumn < range.FirstColumn + range.ColumnCount;
        }

        /// <summary>
        /// The StyleFlag is ignored and only indent and wrapping are set on each cell, whereas
        /// Aspose's ApplyStyle applies just the parts of the style that the flag selects.
        /// </summary>
        public void ApplyStyle(Style style, StyleFlag flag)
        {
            foreach (Cell cell in this)
            {
                cell.SetStyle(style);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (var r = 0; r < RowCount; r++)
                for (var c = 0; c < ColumnCount; c++)
                    yield return this[r, c];
        }
    }

    public class Name
    {
        internal Name(Workbook workbook, IXLDefinedName name, IXLWorksheet scope)
        {
            Workbook = workbook;
            Xl = name;
            Scope = scope;
        }

        private Workbook Workbook { get; }
        internal IXLDefinedName Xl { get; }
        internal IXLWorksheet Scope { get; }

        public string Text => Xl.Name;

        /// <summary>The name with its sheet when it is scoped to one ("Sheet1!Name").</summary>
        public string FullText => Scope == null ? Xl.Name : Scope.Name + "!" + Xl.Name;

        public string RefersTo
        {
            get => "=" + Xl.RefersTo;
            set => Xl.RefersTo = value?.TrimStart('=');
        }

        /// <summary>The first area the name refers to, or null when it refers to no cells.</summary>
        public Range GetRange()
        {
            var range = Xl.Ranges.FirstOrDefault();
            if (range == null) return null;
            return Workbook.Worksheets.Get(range.Worksheet).Cells.Wrap(range);
        }

        internal bool Refers(Range range)
        {
            var own = GetRange();
            return own != null && own.Worksheet == range.Worksheet && own.FirstRow == range.FirstRow && own.FirstColumn == range.FirstColumn
                && own.RowCount == range.RowCount && own.ColumnCount == range.ColumnCount;
        }
    }

    public class NameCollection : IEnumerable<Name>
    {
        private readonly Workbook _workbook;

        internal NameCollection(Workbook workbook)
        {
            _workbook = workbook;
        }

        private IEnumerable<Name> All()
        {
            foreach (var name in _workbook.Xl.DefinedNames)
                yield return new Name(_workbook, name, null);
            foreach (var sheet in _workbook.Xl.Worksheets)
                foreach (var name in sheet.DefinedNames)
                    yield return new Name(_workbook, name, sheet);
        }

        /// <summary>A workbook name, or a sheet name given as "Sheet!Name"; null when there is none.</summary>
        public Name this[string text] => All().FirstOrDefault(n => string.Equals(n.Text, text, System.StringComparison.OrdinalIgnoreCase) && n.Scope == null)
                                        ?? All().FirstOrDefault(n => string.Equals(n.FullText, text, System.StringComparison.OrdinalIgnoreCase));

        /// <summary>A name that is there already is pointed at the range.</summary>
        internal void Add(string text, Range range)
        {
            var name = this[text];
            if (name != null)
            {
                name.RefersTo = range.RefersTo;
            }
            else
            {
                _workbook.Xl.DefinedNames.Add(text, range.Xl);
            }
        }

        public void Remove(string text)
        {
            var name = this[text];
            if (name == null) return;
            if (name.Scope == null) _workbook.Xl.DefinedNames.Delete(name.Text);
            else name.Scope.DefinedNames.Delete(name.Text);
        }

        public IEnumerator<Name> GetEnumerator() => All().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
