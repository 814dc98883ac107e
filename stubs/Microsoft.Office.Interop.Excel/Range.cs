// Stand-in for the Excel primary interop assembly: a block of cells (one or more areas) of an
// in-memory sheet. Value2 is the cell's value, or for several cells a 1-based [row, column] array,
// as Excel gives it; Formula holds what was entered ("=..." for a formula). Cells, Rows and Areas
// give the same cells counted and indexed per cell, per row and per area.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public interface Range : IEnumerable
    {
        Application Application { get; }
        Worksheet Worksheet { get; }
        dynamic Parent { get; }
        dynamic Value2 { get; set; }
        dynamic get_Value(object RangeValueDataType = null);
        dynamic Formula { get; set; }
        dynamic HasFormula { get; }
        dynamic Name { get; }
        dynamic WrapText { get; set; }
        int Row { get; }
        int Column { get; }
        int Count { get; }
        Range Cells { get; }
        Range Rows { get; }
        Areas Areas { get; }
        ListObject ListObject { get; }

        /// <summary>The Nth cell (counted along the rows), or the cell at [row, column], counted from the top-left cell.</summary>
        Range this[object RowIndex, object ColumnIndex = null] { get; }

        /// <summary>The A1-style address ("$B$2", "$A$1:$B$3").</summary>
        string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);
        string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);

        Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, object SearchDirection = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null);
        Range FindNext(object After = null);
        Range SpecialCells(XlCellType Type, object Value = null);
        dynamic Select();
        dynamic Group(object Start = null, object End = null, object By = null, object Periods = null);
        dynamic ClearOutline();
    }

    public interface Areas : IEnumerable
    {
        int Count { get; }
        Range this[int Index] { get; }
    }

    public class RangeClass : Range
    {
        internal enum Kind { Cells, Rows }

        private readonly List<Area> _areas;
        private readonly Kind _kind;

        internal RangeClass(WorksheetClass sheet, List<Area> areas, Kind kind = Kind.Cells)
        {
            Sheet = sheet;
            _areas = areas;
            _kind = kind;
        }

        private RangeClass(WorksheetClass sheet, Area area) : this(sheet, new List<Area> { area })
        {
        }

        internal WorksheetClass Sheet { get; }
        private Area First { get { return _areas[0]; } }

        public Application Application { get { return Sheet.Application; } }
        public Worksheet Worksheet { get { return Sheet; } }
        public dynamic Parent { get { return Sheet; } }

        public dynamic Value2
        {
            get { return Values(c => c == null ? null : c.Value); }
            set { Assign((object)value, (c, v) => { c.Value = v; c.Formula = null; }); }
        }

        public dynamic get_Value(object RangeValueDataType = null)
        {
            return Value2;
        }

        public dynamic Formula
        {
            get { return Values(c => c == null ? "" : c.Formula ?? Convert.ToString(c.Value, CultureInfo.InvariantCulture)); }
            set
            {
                Assign((object)value, (c, v) =>
                {
                    string text = Convert.ToString(v, CultureInfo.InvariantCulture);
                    bool isFormula = text.StartsWith("=");
                    c.Formula = isFormula ? text : null;
                    c.Value = isFormula ? null : v;
                });
            }
        }

        /// <summary>True when every cell holds a formula, false when none does, null when some do.</summary>
        public dynamic HasFormula
        {
            get { return AllNoneOrNull(c => c != null && c.Formula != null); }
        }

        public dynamic WrapText
        {
            get { return AllNoneOrNull(c => c != null && c.WrapText); }
            set { Assign((object)value, (c, v) => c.WrapText = (bool)v); }
        }

        /// <summary>The workbook name that refers to exactly these cells.</summary>
        public dynamic Name
        {
            get
            {
                string address = get_Address();
                foreach (NameClass name in Sheet.Workbook.Names)
                {
                    var refersTo = name.TryRange();
                    if (refersTo != null && refersTo.Sheet == Sheet && refersTo.get_Address() == address) return name;
                }
                throw new COMException("No name refers to " + address, unchecked((int)0x800A03EC));
            }
        }

        public int Row { get { return First.FirstRow; } }
        public int Column { get { return First.FirstColumn; } }

        public int Count
        {
            get { return _kind == Kind.Rows ? First.Rows : _areas.Sum(a => a.Rows * a.Columns); }
        }

        public Range Cells { get { return new RangeClass(Sheet, _areas); } }
        public Range Rows { get { return new RangeClass(Sheet, _areas, Kind.Rows); } }
        public Areas Areas { get { return new AreasClass(this); } }

        public ListObject ListObject
        {
            get { return Sheet.ListObjects.Cast<ListObjectClass>().FirstOrDefault(l => Intersect(l.Area, Cell(Row, Column)) != null); }
        }

        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int index = Convert.ToInt32(RowIndex) - 1;
                if (_kind == Kind.Rows) return new RangeClass(Sheet, new Area(First.FirstRow + index, First.FirstColumn, First.FirstRow + index, First.LastColumn));
                if (CellAddress.IsMissing(ColumnIndex)) return Cell(First.FirstRow + index / First.Columns, First.FirstColumn + index % First.Columns);
                return Cell(First.FirstRow + index, First.FirstColumn + Convert.ToInt32(ColumnIndex) - 1);
            }
        }

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            bool rowAbsolute = CellAddress.IsMissing(RowAbsolute) || Convert.ToBoolean(RowAbsolute);
            bool columnAbsolute = CellAddress.IsMissing(ColumnAbsolute) || Convert.ToBoolean(ColumnAbsolute);
            return string.Join(",", _areas.Select(a =>
            {
                string first = CellAddress.Cell(a.FirstRow, a.FirstColumn, rowAbsolute, columnAbsolute);
                string last = CellAddress.Cell(a.LastRow, a.LastColumn, rowAbsolute, columnAbsolute);
                return first == last ? first : first + ":" + last;
            }));
        }

        public string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            return get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);
        }

        /// <summary>The first cell after the top-left one whose text holds What (any case), going on from the top when none follows.</summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, object SearchDirection = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            Sheet.Workbook.App.LastFind = Convert.ToString(What, CultureInfo.InvariantCulture);
            return FindNext(After as RangeClass ?? Cell(Row, Column));
        }

        /// <summary>The next cell after After that holds what the last Find looked for, going on from the top when none follows.</summary>
        public Range FindNext(object After = null)
        {
            string what = Sheet.Workbook.App.LastFind;
            var after = After as RangeClass;
            var matches = CellsInOrder().Where(c =>
            {
                var cell = Sheet.GetCell(c.Row, c.Column, false);
                string text = cell == null ? null : cell.Formula ?? Convert.ToString(cell.Value, CultureInfo.InvariantCulture);
                return !string.IsNullOrEmpty(text) && text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0;
            }).ToList();
            if (matches.Count == 0) return null;
            int start = after == null ? -1 : CellsInOrder().FindIndex(c => c.Row == after.Row && c.Column == after.Column);
            var positions = CellsInOrder();
            return matches.FirstOrDefault(m => positions.FindIndex(c => c.Row == m.Row && c.Column == m.Column) > start) ?? matches[0];
        }

        /// <summary>The cells holding a formula (XlCellType.xlCellTypeFormulas); Excel raises an error when there are none.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            if (Type != XlCellType.xlCellTypeFormulas) throw new ArgumentException("The in-memory host finds formula cells only.");
            var found = CellsInOrder().Where(c => { var cell = Sheet.GetCell(c.Row, c.Column, false); return cell != null && cell.Formula != null; }).Select(c => c.First).ToList();
            if (found.Count == 0) throw new COMException("No cells were found.", unchecked((int)0x800A03EC));
            return new RangeClass(Sheet, found);
        }

        public dynamic Select()
        {
            Sheet.Select();
            Sheet.Workbook.App.Select(this);
            return true;
        }

        /// <summary>Groups the rows one outline level deeper.</summary>
        public dynamic Group(object Start = null, object End = null, object By = null, object Periods = null)
        {
            foreach (int row in RowNumbers())
            {
                int level;
                Sheet.RowLevels.TryGetValue(row, out level);
                Sheet.RowLevels[row] = level + 1;
            }
            return true;
        }

        public dynamic ClearOutline()
        {
            foreach (int row in RowNumbers()) Sheet.RowLevels.Remove(row);
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            if (_kind == Kind.Rows) return Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
            return CellsInOrder().GetEnumerator();
        }

        internal Area Area { get { return First; } }
        internal List<Area> AreaList { get { return _areas; } }

        /// <summary>The cells both ranges cover, null when they share none or lie on different sheets.</summary>
        internal static RangeClass Intersect(RangeClass a, RangeClass b)
        {
            if (a == null || b == null || a.Sheet != b.Sheet) return null;
            var areas = new List<Area>();
            foreach (var x in a._areas)
                foreach (var y in b._areas)
                {
                    int r1 = Math.Max(x.FirstRow, y.FirstRow), r2 = Math.Min(x.LastRow, y.LastRow);
                    int c1 = Math.Max(x.FirstColumn, y.FirstColumn), c2 = Math.Min(x.LastColumn, y.LastColumn);
                    if (r1 <= r2 && c1 <= c2) areas.Add(new Area(r1, c1, r2, c2));
                }
            return areas.Count == 0 ? null : new RangeClass(a.Sheet, areas);
        }

        internal static RangeClass Intersect(Area a, RangeClass b)
        {
            return Intersect(new RangeClass(b.Sheet, a), b);
        }

        /// <summary>The block from the top-left of one range to the bottom-right of the other.</summary>
        internal static RangeClass Span(RangeClass first, RangeClass last)
        {
            return new RangeClass(first.Sheet, new Area(
                Math.Min(first.First.FirstRow, last.First.FirstRow), Math.Min(first.First.FirstColumn, last.First.FirstColumn),
                Math.Max(first.First.LastRow, last.First.LastRow), Math.Max(first.First.LastColumn, last.First.LastColumn)));
        }

        private RangeClass Cell(int row, int column)
        {
            return new RangeClass(Sheet, new Area(row, column, row, column));
        }

        private List<RangeClass> CellsInOrder()
        {
            var cells = new List<RangeClass>();
            foreach (var a in _areas)
                for (int row = a.FirstRow; row <= a.LastRow; row++)
                    for (int column = a.FirstColumn; column <= a.LastColumn; column++)
                        cells.Add(Cell(row, column));
            return cells;
        }

        private IEnumerable<int> RowNumbers()
        {
            return _areas.SelectMany(a => Enumerable.Range(a.FirstRow, a.Rows)).Distinct();
        }

        /// <summary>One cell's value, or the first area's values as a 1-based [row, column] array.</summary>
        private object Values(Func<WorksheetClass.Cell, object> read)
        {
            var a = First;
            if (a.Rows == 1 && a.Columns == 1) return read(Sheet.GetCell(a.FirstRow, a.FirstColumn, false));
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { a.Rows, a.Columns }, new[] { 1, 1 });
            for (int row = a.FirstRow; row <= a.LastRow; row++)
                for (int column = a.FirstColumn; column <= a.LastColumn; column++)
                    values[row - a.FirstRow + 1, column - a.FirstColumn + 1] = read(Sheet.GetCell(row, column, false));
            return values;
        }

        /// <summary>A [row, column] array fills the first area cell by cell; any other value goes into every cell.</summary>
        private void Assign(object value, Action<WorksheetClass.Cell, object> write)
        {
            var array = value as Array;
            if (array != null && array.Rank == 2)
            {
                var a = First;
                for (int i = 0; i < array.GetLength(0) && i < a.Rows; i++)
                    for (int j = 0; j < array.GetLength(1) && j < a.Columns; j++)
                        write(Sheet.GetCell(a.FirstRow + i, a.FirstColumn + j, true), array.GetValue(array.GetLowerBound(0) + i, array.GetLowerBound(1) + j));
                return;
            }
            foreach (var a in _areas)
                for (int row = a.FirstRow; row <= a.LastRow; row++)
                    for (int column = a.FirstColumn; column <= a.LastColumn; column++)
                        write(Sheet.GetCell(row, column, true), value);
        }

        private object AllNoneOrNull(Func<WorksheetClass.Cell, bool> test)
        {
            var results = CellsInOrder().Select(c => test(Sheet.GetCell(c.Row, c.Column, false))).Distinct().ToList();
            return results.Count == 1 ? (object)results[0] : null;
        }
    }

    public class AreasClass : Areas
    {
        private readonly RangeClass _range;

        internal AreasClass(RangeClass range)
        {
            _range = range;
        }

        private List<Area> List { get { return _range.AreaList; } }

        public int Count { get { return List.Count; } }

        public Range this[int Index]
        {
            get { return new RangeClass(_range.Sheet, new List<Area> { List[Index - 1] }); }
        }

        public IEnumerator GetEnumerator()
        {
            return Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
        }
    }
}
