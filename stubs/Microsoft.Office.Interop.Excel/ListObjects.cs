// Stand-in for the Excel primary interop assembly: a sheet's tables (list objects): a block of
// cells whose first row holds the column names.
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
        Range Range { get; }
        ListColumns ListColumns { get; }
        AutoFilter AutoFilter { get; }
    }

    public interface ListColumns : IEnumerable
    {
        int Count { get; }
        ListColumn this[object Index] { get; }
    }

    public interface ListColumn
    {
        string Name { get; }
        int Index { get; }
        Range Range { get; }
    }

    public interface AutoFilter
    {
        void ShowAllData();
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
            var range = (RangeClass)Source;
            var list = new ListObjectClass(range.Sheet, range.Area) { Name = "Table" + (_lists.Count + 1) };
            _lists.Add(list);
            return list;
        }

        public IEnumerator GetEnumerator()
        {
            return _lists.GetEnumerator();
        }
    }

    public class ListObjectClass : ListObject
    {
        private readonly WorksheetClass _sheet;

        internal ListObjectClass(WorksheetClass sheet, Area area)
        {
            _sheet = sheet;
            Area = area;
        }

        internal Area Area { get; }

        public string Name { get; set; }
        public Range Range { get { return new RangeClass(_sheet, new List<Area> { Area }); } }

        public ListColumns ListColumns
        {
            get { return new ListColumnsClass(Enumerable.Range(1, Area.Columns).Select(i => new ListColumnClass(_sheet, Area, i)).ToList()); }
        }

        /// <summary>The in-memory host filters no rows, so there is always all data to show.</summary>
        public AutoFilter AutoFilter { get; } = new AutoFilterClass();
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
        private readonly WorksheetClass _sheet;
        private readonly Area _table;

        internal ListColumnClass(WorksheetClass sheet, Area table, int index)
        {
            _sheet = sheet;
            _table = table;
            Index = index;
        }

        /// <summary>The text of the column's header cell.</summary>
        public string Name
        {
            get
            {
                var cell = _sheet.GetCell(_table.FirstRow, _table.FirstColumn + Index - 1, false);
                return cell == null ? "" : Convert.ToString(cell.Value, CultureInfo.InvariantCulture);
            }
        }

        public int Index { get; }

        public Range Range
        {
            get
            {
                int column = _table.FirstColumn + Index - 1;
                return new RangeClass(_sheet, new List<Area> { new Area(_table.FirstRow, column, _table.LastRow, column) });
            }
        }
    }

    public class AutoFilterClass : AutoFilter
    {
        public void ShowAllData()
        {
        }
    }
}
