// Stands in for Aspose.Cells.Tables (ListObject, ListColumn, their collections, TableStyleType,
// TotalsCalculation): the tables of a ClosedXML sheet. Rows and columns are 0-based.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Aspose.Cells.Tables
{
    public enum TableStyleType { None, TableStyleLight1, TableStyleMedium2, TableStyleMedium9 }

    public enum TotalsCalculation { None, Sum, Count, Average, Max, Min }

    public class ListObject
    {
        internal ListObject(Worksheet worksheet, IXLTable table)
        {
            Worksheet = worksheet;
            Xl = table;
        }

        private Worksheet Worksheet { get; }
        internal IXLTable Xl { get; }

        private IXLRangeAddress Address => Xl.RangeAddress;

        public int StartRow => Address.FirstAddress.RowNumber - 1;
        public int StartColumn => Address.FirstAddress.ColumnNumber - 1;
        public int EndRow => Address.LastAddress.RowNumber - 1;
        public int EndColumn => Address.LastAddress.ColumnNumber - 1;

        /// <summary>The data rows, without header and totals rows.</summary>
        public Range DataRange
        {
            get
            {
                var first = StartRow + (ShowHeaderRow ? 1 : 0);
                var last = EndRow - (ShowTotals ? 1 : 0);
                return Worksheet.Cells.CreateRange(first, StartColumn, last - first + 1, EndColumn - StartColumn + 1);
            }
        }

        public ListColumnCollection ListColumns => new ListColumnCollection(this, Worksheet);

        public bool ShowHeaderRow
        {
            get => Xl.ShowHeaderRow;
            set => Xl.ShowHeaderRow = value;
        }

        public bool ShowTotals
        {
            get => Xl.ShowTotalsRow;
            set => Xl.ShowTotalsRow = value;
        }

        public bool ShowAutoFilter
        {
            get => Xl.ShowAutoFilter;
            set => Xl.ShowAutoFilter = value;
        }

        public TableStyleType TableStyleType
        {
            // Only TableStyleMedium2 reads back here: a table set to TableStyleLight1 or
            // TableStyleMedium9 reports None, where Aspose returns the style that was set.
            get => Xl.Theme == XLTableTheme.TableStyleMedium2 ? TableStyleType.TableStyleMedium2 : TableStyleType.None;
            set => Xl.Theme = value == TableStyleType.TableStyleMedium2 ? XLTableTheme.TableStyleMedium2
                : value == TableStyleType.TableStyleMedium9 ? XLTableTheme.TableStyleMedium9
                : value == TableStyleType.TableStyleLight1 ? XLTableTheme.TableStyleLight1 : XLTableTheme.None;
        }

        public string DisplayName
        {
            get => Xl.Name;
            set => Xl.Name = value;
        }

        /// <summary>Resizes the table to the given 0-based corners.</summary>
        public void Resize(int startRow, int startColumn, int endRow, int endColumn, bool hasHeaders)
        {
            // hasHeaders is ignored, so the header row setting stays as it was, whereas Aspose's
            // Resize uses it to say whether the resized table has headers.
            Xl.Resize(Worksheet.Xl.Range(startRow + 1, startColumn + 1, endRow + 1, endColumn + 1));
        }
    }

    public class ListColumn
    {
        internal ListColumn(ListObject listObject, Worksheet worksheet, IXLTableField field)
        {
            ListObject = listObject;
            Worksheet = worksheet;
            Xl = field;
        }

        private ListObject ListObject { get; }
        private Worksheet Worksheet { get; }
        internal IXLTableField Xl { get; }

        public string Name
        {
            get => Xl.Name;
            set => Xl.Name = value;
        }

        /// <summary>The whole column of the table, header and totals included.</summary>
        public Range Range => Worksheet.Cells.CreateRange(ListObject.StartRow, ListObject.StartColumn + Xl.Index, ListObject.EndRow - ListObject.StartRow + 1, 1);

        public TotalsCalculation TotalsCalculation
        {
            get => (TotalsCalculation)(int)MapBack(Xl.TotalsRowFunction);
            set => Xl.TotalsRowFunction = Map(value);
        }

        public string TotalsRowLabel
        {
            get => Xl.TotalsRowLabel;
            set => Xl.TotalsRowLabel = value;
        }

        private static XLTotalsRowFunction Map(TotalsCalculation calculation)
        {
            switch (calculation)
            {
                case TotalsCalculation.Sum: return XLTotalsRowFunction.Sum;
                case TotalsCalculation.Count: return XLTotalsRowFunction.Count;
                case TotalsCalculation.Average: return XLTotalsRowFunction.Average;
                case TotalsCalculation.Max: return XLTotalsRowFunction.Maximum;
                case TotalsCalculation.Min: return XLTotalsRowFunction.Minimum;
                default: return XLTotalsRowFunction.None;
            }
        }

        private static TotalsCalculation MapBack(XLTotalsRowFunction function)
        {
            switch (function)
            {
                case XLTotalsRowFunction.Sum: return TotalsCalculation.Sum;
                case XLTotalsRowFunction.Count: return TotalsCalculation.Count;
                case XLTotalsRowFunction.Average: return TotalsCalculation.Average;
                case XLTotalsRowFunction.Maximum: return TotalsCalculation.Max;
                case XLTotalsRowFunction.Minimum: return TotalsCalculation.Min;
                default: return TotalsCalculation.None;
            }
        }
    }

    public class ListColumnCollection : IEnumerable<ListColumn>
    {
        private readonly ListObject _listObject;
        private readonly Worksheet _worksheet;

        internal ListColumnCollection(ListObject listObject, Worksheet worksheet)
        {
            _listObject = listObject;
            _worksheet = worksheet;
        }

        private List<ListColumn> All() => _listObject.Xl.Fields.Select(f => new ListColumn(_listObject, _worksheet, f)).ToList();

        public int Count => _listObject.Xl.Fields.Count();

        public ListColumn this[int index] => All()[index];

        public ListColumn this[string name] => All().FirstOrDefault(c => c.Name == name);

        public IEnumerator<ListColumn> GetEnumerator() => All().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ListObjectCollection : IEnumerable<ListObject>
    {
        private readonly Worksheet _worksheet;
        private readonly Dictionary<IXLTable, ListObject> _tables = new Dictionary<IXLTable, ListObject>();

        internal ListObjectCollection(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        /// <summary>One wrapper per table, so tables compare by reference.</summary>
        private List<ListObject> All()
        {
            return _worksheet.Xl.Tables.Select(t =>
            {
                if (!_tables.TryGetValue(t, out var listObject))
                {
                    listObject = new ListObject(_worksheet, t);
                    _tables[t] = listObject;
                }
                return listObject;
            }).ToList();
        }

        public int Count => All().Count;

        public ListObject this[int index] => All()[index];

        public ListObject this[string name] => All().FirstOrDefault(t => t.DisplayName == name);

        /// <summary>Makes a table over the 0-based corners and returns its index.</summary>
        public int Add(int startRow, int startColumn, int endRow, int endColumn, bool hasHeaders)
        {
            var range = _worksheet.Xl.Range(startRow + 1, startColumn + 1, endRow + 1, endColumn + 1);
            var table = range.CreateTable();
            table.ShowHeaderRow = hasHeaders;
            return All().FindIndex(t => t.Xl == table);
        }

        public int IndexOf(ListObject listObject) => All().IndexOf(listObject);

        /// <summary>Removes the table; its cells keep their contents.</summary>
        public void RemoveAt(int index)
        {
            var table = All()[index];
            _worksheet.Xl.Tables.Remove(table.DisplayName);
            _tables.Remove(table.Xl);
        }

        public IEnumerator<ListObject> GetEnumerator() => All().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
