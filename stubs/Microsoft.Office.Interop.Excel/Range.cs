// Stand-in for the Excel primary interop assembly: a block of cells (one or more areas) of an
// in-memory sheet. Value2 is the cell's value, or for several cells a 1-based [row, column] array,
// as Excel gives it; Formula holds what was entered ("=..." for a formula); the cells keep their
// formats (number format, alignment, style, font, column width). Cells, Rows and Columns give the
// same cells counted and indexed per cell, per row and per column.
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
        dynamic Value { get; set; }
        dynamic get_Value(object RangeValueDataType = null);
        dynamic Text { get; }
        dynamic Formula { get; set; }
        dynamic FormulaR1C1 { get; set; }
        dynamic HasFormula { get; }
        dynamic Name { get; set; }
        dynamic WrapText { get; set; }
        dynamic NumberFormat { get; set; }
        dynamic HorizontalAlignment { get; set; }
        dynamic VerticalAlignment { get; set; }
        dynamic Style { get; set; }
        dynamic ColumnWidth { get; set; }
        Font Font { get; }
        int Row { get; }
        int Column { get; }
        int Count { get; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        Areas Areas { get; }
        ListObject ListObject { get; }

        /// <summary>The Nth cell (counted along the rows), or the cell at [row, column], counted from the top-left cell.</summary>
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        Range this[object RowIndex, object ColumnIndex = null] { get; }

        /// <summary>Excel's indexed properties Item[RowIndex, ColumnIndex], Resize[RowSize, ColumnSize], Offset[RowOffset, ColumnOffset] and Address[...].</summary>
        IndexedRange Item { get; }
        IndexedRange Resize { get; }
        IndexedRange Offset { get; }
        IndexedAddress Address { get; }

        /// <summary>The A1-style address ("$B$2", "$A$1:$B$3").</summary>
        string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);
        string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);

        Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, object SearchDirection = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null);
        Range FindNext(object After = null);
        Range SpecialCells(XlCellType Type, object Value = null);
        dynamic Select();
        dynamic Group(object Start = null, object End = null, object By = null, object Periods = null);
        dynamic ClearOutline();
        dynamic Clear();
        dynamic ClearContents();
        dynamic ClearFormats();
        dynamic Copy(object Destination = null);
        dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, object Operation = null, object SkipBlanks = null, object Transpose = null);
        dynamic AutoFill(Range Destination, XlAutoFillType Type = XlAutoFillType.xlFillDefault);
        dynamic Insert(object Shift = null, object CopyOrigin = null);
        dynamic Delete(object Shift = null);
        void InsertIndent(int InsertAmount);
    }

    public interface Areas : IEnumerable
    {
        int Count { get; }
        Range this[int Index] { get; }
    }

    public interface Font
    {
        dynamic Bold { get; set; }
        dynamic Italic { get; set; }
        dynamic Size { get; set; }
        dynamic Name { get; set; }
    }

    public class RangeClass : Range
    {
        internal enum Kind { Cells, Rows, Columns }

        private readonly List<Area> _areas;
        private readonly Kind _kind;

        internal RangeClass(WorksheetClass sheet, List<Area> areas, Kind kind = Kind.Cells)
        {
            Sheet = sheet;
            _areas = areas;
            _kind = kind;
            Item = new IndexedRange((row, column) => this[row, column]);
            Resize = new IndexedRange((rows, columns) => new RangeClass(Sheet, new Area(Row, Column,
                Row + (CellAddress.IsMissing(rows) ? First.Rows : Convert.ToInt32(rows)) - 1,
                Column + (CellAddress.IsMissing(columns) ? First.Columns : Convert.ToInt32(columns)) - 1)));
            Offset = new IndexedRange((rows, columns) =>
            {
                int down = CellAddress.IsMissing(rows) ? 0 : Convert.ToInt32(rows), right = CellAddress.IsMissing(columns) ? 0 : Convert.ToInt32(columns);
                return new RangeClass(Sheet, _areas.Select(a => new Area(a.FirstRow + down, a.FirstColumn + right, a.LastRow + down, a.LastColumn + right)).ToList());
            });
            Address = new IndexedAddress(get_Address);
        }

        private RangeClass(WorksheetClass sheet, Area area) : this(sheet, new List<Area> { area })
        {
        }

        internal WorksheetClass Sheet { get; }
        private Area First { get { return _areas[0]; } }
        internal Area Area { get { return First; } }
        internal List<Area> AreaList { get { return _areas; } }

        public Application Application { get { return Sheet.Application; } }
        public Worksheet Worksheet { get { return Sheet; } }
        public dynamic Parent { get { return Sheet; } }
        public IndexedRange Item { get; }
        public IndexedRange Resize { get; }
        public IndexedRange Offset { get; }
        public IndexedAddress Address { get; }

        public dynamic Value2
        {
            get { return Values(c => c == null ? null : c.Value); }
            set
            {
                Assign((object)value, (c, v) => { c.Value = v; c.Formula = null; });
                Sheet.Workbook.App.OnSheetChange(Sheet, this);
            }
        }

        /// <summary>
        /// Value and get_Value return Value2 unchanged in this stub, ignoring RangeValueDataType.
        /// In Excel, Value turns date cells into DateTime and currency cells into Decimal, which
        /// Value2 does not.
        /// </summary>
        public dynamic Value
        {
            get { return Value2; }
            set { Value2 = value; }
        }

        public dynamic get_Value(object RangeValueDataType = null)
        {
            return Value2;
        }

        /// <summary>The cell's value as text (the in-memory host applies no number format).</summary>
        public dynamic Text
        {
            // This stub reads only the top-left cell, whereas Excel's Text gives null when the
            // cells show different text.
            get
            {
                var cell = Sheet.GetCell(Row, Column, false);
                return cell == null ? "" : Convert.ToString(cell.Value, CultureInfo.CurrentCulture);
            }
        }

        public dynamic Formula
        {
            get { return Values(c => c == null ? "" : c.Formula ?? Convert.ToString(c.Value, CultureInfo.InvariantCulture)); }
            // In this stub, writing Formula raises no sheet change, unlike writing Value2, whereas
            // Excel raises the Change event for a formula write too.
            set { Assign((object)value, SetFormula); }
        }

        /// <summary>The formula with its cell references in R1C1 style, relative to each cell.</summary>
        public dynamic FormulaR1C1
        {
            get { return Values((row, column, c) => c == null ? "" : c.Formula != null ? CellAddress.ToR1C1(c.Formula, row, column) : Convert.ToString(c.Value, CultureInfo.InvariantCulture)); }
            set { Assign((object)value, (row, column, c, v) => SetFormula(c, v is string text && text.StartsWith("=") ? CellAddress.FromR1C1(text, row, column) : v)); }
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

        public dynamic NumberFormat
        {
            get { return SameOrNull(c => c == null ? "General" : c.NumberFormat); }
            set { Assign((object)value, (c, v) => c.NumberFormat = v); }
        }

        public dynamic HorizontalAlignment
        {
            get { return SameOrNull(c => c == null ? 1 : c.HorizontalAlignment); }
            set { Assign((object)value, (c, v) => c.HorizontalAlignment = v); }
        }

        public dynamic VerticalAlignment
        {
            get { return SameOrNull(c => c == null ? -4107 : c.VerticalAlignment); }
            set { Assign((object)value, (c, v) => c.VerticalAlignment = v); }
        }

        /// <summary>The cells' style (a workbook style), set by name or by style.</summary>
        public dynamic Style
        {
            get
            {
                var cell = Sheet.GetCell(Row, Column, false);
                return ((StylesClass)Sheet.Workbook.Styles).Find(cell == null ? "Normal" : cell.Style);
            }
            set { Assign((object)value, (c, v) => c.Style = v is Style ? ((Style)v).Name : Convert.ToString(v)); }
        }

        /// <summary>The width of the columns, null when they differ.</summary>
        public dynamic ColumnWidth
        {
            get
            {
                var widths = Enumerable.Range(First.FirstColumn, First.Columns).Select(c => { double w; return Sheet.ColumnWidths.TryGetValue(c, out w) ? w : WorksheetClass.StandardWidth; }).Distinct().ToList();
                return widths.Count == 1 ? (object)widths[0] : null;
            }
            set
            {
                foreach (var a in _areas)
                    for (int column = a.FirstColumn; column <= a.LastColumn; column++) Sheet.ColumnWidths[column] = Convert.ToDouble(value);
            }
        }

        public Font Font { get { return new FontClass(this); } }

        /// <summary>The workbook name that refers to exactly these cells; setting it defines that name.</summary>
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
            set { Sheet.Workbook.Names.Add(value, this); }
        }

        public int Row { get { return First.FirstRow; } }
        public int Column { get { return First.FirstColumn; } }

        public int Count
        {
            get
            {
                switch (_kind)
                {
                    case Kind.Rows: return First.Rows;
                    case Kind.Columns: return First.Columns;
                    default: return (int)_areas.Sum(a => (long)a.Rows * a.Columns);
                }
            }
        }

        public Range Cells { get { return new RangeClass(Sheet, _areas); } }
        public Range Rows { get { return new RangeClass(Sheet, _areas, Kind.Rows); } }
        public Range Columns { get { return new RangeClass(Sheet, _areas, Kind.Columns); } }

        public Range EntireRow
        {
            get { return new RangeClass(Sheet, _areas.Select(a => new Area(a.FirstRow, 1, a.LastRow, WorksheetClass.MaxColumn)).ToList(), Kind.Rows); }
        }

        public Range EntireColumn
        {
            get { return new RangeClass(Sheet, _areas.Select(a => new Area(1, a.FirstColumn, WorksheetClass.MaxRow, a.LastColumn)).ToList(), Kind.Columns); }
        }

        public Areas Areas { get { return new AreasClass(this); } }

        public ListObject ListObject
        {
            get { return Sheet.ListObjects.Cast<ListObjectClass>().FirstOrDefault(l => Intersect(l.Area, Cell(Row, Column)) != null); }
        }

        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int index = Convert.ToInt32(RowIndex) - 1;
                if (_kind == Kind.Rows) return new RangeClass(Sheet, new Area(First.FirstRow + index, First.FirstColumn, First.FirstRow + index, First.LastColumn));
                if (_kind == Kind.Columns) return new RangeClass(Sheet, new Area(First.FirstRow, First.FirstColumn + index, First.LastRow, First.FirstColumn + index));
                if (CellAddress.IsMissing(ColumnIndex)) return Cell(First.FirstRow + index / First.Columns, First.FirstColumn + index % First.Columns);
                return Cell(First.FirstRow + index, First.FirstColumn + Convert.ToInt32(ColumnIndex) - 1);
            }
        }

        /// <summary>
        /// ReferenceStyle and RelativeTo are ignored, so this stub always gives an A1-style
        /// address, whereas Excel gives an R1C1-style address for xlR1C1.
        /// </summary>
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            bool rowAbsolute = CellAddress.IsMissing(RowAbsolute) || Convert.ToBoolean(RowAbsolute);
            bool columnAbsolute = CellAddress.IsMissing(ColumnAbsolute) || Convert.ToBoolean(ColumnAbsolute);
            string address = string.Join(",", _areas.Select(a =>
            {
                string first = CellAddress.Cell(a.FirstRow, a.FirstColumn, rowAbsolute, columnAbsolute);
                string last = CellAddress.Cell(a.LastRow, a.LastColumn, rowAbsolute, columnAbsolute);
                return first == last ? first : first + ":" + last;
            }));
            if (!CellAddress.IsMissing(External) && Convert.ToBoolean(External))
                address = "[" + Sheet.Workbook.Name + "]" + CellAddress.SheetPrefix(Sheet.Name) + address;
            return address;
        }

        public string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            return get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);
        }

        /// <summary>The first cell after the top-left one whose text holds What (any case), going on from the top when none follows.</summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, object SearchDirection = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            // LookIn, LookAt, SearchOrder, SearchDirection and MatchCase are ignored, so this stub
            // always matches part of a cell's text in any case. Excel can match whole cells only,
            // or match case.
            Sheet.Workbook.App.LastFind = Convert.ToString(What, CultureInfo.InvariantCulture);
            return FindNext(After as RangeClass ?? Cell(Row, Column));
        }

        /// <summary>The next cell after After that holds what the last Find looked for, going on from the top when none follows.</summary>
        public Range FindNext(object After = null)
        {
            string what = Sheet.Workbook.App.LastFind;
            var after = After as RangeClass;
            var matches = StoredCells().Where(c =>
            {
                string text = c.Value.Formula ?? Convert.ToString(c.Value.Value, CultureInfo.InvariantCulture);
                return !string.IsNullOrEmpty(text) && text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0;
            }).Select(c => c.Key).ToList();
            if (matches.Count == 0) return null;
            long start = after == null ? -1 : WorksheetClass.Key(after.Row, after.Column);
            long found = matches.Where(k => k > start).DefaultIfEmpty(matches[0]).First();
            return Cell(WorksheetClass.Row(found), WorksheetClass.Column(found));
        }

        /// <summary>The cells holding a formula (XlCellType.xlCellTypeFormulas); Excel raises an error when there are none.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            // This stub finds only formula cells and ignores the Value filter, whereas Excel also
            // finds constants, blanks and other cell types.
            if (Type != XlCellType.xlCellTypeFormulas) throw new ArgumentException("The in-memory host finds formula cells only.");
            var found = StoredCells().Where(c => c.Value.Formula != null)
                .Select(c => new Area(WorksheetClass.Row(c.Key), WorksheetClass.Column(c.Key), WorksheetClass.Row(c.Key), WorksheetClass.Column(c.Key))).ToList();
            if (found.Count == 0) throw new COMException("No cells were found.", unchecked((int)0x800A03EC));
            return new RangeClass(Sheet, found);
        }

        public dynamic Select()
        {
            Sheet.Select();
            Sheet.Workbook.App.Select(this);
            Sheet.Workbook.App.OnSheetSelectionChange(Sheet, this);
            return true;
        }

        /// <summary>Groups the rows one outline level deeper.</summary>
        public dynamic Group(object Start = null, object End = null, object By = null, object Periods = null)
        {
            // This stub ignores Start, End, By and Periods and always groups rows, whereas Excel
            // groups columns when the range is made of whole columns.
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

        /// <summary>Empties the cells of values, formulas and formats.</summary>
        public dynamic Clear()
        {
            foreach (var cell in StoredCells()) Sheet.SetCell(WorksheetClass.Row(cell.Key), WorksheetClass.Column(cell.Key), null);
            return true;
        }

        /// <summary>Empties the cells of values and formulas; their formats stay.</summary>
        public dynamic ClearContents()
        {
            foreach (var cell in StoredCells())
            {
                cell.Value.Value = null;
                cell.Value.Formula = null;
            }
            return true;
        }

        /// <summary>Puts the cells' formats back to the sheet's defaults; values and formulas stay.</summary>
        public dynamic ClearFormats()
        {
            foreach (var cell in StoredCells())
            {
                var plain = new WorksheetClass.Cell { Value = cell.Value.Value, Formula = cell.Value.Formula, Hyperlink = cell.Value.Hyperlink };
                Sheet.SetCell(WorksheetClass.Row(cell.Key), WorksheetClass.Column(cell.Key), plain);
            }
            return true;
        }

        /// <summary>Copies the cells to Destination, or when none is given onto the application's clipboard.</summary>
        public dynamic Copy(object Destination = null)
        {
            if (CellAddress.IsMissing(Destination))
            {
                // This stub keeps the range on the in-memory application rather than on the system
                // clipboard that Excel uses.
                Sheet.Workbook.App.Clipboard = this;
                return true;
            }
            ((RangeClass)Destination).PasteFrom(this, XlPasteType.xlPasteAll);
            return true;
        }

        /// <summary>Pastes what was copied last, from the top-left cell on: everything, or only values, formulas or formats.</summary>
        public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, object Operation = null, object SkipBlanks = null, object Transpose = null)
        {
            var source = Sheet.Workbook.App.Clipboard;
            if (source == null) throw new COMException("Nothing has been copied.", unchecked((int)0x800A03EC));
            // This stub ignores Operation, SkipBlanks and Transpose, whereas Excel applies them
            // while pasting.
            PasteFrom(source, Paste);
            return true;
        }

        /// <summary>Fills the destination (which starts with these cells) with their values and formulas, adjusted to each cell.</summary>
        public dynamic AutoFill(Range Destination, XlAutoFillType Type = XlAutoFillType.xlFillDefault)
        {
            // This stub ignores Type and repeats the source cells, whereas Excel's default fill
            // extends a numeric series: for example, a source of 1 and 2 fills on as 3 and 4.
            var destination = ((RangeClass)Destination).First;
            var source = First;
            for (int row = destination.FirstRow; row <= destination.LastRow; row++)
                for (int column = destination.FirstColumn; column <= destination.LastColumn; column++)
                {
                    int sourceRow = source.FirstRow + (row - destination.FirstRow) % source.Rows;
                    int sourceColumn = source.FirstColumn + (column - destination.FirstColumn) % source.Columns;
                    var from = Sheet.GetCell(sourceRow, sourceColumn, false);
                    var to = from == null ? null : from.Clone();
                    if (to != null && to.Formula != null) to.Formula = CellAddress.FromR1C1(CellAddress.ToR1C1(from.Formula, sourceRow, sourceColumn), row, column);
                    Sheet.SetCell(row, column, to);
                }
            return true;
        }

        /// <summary>Inserts empty rows (or columns) where these whole rows (or columns) are, moving the sheet's cells down (or right).</summary>
        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            var a = First;
            // This stub ignores Shift and CopyOrigin and refuses a partial range, whereas Excel
            // can insert a partial range by shifting only the cells beside it down or right.
            if (_kind == Kind.Columns || (a.FirstRow == 1 && a.LastRow == WorksheetClass.MaxRow)) Sheet.Shift(false, a.FirstColumn, a.Columns);
            else if (a.FirstColumn == 1 && a.LastColumn == WorksheetClass.MaxColumn) Sheet.Shift(true, a.FirstRow, a.Rows);
            else throw new ArgumentException("The in-memory host inserts whole rows or columns only.");
            return true;
        }

        /// <summary>Deletes these whole rows (or columns), moving the cells below (or to the right) up (or left).</summary>
        public dynamic Delete(object Shift = null)
        {
            var a = First;
            // This stub ignores Shift and refuses a partial range, whereas Excel can delete a
            // partial range by shifting only the neighbouring cells up or left.
            if (_kind == Kind.Columns || (a.FirstRow == 1 && a.LastRow == WorksheetClass.MaxRow)) Sheet.Shift(false, a.FirstColumn, -a.Columns);
            else if (a.FirstColumn == 1 && a.LastColumn == WorksheetClass.MaxColumn) Sheet.Shift(true, a.FirstRow, -a.Rows);
            else throw new ArgumentException("The in-memory host deletes whole rows or columns only.");
            return true;
        }

        /// <summary>Indents the cells' contents by more (or, negative, fewer) levels, from 0 to 15.</summary>
        public void InsertIndent(int InsertAmount)
        {
            Assign(null, (c, v) => c.IndentLevel = Math.Max(0, Math.Min(15, c.IndentLevel + InsertAmount)));
        }

        public IEnumerator GetEnumerator()
        {
            if (_kind != Kind.Cells) return Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
            var cells = new List<Range>();
            foreach (var a in _areas)
                for (int row = a.FirstRow; row <= a.LastRow; row++)
                    for (int column = a.FirstColumn; column <= a.LastColumn; column++)
                        cells.Add(Cell(row, column));
            return cells.GetEnumerator();
        }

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

        /// <summary>The areas of both ranges, which must lie on one sheet.</summary>
        internal static RangeClass Union(RangeClass a, RangeClass b)
        {
            if (a.Sheet != b.Sheet) throw new COMException("The ranges lie on different sheets.", unchecked((int)0x800A03EC));
            return new RangeClass(a.Sheet, a._areas.Concat(b._areas).ToList());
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

        private List<KeyValuePair<long, WorksheetClass.Cell>> StoredCells()
        {
            return _areas.SelectMany(a => Sheet.CellsIn(a)).ToList();
        }

        private IEnumerable<int> RowNumbers()
        {
            return _areas.SelectMany(a => Enumerable.Range(a.FirstRow, a.Rows)).Distinct();
        }

        private static void SetFormula(WorksheetClass.Cell cell, object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            bool isFormula = text.StartsWith("=");
            cell.Formula = isFormula ? text : null;
            // With no calculation engine, a formula cell keeps the value it had until one is written.
            if (!isFormula) cell.Value = value;
        }

        private void PasteFrom(RangeClass source, XlPasteType paste)
        {
            var from = source.First;
            for (int i = 0; i < from.Rows; i++)
                for (int j = 0; j < from.Columns; j++)
                {
                    int row = Row + i, column = Column + j;
                    var copied = source.Sheet.GetCell(from.FirstRow + i, from.FirstColumn + j, false);
                    var target = Sheet.GetCell(row, column, false);
                    WorksheetClass.Cell result;
                    switch (paste)
                    {
                        case XlPasteType.xlPasteFormats:
                            result = copied == null ? new WorksheetClass.Cell() : copied.Clone();
                            result.Value = target == null ? null : target.Value;
                            result.Formula = target == null ? null : target.Formula;
                            break;
                        case XlPasteType.xlPasteValues:
                            result = target == null ? new WorksheetClass.Cell() : target.Clone();
                            result.Value = copied == null ? null : copied.Value;
                            result.Formula = null;
                            break;
                        default:
                            result = copied == null ? null : copied.Clone();
                            if (result != null && result.Formula != null)
                                result.Formula = CellAddress.FromR1C1(CellAddress.ToR1C1(copied.Formula, from.FirstRow + i, from.FirstColumn + j), row, column);
                            break;
                    }
                    Sheet.SetCell(row, column, result);
                }
        }

        /// <summary>One cell's value, or the first area's values as a 1-based [row, column] array.</summary>
        private object Values(Func<WorksheetClass.Cell, object> read)
        {
            return Values((row, column, cell) => read(cell));
        }

        private object Values(Func<int, int, WorksheetClass.Cell, object> read)
        {
            var a = First;
            if (a.Rows == 1 && a.Columns == 1) return read(a.FirstRow, a.FirstColumn, Sheet.GetCell(a.FirstRow, a.FirstColumn, false));
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { a.Rows, a.Columns }, new[] { 1, 1 });
            for (int row = a.FirstRow; row <= a.LastRow; row++)
                for (int column = a.FirstColumn; column <= a.LastColumn; column++)
                    values[row - a.FirstRow + 1, column - a.FirstColumn + 1] = read(row, column, Sheet.GetCell(row, column, false));
            return values;
        }

        /// <summary>A [row, column] array fills the first area cell by cell; any other value goes into every cell.</summary>
        private void Assign(object value, Action<WorksheetClass.Cell, object> write)
        {
            Assign(value, (row, column, cell, v) => write(cell, v));
        }

        private void Assign(object value, Action<int, int, WorksheetClass.Cell, object> write)
        {
            var array = value as Array;
            // When a 2-D array is smaller than the range, this stub leaves the cells beyond the
            // array untouched, whereas Excel fills them with #N/A when values are assigned.
            if (array != null && array.Rank == 2)
            {
                var a = First;
                for (int i = 0; i < array.GetLength(0) && i < a.Rows; i++)
                    for (int j = 0; j < array.GetLength(1) && j < a.Columns; j++)
                        write(a.FirstRow + i, a.FirstColumn + j, Sheet.GetCell(a.FirstRow + i, a.FirstColumn + j, true), array.GetValue(array.GetLowerBound(0) + i, array.GetLowerBound(1) + j));
                return;
            }
            foreach (var a in _areas)
                for (int row = a.FirstRow; row <= a.LastRow; row++)
                    for (int column = a.FirstColumn; column <= a.LastColumn; column++)
                        write(row, column, Sheet.GetCell(row, column, true), value);
        }

        private object AllNoneOrNull(Func<WorksheetClass.Cell, bool> test)
        {
            var results = new List<bool>();
            foreach (var a in _areas)
                for (int row = a.FirstRow; row <= a.LastRow; row++)
                    for (int column = a.FirstColumn; column <= a.LastColumn; column++)
                        results.Add(test(Sheet.GetCell(row, column, false)));
            results = results.Distinct().ToList();
            return results.Count == 1 ? (object)results[0] : null;
        }

        internal object SameOrNull(Func<WorksheetClass.Cell, object> read)
        {
            var results = new List<object>();
            foreach (var a in _areas)
                for (int row = a.FirstRow; row <= a.LastRow; row++)
                    for (int column = a.FirstColumn; column <= a.LastColumn; column++)
                        results.Add(read(Sheet.GetCell(row, column, false)));
            results = results.Distinct().ToList();
            return results.Count == 1 ? results[0] : null;
        }

        internal void Write(Action<WorksheetClass.Cell> write)
        {
            Assign(null, (c, v) => write(c));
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

    /// <summary>The font of a range's cells: a value is null when the cells differ.</summary>
    public class FontClass : Font
    {
        private readonly RangeClass _range;

        internal FontClass(RangeClass range)
        {
            _range = range;
        }

        public dynamic Bold
        {
            get { return _range.SameOrNull(c => c != null && c.Bold); }
            set { bool v = value; _range.Write(c => c.Bold = v); }
        }

        public dynamic Italic
        {
            get { return _range.SameOrNull(c => c != null && c.Italic); }
            set { bool v = value; _range.Write(c => c.Italic = v); }
        }

        public dynamic Size
        {
            get { return _range.SameOrNull(c => c == null ? 11d : c.Size); }
            set { double v = Convert.ToDouble(value); _range.Write(c => c.Size = v); }
        }

        public dynamic Name
        {
            get { return _range.SameOrNull(c => c == null ? "Calibri" : c.FontName); }
            set { string v = value; _range.Write(c => c.FontName = v); }
        }
    }

    /// <summary>Stands in for Excel's indexed property Range.Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo].</summary>
    public sealed class IndexedAddress
    {
        private readonly Func<object, object, XlReferenceStyle, object, object, string> _get;

        internal IndexedAddress(Func<object, object, XlReferenceStyle, object, object, string> get)
        {
            _get = get;
        }

        public string this[object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null]
        {
            get { return _get(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo); }
        }
    }
}
