// Stand-in for the Word primary interop assembly: a table, a span of the document's text whose
// cells each end with "\r\a" and whose rows each end with a further "\r\a"; its rows, columns and
// cells are read from that text, so they follow every edit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Models a table's rows, columns and cells as positions in the owning document's text. Grid
    /// splits the span at each "\r\a", and CellStart adds each cell's length plus two per end mark
    /// to find a cell. Row, column and cell objects are rebuilt from that text on each access and
    /// hold only indices. Unlike Word, every row has exactly ColumnCount cells, so merged or split
    /// cells cannot be shown.
    /// </summary>
    public interface Tables : IEnumerable
    {
        int Count { get; }
        Table this[int Index] { get; }
    }

    [ComImport, Guid("539F046D-10C0-57CF-9479-7F6F6D9DC6F8")]
    public interface Table
    {
        Range Range { get; }
        Rows Rows { get; }
        Columns Columns { get; }
        dynamic Style { get; set; }
        void set_Style([In] ref object prop);
        bool ApplyStyleHeadingRows { get; set; }
        bool ApplyStyleLastRow { get; set; }
        bool ApplyStyleFirstColumn { get; set; }
        bool ApplyStyleLastColumn { get; set; }
        bool ApplyStyleRowBands { get; set; }
        bool ApplyStyleColumnBands { get; set; }
        void Delete();
    }

    public interface Rows : IEnumerable
    {
        int Count { get; }
        Row this[int Index] { get; }
    }

    public interface Row
    {
        int Index { get; }
        Cells Cells { get; }
        bool IsFirst { get; }
        bool IsLast { get; }
        int HeadingFormat { get; set; }
    }

    public interface Columns : IEnumerable
    {
        int Count { get; }
        Column this[int Index] { get; }
    }

    public interface Column
    {
        int Index { get; }
        Cells Cells { get; }
        float Width { get; set; }
        Application Application { get; }
        void Select();
    }

    public interface Cells : IEnumerable
    {
        int Count { get; }
        Cell this[int Index] { get; }
    }

    public interface Cell
    {
        Range Range { get; }
        Row Row { get; }
        int RowIndex { get; }
        int ColumnIndex { get; }
        void Select();
    }

    public class TablesClass : Tables
    {
        private readonly List<TableClass> _tables;

        internal TablesClass(List<TableClass> tables)
        {
            _tables = tables;
        }

        public int Count { get { return _tables.Count; } }
        public Table this[int Index] { get { return _tables[Index - 1]; } }

        public IEnumerator GetEnumerator()
        {
            return _tables.GetEnumerator();
        }
    }

    public class TableClass : TextSpan, Table
    {
        private readonly Dictionary<int, float> _widths = new Dictionary<int, float>();
        private object _style = "Table Grid";

        internal TableClass(DocumentClass document, int columns)
        {
            Document = document;
            ColumnCount = columns;
        }

        internal DocumentClass Document { get; }
        internal int ColumnCount { get; }
        internal HashSet<int> HeadingRows { get; } = new HashSet<int>();

        /// <summary>The cells' texts, without their end marks, row by row.</summary>
        internal List<string[]> Grid
        {
            get
            {
                var parts = Document.Text(Start, End).Split(new[] { "\r\a" }, StringSplitOptions.None);
                var rows = new List<string[]>();
                for (int r = 0; (r + 1) * (ColumnCount + 1) <= parts.Length; r++) rows.Add(parts.Skip(r * (ColumnCount + 1)).Take(ColumnCount).ToArray());
                return rows;
            }
        }

        public Range Range { get { return new RangeClass(Document, Start, End); } }
        public Rows Rows { get { return new RowsClass(Enumerable.Range(1, Grid.Count).Select(i => (Row)new RowClass(this, i)).ToList()); } }
        public Columns Columns { get { return new ColumnsClass(Enumerable.Range(1, ColumnCount).Select(i => (Column)new ColumnClass(this, i)).ToList()); } }

        /// <summary>The table style, by name or built-in style.</summary>
        public dynamic Style
        {
            get { return _style; }
            set { _style = value; }
        }

        public void set_Style([In] ref object prop)
        {
            _style = prop;
        }

        public bool ApplyStyleHeadingRows { get; set; } = true;
        public bool ApplyStyleLastRow { get; set; }
        public bool ApplyStyleFirstColumn { get; set; } = true;
        public bool ApplyStyleLastColumn { get; set; }
        public bool ApplyStyleRowBands { get; set; } = true;
        public bool ApplyStyleColumnBands { get; set; }

        /// <summary>Removes the table and its text.</summary>
        public void Delete()
        {
            Document.Edit(Start, End, string.Empty);
            Document.Tables.Remove(this);
            Document.Forget(this);
        }

        internal float Width(int column)
        {
            float width;
            // A column whose width was never set reads as 100 points here, whereas Word reports
            // the width the table's layout gives it.
            return _widths.TryGetValue(column, out width) ? width : 100f;
        }

        internal void SetWidth(int column, float width)
        {
            _widths[column] = width;
        }

        /// <summary>Where the cell at row and column starts in the document.</summary>
        internal int CellStart(int row, int column)
        {
            var grid = Grid;
            int position = Start;
            for (int r = 1; r <= row; r++)
            {
                for (int c = 1; c <= ColumnCount; c++)
                {
                    if (r == row && c == column) return position;
                    position += grid[r - 1][c - 1].Length + 2;
                }
                position += 2;
            }
            return position;
        }

        internal List<CellClass> AllCells()
        {
            int rows = Grid.Count;
            return Enumerable.Range(1, rows).SelectMany(r => Enumerable.Range(1, ColumnCount).Select(c => new CellClass(this, r, c))).ToList();
        }
    }

    public class RowsClass : Rows
    {
        private readonly List<Row> _rows;

        internal RowsClass(List<Row> rows)
        {
            _rows = rows;
        }

        public int Count { get { return _rows.Count; } }
        public Row this[int Index] { get { return _rows[Index - 1]; } }

        public IEnumerator GetEnumerator()
        {
            return _rows.GetEnumerator();
        }
    }

    public class RowClass : Row
    {
        internal RowClass(TableClass table, int index)
        {
            Table = table;
            Index = index;
        }

        internal TableClass Table { get; }
        public int Index { get; }
        public bool IsFirst { get { return Index == 1; } }
        public bool IsLast { get { return Index == Table.Grid.Count; } }

        /// <summary>Whether the row repeats as heading on each page (-1 true, 0 false, as Word gives it).</summary>
        public int HeadingFormat
        {
            get { return Table.HeadingRows.Contains(Index) ? -1 : 0; }
            set { if (value != 0) Table.HeadingRows.Add(Index); else Table.HeadingRows.Remove(Index); }
        }
        public Cells Cells { get { return new CellsClass(Enumerable.Range(1, Table.ColumnCount).Select(c => (Cell)new CellClass(Table, Index, c)).ToList()); } }
    }

    public class ColumnsClass : Columns
    {
        private readonly List<Column> _columns;

        internal ColumnsClass(List<Column> columns)
        {
            _columns = columns;
        }

        public int Count { get { return _columns.Count; } }
        public Column this[int Index] { get { return _columns[Index - 1]; } }

        public IEnumerator GetEnumerator()
        {
            return _columns.GetEnumerator();
        }
    }

    public class ColumnClass : Column
    {
        private readonly TableClass _table;

        internal ColumnClass(TableClass table, int index)
        {
            _table = table;
            Index = index;
        }

        public int Index { get; }
        public Application Application { get { return _table.Document.App; } }
        public Cells Cells { get { return new CellsClass(Enumerable.Range(1, _table.Grid.Count).Select(r => (Cell)new CellClass(_table, r, Index)).ToList()); } }

        public float Width
        {
            get { return _table.Width(Index); }
            set { _table.SetWidth(Index, value); }
        }

        /// <summary>Selects the column's cells.</summary>
        public void Select()
        {
            // The selection runs as one text span from the first cell's start to the last cell's
            // end. With two or more columns it therefore also takes in other columns' cells
            // between them, unlike Word, which selects only this column.
            var cells = Cells.Cast<CellClass>().ToList();
            _table.Document.SelectionOf.Start = cells.First().Start;
            _table.Document.SelectionOf.End = cells.Last().End;
        }
    }

    public class CellsClass : Cells
    {
        private readonly List<Cell> _cells;

        internal CellsClass(List<Cell> cells)
        {
            _cells = cells;
        }

        public int Count { get { return _cells.Count; } }
        public Cell this[int Index] { get { return _cells[Index - 1]; } }

        public IEnumerator GetEnumerator()
        {
            return _cells.GetEnumerator();
        }
    }

    public class CellClass : Cell
    {
        private readonly TableClass _table;

        internal CellClass(TableClass table, int row, int column)
        {
            _table = table;
            RowIndex = row;
            ColumnIndex = column;
        }

        internal int Start { get { return _table.CellStart(RowIndex, ColumnIndex); } }
        internal int End { get { return Start + _table.Grid[RowIndex - 1][ColumnIndex - 1].Length + 2; } }

        /// <summary>The cell's text with its end mark "\r\a", as Word gives it.</summary>
        public Range Range { get { return new RangeClass(_table.Document, Start, End); } }
        public Row Row { get { return new RowClass(_table, RowIndex); } }
        public int RowIndex { get; }
        public int ColumnIndex { get; }

        public void Select()
        {
            _table.Document.SelectionOf.Start = Start;
            _table.Document.SelectionOf.End = End;
        }
    }
}
