// Stand-in for the PowerPoint primary interop assembly: a table shape's rows, columns and cells
// (each cell a shape with a text frame), and its table style.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// An in-memory table is a fixed grid of cells, each with its own text frame. Its Rows and
    /// Columns views are rebuilt on every read over the same cell and column objects, and its style
    /// is only a stored ID.
    /// </summary>
    public interface Table
    {
        Rows Rows { get; }
        Columns Columns { get; }
        bool FirstRow { get; set; }
        bool LastRow { get; set; }
        TableStyle Style { get; }
        Cell Cell(int Row, int Column);
        void ApplyStyle(string StyleID = "", bool SaveFormatting = false);
    }

    public interface TableStyle
    {
        string Id { get; }
    }

    public interface Rows : IEnumerable
    {
        int Count { get; }
        Row this[int Index] { get; }
    }

    public interface Row
    {
        CellRange Cells { get; }
    }

    public interface Columns : IEnumerable
    {
        int Count { get; }
        Column this[int Index] { get; }
    }

    public interface Column
    {
        float Width { get; set; }
    }

    public interface CellRange : IEnumerable
    {
        int Count { get; }
        Cell this[int Index] { get; }
    }

    public interface Cell
    {
        Shape Shape { get; }
        bool Selected { get; }
    }

    public class TableClass : Table, TableStyle
    {
        private readonly CellClass[,] _cells;
        private readonly List<ColumnClass> _columns;

        internal TableClass(int rows, int columns)
        {
            _cells = new CellClass[rows, columns];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++) _cells[r, c] = new CellClass();
            _columns = Enumerable.Range(0, columns).Select(c => new ColumnClass()).ToList();
        }

        public Rows Rows
        {
            get { return new RowsClass(Enumerable.Range(0, _cells.GetLength(0)).Select(r => (Row)new RowClass(Enumerable.Range(0, _cells.GetLength(1)).Select(c => (Cell)_cells[r, c]).ToList())).ToList()); }
        }

        public Columns Columns { get { return new ColumnsClass(_columns.Cast<Column>().ToList()); } }
        public bool FirstRow { get; set; } = true;
        public bool LastRow { get; set; }
        public TableStyle Style { get { return this; } }

        /// <summary>The style's ID; a new table has PowerPoint's default, Medium Style 2 - Accent 1.</summary>
        public string Id { get; private set; } = "{5C22544A-7EE6-4342-B048-85BDC9FD1C3A}";

        public Cell Cell(int Row, int Column)
        {
            return _cells[Row - 1, Column - 1];
        }

        public void ApplyStyle(string StyleID = "", bool SaveFormatting = false)
        {
            // Only the ID changes: the stub ignores SaveFormatting and restyles no cells, whereas
            // PowerPoint reformats the table with the given style.
            Id = StyleID;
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
        internal RowClass(List<Cell> cells)
        {
            Cells = new CellRangeClass(cells);
        }

        public CellRange Cells { get; }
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
        /// <summary>
        /// Every column starts 100 wide whatever the table's width. PowerPoint splits the width
        /// evenly, so a 600-wide, 3-column table has 200-wide columns there and 100-wide ones here.
        /// </summary>
        public float Width { get; set; } = 100;
    }

    public class CellRangeClass : CellRange
    {
        private readonly List<Cell> _cells;

        internal CellRangeClass(List<Cell> cells)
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

    /// <summary>A table cell: a shape holding the cell's text. The in-memory host selects no cells.</summary>
    public class CellClass : Cell
    {
        internal CellClass()
        {
            Shape = new CellShape();
        }

        public Shape Shape { get; }
        public bool Selected { get { return false; } }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    using System.Runtime.InteropServices;
    using Microsoft.Office.Core;

    /// <summary>The shape of a table cell: its text frame; it can't be moved, selected or deleted on its own.</summary>
    public class CellShape : Shape
    {
        internal CellShape()
        {
            TextFrame2 = new TextFrame2Class();
            TextFrame = new TextFrameClass((TextFrame2Class)TextFrame2);
        }

        public int Id { get { return 0; } }
        public string Name { get; set; } = string.Empty;
        public dynamic Parent { get { return null; } }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public MsoTriState HasTable { get { return MsoTriState.msoFalse; } }
        public MsoTriState HasTextFrame { get { return MsoTriState.msoTrue; } }
        public Table Table { get { throw new COMException("This shape does not have a table.", unchecked((int)0x80048240)); } }
        public TextFrame TextFrame { get; }
        public TextFrame2 TextFrame2 { get; }
        public Tags Tags { get; } = new TagsClass();

        public void Select(MsoTriState Replace = MsoTriState.msoTrue)
        {
            throw new COMException("A table cell can't be selected as a shape.", unchecked((int)0x80048240));
        }

        public void Delete()
        {
            throw new COMException("A table cell can't be deleted as a shape.", unchecked((int)0x80048240));
        }
    }
}
