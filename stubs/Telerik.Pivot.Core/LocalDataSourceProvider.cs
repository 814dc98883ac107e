// Stand-in for Telerik UI for WPF pivot engine (Telerik.Pivot.Core): groups the items of its
// ItemsSource by the row and column descriptions and sums each aggregate description per cell.
// The result is a table (one row per row group, one column per column group and aggregate) that
// a pivot grid shows; it is rebuilt when ItemsSource is set and when a deferred refresh ends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using Telerik.Pivot.Core.Fields;

namespace Telerik.Pivot.Core
{
    public abstract class DataProviderBase
    {
        /// <summary>
        /// This stub raises the event with EventArgs.Empty, while Telerik's StatusChanged passes
        /// DataProviderStatusChangedEventArgs, which carry the new status.
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// Nothing is held back while the deferral is open: setting ItemsSource inside it still
        /// refreshes at once, and disposing refreshes again. Telerik's DeferRefresh instead
        /// postpones refreshes until the deferral ends.
        /// </summary>
        public IDisposable DeferRefresh()
        {
            return new Deferral(this);
        }

        public abstract void Refresh();

        protected void OnStatusChanged()
        {
            var handler = StatusChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private class Deferral : IDisposable
        {
            private readonly DataProviderBase _provider;

            public Deferral(DataProviderBase provider)
            {
                _provider = provider;
            }

            public void Dispose()
            {
                _provider.Refresh();
            }
        }
    }

    public class LocalDataSourceProvider : DataProviderBase
    {
        private IEnumerable _itemsSource;

        public LocalDataSourceProvider()
        {
            RowGroupDescriptions = new Collection<PropertyGroupDescriptionBase>();
            ColumnGroupDescriptions = new Collection<PropertyGroupDescriptionBase>();
            AggregateDescriptions = new Collection<PropertyAggregateDescription>();
            FieldDescriptionsProvider = new LocalDataSourceFieldDescriptionsProvider();
        }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                _itemsSource = value;
                Refresh();
            }
        }

        public LocalDataSourceFieldDescriptionsProvider FieldDescriptionsProvider { get; set; }

        public Collection<PropertyGroupDescriptionBase> RowGroupDescriptions { get; private set; }

        public Collection<PropertyGroupDescriptionBase> ColumnGroupDescriptions { get; private set; }

        public Collection<PropertyAggregateDescription> AggregateDescriptions { get; private set; }

        /// <summary>
        /// This is a plain DataTable here, where Telerik exposes Results as an IPivotResults.
        /// </summary>
        public DataTable Results { get; private set; }

        public ContainerNode Fields { get; private set; }

        /// <summary>
        /// This stub computes synchronously on the calling thread, while Telerik's provider builds
        /// its results in the background by default.
        /// </summary>
        public override void Refresh()
        {
            var items = _itemsSource == null ? new List<object>() : _itemsSource.Cast<object>().ToList();
            Fields = FieldDescriptionsProvider == null ? null : FieldDescriptionsProvider.GetDescriptionsData(_itemsSource);

            var table = new DataTable();
            foreach (var row in RowGroupDescriptions)
                table.Columns.Add(row.PropertyName, typeof(string));

            var columnKeys = Order(items, ColumnGroupDescriptions).Select(i => Key(i, ColumnGroupDescriptions)).Distinct().ToList();
            foreach (var columnKey in columnKeys)
                foreach (var aggregate in AggregateDescriptions)
                    table.Columns.Add(string.Join(" / ", new[] { columnKey, aggregate.PropertyName }.Where(s => s.Length > 0)), typeof(string));

            foreach (var rowGroup in Order(items, RowGroupDescriptions).GroupBy(i => Key(i, RowGroupDescriptions)))
            {
                var values = new List<object>();
                var first = rowGroup.First();
                for (var level = 0; level < RowGroupDescriptions.Count; level++)
                    values.Add(Convert.ToString(RowGroupDescriptions[level].GetGroupName(first, level), CultureInfo.CurrentCulture));
                foreach (var columnKey in columnKeys)
                {
                    var cell = rowGroup.Where(i => Key(i, ColumnGroupDescriptions) == columnKey).ToList();
                    foreach (var aggregate in AggregateDescriptions)
                    {
                        var sum = cell.Select(i => PropertyGroupDescriptionBase.PropertyValue(i, aggregate.PropertyName))
                            .Where(v => v != null && !(v is DBNull))
                            .Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                        values.Add(string.IsNullOrEmpty(aggregate.StringFormat)
                            ? sum.ToString(CultureInfo.CurrentCulture)
                            : string.Format(CultureInfo.CurrentCulture, aggregate.StringFormat.Contains("{0") ? aggregate.StringFormat : "{0:" + aggregate.StringFormat + "}", sum));
                    }
                }
                table.Rows.Add(values.ToArray());
            }

            Results = table;
            OnStatusChanged();
        }

        private static IEnumerable<object> Order(IEnumerable<object> items, IList<PropertyGroupDescriptionBase> descriptions)
        {
            IOrderedEnumerable<object> ordered = null;
            for (var level = 0; level < descriptions.Count; level++)
            {
                var description = descriptions[level];
                var depth = level;
                if (description.SortOrder == SortOrder.None)
                    continue;
                Func<object, object> key = i => description.GetGroupName(i, depth);
                var comparer = Comparer<object>.Create(CompareNames);
                if (ordered == null)
                    ordered = description.SortOrder == SortOrder.Descending ? items.OrderByDescending(key, comparer) : items.OrderBy(key, comparer);
                else
                    ordered = description.SortOrder == SortOrder.Descending ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer);
            }
            return ordered ?? items;
        }

        private static int CompareNames(object x, object y)
        {
            var comparable = x as IComparable;
            if (comparable != null && y != null && x.GetType() == y.GetType())
                return comparable.CompareTo(y);
            return string.Compare(Convert.ToString(x, CultureInfo.CurrentCulture), Convert.ToString(y, CultureInfo.CurrentCulture), StringComparison.CurrentCulture);
        }

        private static string Key(object item, IList<PropertyGroupDescriptionBase> descriptions)
        {
            return string.Join(" / ", descriptions.Select((d, level) => Convert.ToString(d.GetGroupName(item, level), CultureInfo.CurrentCulture)));
        }
    }
}
