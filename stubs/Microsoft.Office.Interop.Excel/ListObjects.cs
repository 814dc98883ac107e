// Stand-in for the Excel primary interop assembly: a sheet's tables (list objects): a block of
// cells with a header row naming the columns (when shown), the data rows, and a totals row (when
// shown), with its table style options.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlListObjectSourceType
    {
        xlSrcExternal = 0,
        xlSrcRange = 1,
        xlSrcXml = 2,
        xlSrcQuery = 3
    }

    public enum XlYesNoGuess
    {
        xlGuess = 0,
        xlYes = 1,
        xlNo = 2
    }

    public interface ListObjects : IEnumerable
    {
        int Count { get; }
        ListObject this[object Index] { get; }
        ListObject Add(XlListObjectSourceType SourceType = XlListObjectSourceType.xlSrcRange, object Source = null, object LinkSource = null, XlYesNoGuess XlListObjectHasHeaders = XlYesNoGuess.xlGuess, object Destination = null, object TableStyleName = null);
    }

    public interface ListObject
    {
        string Name { get; set; }
        Application Application { get; }
        Range Range { get; }
        Range HeaderRowRange { get; }
        Range DataBodyRange { get; }
        Range TotalsRowRange { get; }
        ListColumns ListColumns { get; }
        AutoFilter AutoFilter { get; }
        bool ShowAutoFilter { get; set; }
        bool ShowHeaders { get; set; }
        bool ShowTotals { get; set; }
        bool ShowTableStyleFirstColumn { get; set; }
        bool ShowTableStyleLastColumn { get; set; }
        bool ShowTableStyleRowStripes { get; set; }
        bool ShowTableStyleColumnStripes { get; set; }
        dynamic TableStyle { get; set; }
        void Resize(Range Range);
        void Delete();
    }

    public interface ListColumns : IEnumerable
    {
        int Count { get; }
        ListColumn this[object Index] { get; }
    }

    public interface ListColumn
    {
        /// <summary>
        /// Read-only here; in Excel a list column's Name can also be set, which rewrites its header
        /// cell.
        /// </summary>
        string Name { get; }
        int Index { get; }
        Range Range { get; }
        Range DataBodyRange { get; }
        Range Total { get; }
        XlTotalsCalculation TotalsCalculation { get; set; }
    }

    public interface AutoFilter
    {
        void ShowAllData();
    }

    public interface TableStyle
    {
        string Name { get; }
    }

    public class ListObjectsClass : ListObjects
    {
        private readonly WorksheetClass _sheet;
        private readonly List<ListObjectClass> _lists = new List<ListObjectClass>();

        internal ListObjectsClass(WorksheetClass sheet)
        {
            _sheet = sheet;
        }

        public int Count { get { return _lists.Count; } }

        /// <summary>By 1-based position or by name.</summary>
        public ListObject this[object Index]
        {
            get
            {
                var name = Index as string;
                var list = name == null ? _lists[Convert.ToInt32(Index) - 1] : _lists.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
                if (list == null) throw new COMException("No table is named " + name, unchecked((int)0x8002000B));
                return list;
            }
        }

        /// <summary>A table ("TableN") over the cells given as Source; their first row names the columns.</summary>
        public ListObject Add(XlListObjectSourceType SourceType = XlListObjectSourceType.xlSrcRange, object Source = null, object LinkSource = null, XlYesNoGuess XlListObjectHasHeaders = XlYesNoGuess.xlGuess, object Destination = null, object TableStyleName = null)
        {
            // SourceType, LinkSource, XlListObjectHasHeaders and Destination are ignored, and
            // Source must be cells. The first row is always taken as the header row, where Excel
            // adds a new header row for xlNo. Nothing stops the new table from overlapping another
            // one, which Excel refuses.
            var range = (RangeClass)Source;
            int number = 1;
            while (range.Sheet.Workbook.Worksheets.Cast<WorksheetClass>().SelectMany(s => s.ListObjects.Cast<ListObject>()).Any(l => l.Name == "Table" + number)) number++;
            var list = new ListObjectClass(this, range.Sheet, range.Area) { Name = "Table" + number };
            if (!CellAddress.IsMissing(TableStyleName)) list.TableStyle = TableStyleName;
            _lists.Add(list);
            return list;
        }

        internal void Remove(ListObjectClass list)
        {
            _lists.Remove(list);
        }

        public IEnumerator GetEnumerator()
        {
            return _lists.ToList().GetEnumerator();
        }
    }

    public class ListObjectClass : ListObject
    {
        private readonly ListObjectsClass _owner;
        private readonly WorksheetClass _sheet;
        private readonly Dictionary<int, XlTotalsCalculation> _totals = new Dictionary<int, XlTotalsCalculation>();
        private List<string> _hiddenHeaders;
        private string _tableStyle = "TableStyleMedium2";

        internal ListObjectClass(ListObjectsClass owner, WorksheetClass sheet, Area area)
        {
            _owner = owner;
            _sheet = sheet;
            Area = area;
        }

        internal Area Area { get; private set; }
        internal WorksheetClass Sheet { get { return _sheet; } }

        public string Name { get; set; }
        public Application Application { get { return _sheet.Application; } }
        public Range Range { get { return Block(Area.FirstRow, Area.LastRow); } }
        public Range HeaderRowRange { get { return ShowHeaders ? Block(Area.FirstRow, Area.FirstRow) : null; } }
        public Range TotalsRowRange { get { return ShowTotals ? Block(Area.LastRow, Area.LastRow) : null; } }

        /// <summary>The data rows; null when the table has none.</summary>
        public Range DataBodyRange
        {
            get
            {
                int first = BodyFirstRow, last = BodyLastRow;
                return first <= last ? Block(first, last) : null;
            }
        }

        internal int BodyFirstRow { get { return Area.FirstRow + (ShowHeaders ? 1 : 0); } }
        internal int BodyLastRow { get { return Area.LastRow - (ShowTotals ? 1 : 0); } }

        public ListColumns ListColumns
        {
            get { return new ListColumnsClass(Enumerable.Range(1, Area.Columns).Select(i => new ListColumnClass(this, i)).ToList()); }
        }

        /// <summary>The table's filter (null when its filter buttons are off); the in-memory host filters no rows.</summary>
        public AutoFilter AutoFilter { get { return ShowAutoFilter ? new AutoFilterClass() : null; } }

        public bool ShowAutoFilter { get; set; } = true;

        /// <summary>Turning the header row off gives its row to the data (the names are kept); turning it on takes the row above.</summary>
        public bool ShowHeaders
        {
            get { return _hiddenHeaders == null; }
            set
            {
                if (value == ShowHeaders) return;
                if (value)
                {
                    Area = new Area(Area.FirstRow - 1, Area.FirstColumn, Area.LastRow, Area.LastColumn);
                    for (int i = 0; i < _hiddenHeaders.Count; i++) _sheet.GetCell(Area.FirstRow, Area.FirstColumn + i, true).Value = _hiddenHeaders[i];
                    _hiddenHeaders = null;
                }
                else
                {
                    _hiddenHeaders = Enumerable.Range(1, Area.Columns).Select(HeaderName).ToList();
                    for (int i = 0; i < Area.Columns; i++) _sheet.SetCell(Area.FirstRow, Area.FirstColumn + i, null);
                    Area = new Area(Area.FirstRow + 1, Area.FirstColumn, Area.LastRow, Area.LastColumn);
                }
            }
        }

        /// <summary>Turning the totals row on adds a row below the data; turning it off removes it.</summary>
        public bool ShowTotals
        {
            get { return _showTotals; }
            set
            {
                if (value == _showTotals) return;
                if (!value)
                    for (int i = 0; i < Area.Columns; i++) _sheet.SetCell(Area.LastRow, Area.FirstColumn + i, null);
                Area = new Area(Area.FirstRow, Area.FirstColumn, Area.LastRow + (value ? 1 : -1), Area.LastColumn);
                _showTotals = value;
            }
        }
        private bool _showTotals;

        public bool ShowTableStyleFirstColumn { get; set; }
        public bool ShowTableStyleLastColumn { get; set; }
        public bool ShowTableStyleRowStripes { get; set; } = true;
        public bool ShowTableStyleColumnStripes { get; set; }

        /// <summary>The table style, or "" when the table has none; set by name or by style.</summary>
        public dynamic TableStyle
        {
            get { return string.IsNullOrEmpty(_tableStyle) ? (object)string.Empty : new TableStyleClass(_tableStyle); }
            // Any name is kept, known or not; Excel raises an error for a style name the workbook
            // doesn't define.
            set { _tableStyle = value is TableStyle ? ((TableStyle)value).Name : Convert.ToString(value); }
        }

        /// <summary>The table takes the cells of the range (its header row first, when shown).</summary>
        public void Resize(Range Range)
        {
            // Any range is taken as given; Excel requires the header row to stay on the same row
            // and the new range to overlap the table, and raises an error otherwise.
            Area = ((RangeClass)Range).Area;
        }

        /// <summary>Removes the table and what its cells hold.</summary>
        public void Delete()
        {
            Range.Clear();
            _owner.Remove(this);
        }

        internal string HeaderName(int index)
        {
            if (_hiddenHeaders != null) return _hiddenHeaders[index - 1];
            var cell = _sheet.GetCell(Area.FirstRow, Area.FirstColumn + index - 1, false);
            return cell == null ? "" : Convert.ToString(cell.Value, CultureInfo.InvariantCulture);
        }

        internal XlTotalsCalculation GetTotal(int index)
        {
            XlTotalsCalculation calculation;
            return _totals.TryGetValue(index, out calculation) ? calculation : XlTotalsCalculation.xlTotalsCalculationNone;
        }

        /// <summary>Sets the column's total: Excel's SUBTOTAL formula over the column in the totals row, or nothing.</summary>
        internal void SetTotal(int index, XlTotalsCalculation calculation)
        {
            _totals[index] = calculation;
            if (!ShowTotals) return;
            var codes = new Dictionary<XlTotalsCalculation, int>
            {
                { XlTotalsCalculation.xlTotalsCalculationSum, 109 }, { XlTotalsCalculation.xlTotalsCalculationAverage, 101 },
                { XlTotalsCalculation.xlTotalsCalculationCount, 103 }, { XlTotalsCalculation.xlTotalsCalculationCountNums, 102 },
                { XlTotalsCalculation.xlTotalsCalculationMin, 105 }, { XlTotalsCalculation.xlTotalsCalculationMax, 104 }
            };
            var cell = _sheet.GetCell(Area.LastRow, Area.FirstColumn + index - 1, true);
            cell.Value = null;
            cell.Formula = codes.ContainsKey(calculation) ? string.Format("=SUBTOTAL({0},{1}[{2}])", codes[calculation], Name, HeaderName(index)) : null;
        }

        internal Range Block(int firstRow, int lastRow)
        {
            return new RangeClass(_sheet, new List<Area> { new Area(firstRow, Area.FirstColumn, lastRow, Area.LastColumn) });
        }

        /// <summary>Follows the rows (or columns) the sheet inserts or deletes at <paramref name="at"/>.</summary>
        internal void Shift(bool rows, int at, int count)
        {
            int first = rows ? Area.FirstRow : Area.FirstColumn, last = rows ? Area.LastRow : Area.LastColumn;
            if (count > 0)
            {
                if (at <= first) first += count;
                if (at <= last) last += count;
            }
            else
            {
                int end = at - count - 1;
                first = first > end ? first + count : Math.Min(first, at);
                last = last > end ? last + count : Math.Min(last, at - 1);
            }
            Area = rows ? new Area(first, Area.FirstColumn, last, Area.LastColumn) : new Area(Area.FirstRow, first, Area.LastRow, last);
        }
    }

    public class ListColumnsClass : ListColumns
    {
        private readonly List<ListColumnClass> _columns;

        internal ListColumnsClass(List<ListColumnClass> columns)
        {
            _columns = columns;
        }

        public int Count { get { return _columns.Count; } }

        /// <summary>By 1-based position or by name.</summary>
        public ListColumn this[object Index]
        {
            get
            {
                var name = Index as string;
                var column = name == null ? _columns[Convert.ToInt32(Index) - 1] : _columns.FirstOrDefault(c => c.Name == name);
                if (column == null) throw new COMException("No column is named " + name, unchecked((int)0x8002000B));
                return column;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _columns.GetEnumerator();
        }
    }

    public class ListColumnClass : ListColumn
    {
        private readonly ListObjectClass _list;

        internal ListColumnClass(ListObjectClass list, int index)
        {
            _list = list;
            Index = index;
        }

        private int SheetColumn { get { return _list.Area.FirstColumn + Index - 1; } }

        /// <summary>The column's header text.</summary>
        public string Name { get { return _list.HeaderName(Index); } }

        public int Index { get; }

        public Range Range
        {
            get { return new RangeClass(_list.Sheet, new List<Area> { new Area(_list.Area.FirstRow, SheetColumn, _list.Area.LastRow, SheetColumn) }); }
        }

        public Range DataBodyRange
        {
            get
            {
                int first = _list.BodyFirstRow, last = _list.BodyLastRow;
                return first <= last ? new RangeClass(_list.Sheet, new List<Area> { new Area(first, SheetColumn, last, SheetColumn) }) : null;
            }
        }

        /// <summary>The column's cell in the totals row; null when that row is off.</summary>
        public Range Total
        {
            get { return _list.ShowTotals ? new RangeClass(_list.Sheet, new List<Area> { new Area(_list.Area.LastRow, SheetColumn, _list.Area.LastRow, SheetColumn) }) : null; }
        }

        public XlTotalsCalculation TotalsCalculation
        {
            get { return _list.GetTotal(Index); }
            set { _list.SetTotal(Index, value); }
        }
    }

    public class AutoFilterClass : AutoFilter
    {
        public void ShowAllData()
        {
        }
    }

    public class TableStyleClass : TableStyle
    {
        internal TableStyleClass(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
