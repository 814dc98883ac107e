// Stand-in for the Excel primary interop assembly: a worksheet, whose cells (value, formula and
// format) are kept in memory by row and column, with its column widths, list objects, names,
// hyperlinks and row outline. Pivot tables can't be made in the in-memory host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Worksheet
    {
        string Name { get; set; }
        Application Application { get; }
        dynamic Parent { get; }
        int Index { get; }
        XlSheetVisibility Visible { get; set; }

        /// <summary>Excel's indexed property Range[Cell1, Cell2].</summary>
        IndexedRange Range { get; }

        Range get_Range(object Cell1, object Cell2 = null);
        Range Cells { get; }
        Range UsedRange { get; }
        ListObjects ListObjects { get; }
        Names Names { get; }
        Hyperlinks Hyperlinks { get; }
        Outline Outline { get; }
        dynamic PivotTables(object Index = null);
        void Calculate();
        void Select(object Replace = null);
        void Activate();
        void Paste(object Destination = null, object Link = null);
    }

    public interface Worksheet : _Worksheet
    {
    }

    public interface Outline
    {
        XlSummaryRow SummaryRow { get; set; }
    }

    public interface Hyperlinks
    {
        dynamic Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null);
    }

    public interface PivotTables : IEnumerable
    {
    }

    public interface PivotTable
    {
        string Name { get; }
        Range TableRange1 { get; }
    }

    public class WorksheetClass : Worksheet
    {
        internal const int MaxRow = 1048576, MaxColumn = 16384;
        internal const double StandardWidth = 8.43;

        internal sealed class Cell
        {
            public object Value;
            public string Formula;
            public bool WrapText;
            public object NumberFormat = "General";
            public object HorizontalAlignment = 1;
            public object VerticalAlignment = -4107;
            public string Style = "Normal";
            public bool Bold, Italic;
            public double Size = 11;
            public string FontName = "Calibri";
            public string Hyperlink;
            public int IndentLevel;

            public Cell Clone()
            {
                return (Cell)MemberwiseClone();
            }
        }

        private Dictionary<long, Cell> _cells = new Dictionary<long, Cell>();

        internal WorksheetClass(WorkbookClass workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            Range = new IndexedRange(get_Range);
            ListObjects = new ListObjectsClass(this);
            Names = new NamesClass(workbook);
            Hyperlinks = new HyperlinksClass(this);
        }

        internal WorkbookClass Workbook { get; }

        /// <summary>Outline level of each grouped row.</summary>
        internal Dictionary<int, int> RowLevels { get; } = new Dictionary<int, int>();

        internal Dictionary<int, double> ColumnWidths { get; } = new Dictionary<int, double>();

        public string Name { get; set; }
        public Application Application { get { return Workbook.App; } }
        public dynamic Parent { get { return Workbook; } }
        public int Index { get { return ((SheetsClass)Workbook.Worksheets).IndexOf(this) + 1; } }
        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
        public IndexedRange Range { get; }
        public ListObjects ListObjects { get; }
        public Names Names { get; }
        public Hyperlinks Hyperlinks { get; }
        public Outline Outline { get; } = new OutlineClass();

        public Range Cells
        {
            get { return new RangeClass(this, new List<Area> { new Area(1, 1, MaxRow, MaxColumn) }); }
        }

        /// <summary>The block from the first to the last cell that holds anything; A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                if (_cells.Count == 0) return get_Range("A1");
                var keys = _cells.Keys.ToList();
                return new RangeClass(this, new List<Area> { new Area(
                    keys.Min(k => Row(k)), keys.Min(k => Column(k)), keys.Max(k => Row(k)), keys.Max(k => Column(k))) });
            }
        }

        /// <summary>
        /// Cell1 is an address ("A1", "A1:B3", "$A$1", "A1,C3"), a workbook name, or a range; with
        /// Cell2 the block spans from Cell1 to Cell2.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            var first = Cell1 as RangeClass ?? CellAddress.Resolve(this, Convert.ToString(Cell1));
            if (CellAddress.IsMissing(Cell2)) return first;
            var last = Cell2 as RangeClass ?? CellAddress.Resolve(this, Convert.ToString(Cell2));
            return RangeClass.Span(first, last);
        }

        /// <summary>The sheet's pivot tables: the in-memory host makes none.</summary>
        public dynamic PivotTables(object Index = null)
        {
            return new PivotTablesClass();
        }

        /// <summary>The in-memory host has no calculation engine: cells keep the values they were given.</summary>
        public void Calculate()
        {
        }

        public void Select(object Replace = null)
        {
            Workbook.Activate(this);
        }

        public void Activate()
        {
            Workbook.Activate(this);
        }

        /// <summary>
        /// Pastes the system clipboard's text (cells split by tabs, rows by lines) at Destination, else
        /// from A1 (a sheet's selection until one is made); an empty clipboard throws, as in Excel.
        /// </summary>
        public void Paste(object Destination = null, object Link = null)
        {
            var target = (RangeClass)(CellAddress.IsMissing(Destination) ? get_Range("A1") : Destination);
            string text = null;
            try
            {
                if (System.Windows.Forms.Clipboard.ContainsText()) text = System.Windows.Forms.Clipboard.GetText();
            }
            catch (Exception)
            {
                // No system clipboard to read (no desktop session).
            }
            if (string.IsNullOrEmpty(text)) throw new System.Runtime.InteropServices.COMException("Paste method of Worksheet class failed", unchecked((int)0x800A03EC));

            string[] lines = text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            int columns = lines.Max(l => l.Split('\t').Length);
            var values = new object[lines.Length, columns];
            for (int row = 0; row < lines.Length; row++)
            {
                string[] cells = lines[row].Split('\t');
                for (int column = 0; column < cells.Length; column++)
                {
                    double number;
                    // Like Excel, text that reads as a number becomes one; empty cells stay empty.
                    if (double.TryParse(cells[column], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number)) values[row, column] = number;
                    else if (cells[column].Length > 0) values[row, column] = cells[column];
                }
            }
            var block = new RangeClass(this, new List<Area> { new Area(target.Row, target.Column, target.Row + lines.Length - 1, target.Column + columns - 1) });
            block.Value2 = values;
        }

        internal static long Key(int row, int column)
        {
            return (long)row << 20 | (uint)column;
        }

        internal static int Row(long key)
        {
            return (int)(key >> 20);
        }

        internal static int Column(long key)
        {
            return (int)(key & 0xFFFFF);
        }

        internal Cell GetCell(int row, int column, bool create)
        {
            Cell cell;
            long key = Key(row, column);
            if (!_cells.TryGetValue(key, out cell) && create)
            {
                cell = new Cell();
                _cells[key] = cell;
            }
            if (create) Workbook.Saved = false;
            return cell;
        }

        internal void SetCell(int row, int column, Cell cell)
        {
            if (cell == null) _cells.Remove(Key(row, column));
            else _cells[Key(row, column)] = cell;
            Workbook.Saved = false;
        }

        /// <summary>The stored cells inside the area, by row then column.</summary>
        internal List<KeyValuePair<long, Cell>> CellsIn(Area area)
        {
            return _cells.Where(c => Row(c.Key) >= area.FirstRow && Row(c.Key) <= area.LastRow && Column(c.Key) >= area.FirstColumn && Column(c.Key) <= area.LastColumn)
                .OrderBy(c => c.Key).ToList();
        }

        /// <summary>
        /// Moves every cell (and table) from row (or column) <paramref name="at"/> on by
        /// <paramref name="count"/>: positive to make room, negative to close up after a delete.
        /// </summary>
        internal void Shift(bool rows, int at, int count)
        {
            var moved = new Dictionary<long, Cell>();
            foreach (var cell in _cells)
            {
                int row = Row(cell.Key), column = Column(cell.Key);
                int position = rows ? row : column;
                if (count < 0 && position >= at && position < at - count) continue;
                if (position >= at) position += count;
                moved[rows ? Key(position, column) : Key(row, position)] = cell.Value;
            }
            _cells = moved;
            foreach (ListObjectClass list in ListObjects) list.Shift(rows, at, count);
            Workbook.Saved = false;
        }
    }

    public class OutlineClass : Outline
    {
        public XlSummaryRow SummaryRow { get; set; } = XlSummaryRow.xlSummaryBelow;
    }

    public class HyperlinksClass : Hyperlinks
    {
        private readonly WorksheetClass _sheet;

        internal HyperlinksClass(WorksheetClass sheet)
        {
            _sheet = sheet;
        }

        /// <summary>Links the anchor cells to the address; they show TextToDisplay (or the address).</summary>
        public dynamic Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
        {
            var range = (RangeClass)Anchor;
            foreach (RangeClass cell in range)
            {
                var stored = _sheet.GetCell(cell.Row, cell.Column, true);
                stored.Hyperlink = Address;
                stored.Value = CellAddress.IsMissing(TextToDisplay) ? Address : TextToDisplay;
                stored.Formula = null;
            }
            return Address;
        }
    }

    public class PivotTablesClass : PivotTables
    {
        public IEnumerator GetEnumerator()
        {
            return Enumerable.Empty<PivotTable>().GetEnumerator();
        }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>A window showing a workbook; the in-memory host shows none.</summary>
    public interface Window
    {
    }
}
