// Stand-in for Telerik UI for WPF grid (Telerik.Windows.Controls.GridView): the grid on WPF's
// DataGrid. Its own columns (GridViewColumn) become DataGrid text columns; group descriptors group
// the items view; selection, current cell and column moves are raised as the suite's events; the
// rows export as text, CSV or HTML with the columns' aggregate totals as footer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewDataControl : DataGrid
    {
        private readonly Dictionary<DataGridColumn, GridViewColumn> _columnMap = new Dictionary<DataGridColumn, GridViewColumn>();
        private GridViewClipboardCopyMode _clipboardCopyMode;

        public GridViewDataControl()
        {
            Columns = new ObservableCollection<GridViewColumn>();
            Columns.CollectionChanged += OnColumnsChanged;
            GroupDescriptors = new ObservableCollection<IGroupDescriptor>();
            GroupDescriptors.CollectionChanged += (s, e) => ApplyGroups();
            base.ColumnReordered += OnBaseColumnReordered;
        }

        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public new event EventHandler<GridViewCurrentCellChangedEventArgs> CurrentCellChanged;

        public new event EventHandler<ColumnReorderingEventArgs> ColumnReordering;

        public event EventHandler<GridViewGroupingEventArgs> Grouping;

        public new ObservableCollection<GridViewColumn> Columns { get; private set; }

        public ObservableCollection<IGroupDescriptor> GroupDescriptors { get; private set; }

        public bool ShowColumnFooters { get; set; }

        public bool ShowGroupFooters { get; set; }

        public bool AutoExpandGroups { get; set; }

        public GridViewClipboardCopyMode ClipboardCopyMode
        {
            get { return _clipboardCopyMode; }
            set
            {
                _clipboardCopyMode = value;
                base.ClipboardCopyMode = value.HasFlag(GridViewClipboardCopyMode.Header)
                    ? DataGridClipboardCopyMode.IncludeHeader
                    : value == GridViewClipboardCopyMode.None ? DataGridClipboardCopyMode.None : DataGridClipboardCopyMode.ExcludeHeader;
            }
        }

        /// <summary>
        /// This only refreshes the items view, and no footer totals are shown outside Export,
        /// unlike Telerik's grid, which recalculates the shown aggregates.
        /// </summary>
        public void CalculateAggregates()
        {
            Items.Refresh();
        }

        /// <summary>
        /// Export ignores ShowGroupFooters and grouping, and each column footer uses just the first
        /// aggregate function, while Telerik's grid can export group footers and every aggregate
        /// result.
        /// </summary>
        public void Export(Stream stream, GridViewExportOptions options)
        {
            var columns = Columns.OfType<GridViewBoundColumnBase>().Where(c => c.IsVisible).ToList();
            var rows = Items.Cast<object>().Where(i => i != CollectionView.NewItemPlaceholder).ToList();
            var lines = new List<IList<string>>();
            if (options.ShowColumnHeaders)
                lines.Add(columns.Select(c => Convert.ToString(c.Header, CultureInfo.CurrentCulture)).ToList());
            foreach (var row in rows)
                lines.Add(columns.Select(c => FormatCell(c, ReadValue(row, c))).ToList());
            if (options.ShowColumnFooters && ShowColumnFooters)
                lines.Add(columns.Select(c => FooterText(c, rows)).ToList());

            var writer = new StreamWriter(stream, new UTF8Encoding(false));
            switch (options.Format)
            {
                case ExportFormat.Html:
                    writer.Write("<table>");
                    foreach (var line in lines)
                        writer.Write("<tr>" + string.Concat(line.Select(v => "<td>" + WebUtility.HtmlEncode(v) + "</td>")) + "</tr>");
                    writer.Write("</table>");
                    break;
                case ExportFormat.Csv:
                    foreach (var line in lines)
                        writer.WriteLine(string.Join(",", line.Select(v => "\"" + (v ?? "").Replace("\"", "\"\"") + "\"")));
                    break;
                default:
                    foreach (var line in lines)
                        writer.WriteLine(string.Join("\t", line));
                    break;
            }
            writer.Flush();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var handler = SelectionChanged;
            if (handler != null)
                handler(this, new SelectionChangeEventArgs(e.RemovedItems, e.AddedItems));
        }

        /// <summary>
        /// The new cell's Value is the whole row item, not the column's value as in Telerik's grid,
        /// and its ParentRow stays null.
        /// </summary>
        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            var handler = CurrentCellChanged;
            if (handler == null)
                return;
            GridViewColumn column = null;
            if (CurrentCell.Column != null)
                _columnMap.TryGetValue(CurrentCell.Column, out column);
            handler(this, new GridViewCurrentCellChangedEventArgs
            {
                NewCell = column == null ? null : new GridViewCell { Column = column, Value = CurrentCell.Item }
            });
        }

        /// <summary>
        /// ColumnReordering fires after the DataGrid has already moved the column, so Cancel only
        /// keeps the old DisplayIndex and does not undo the move, unlike Telerik's grid.
        /// </summary>
        private void OnBaseColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            GridViewColumn column;
            var handler = ColumnReordering;
            if (handler == null || !_columnMap.TryGetValue(e.Column, out column))
                return;
            var args = new ColumnReorderingEventArgs { Column = column, NewDisplayIndex = e.Column.DisplayIndex };
            handler(this, args);
            if (!args.Cancel)
                column.DisplayIndex = e.Column.DisplayIndex;
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var column in _columnMap.Values)
                RemoveLogicalChild(column);
            _columnMap.Clear();
            base.Columns.Clear();
            var index = 0;
            foreach (var column in Columns)
            {
                AddLogicalChild(column);
                column.DisplayIndex = index++;
                var gridColumn = new DataGridTextColumn
                {
                    Header = column.Header,
                    Visibility = column.IsVisible ? Visibility.Visible : Visibility.Collapsed
                };
                var bound = column as GridViewBoundColumnBase;
                if (bound != null && bound.DataMemberBinding != null)
                {
                    gridColumn.Binding = new Binding(bound.DataMemberBinding.Path.Path)
                    {
                        StringFormat = string.IsNullOrEmpty(bound.DataFormatString) || bound.DataFormatString.Contains("{0")
                            ? bound.DataFormatString
                            : "{0:" + bound.DataFormatString + "}"
                    };
                }
                _columnMap[gridColumn] = column;
                base.Columns.Add(gridColumn);
            }
        }

        /// <summary>
        /// Grouping is never raised here, and AutoExpandGroups is ignored, while Telerik's grid
        /// raises Grouping before it applies a descriptor.
        /// </summary>
        private void ApplyGroups()
        {
            var view = CollectionViewSource.GetDefaultView(ItemsSource ?? Items);
            if (view == null || !view.CanGroup)
                return;
            view.GroupDescriptions.Clear();
            foreach (var descriptor in GroupDescriptors.OfType<ColumnGroupDescriptor>())
            {
                var bound = descriptor.Column as GridViewBoundColumnBase;
                if (bound != null && bound.DataMemberBinding != null)
                    view.GroupDescriptions.Add(new PropertyGroupDescription(bound.DataMemberBinding.Path.Path));
            }
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ApplyGroups();
        }

        private static object ReadValue(object row, GridViewBoundColumnBase column)
        {
            if (row == null || column.DataMemberBinding == null)
                return null;
            var name = column.DataMemberBinding.Path.Path;
            var property = TypeDescriptor.GetProperties(row).Find(name, false);
            return property == null ? null : property.GetValue(row);
        }

        private static string FormatCell(GridViewBoundColumnBase column, object value)
        {
            if (value == null || value is DBNull)
                return string.Empty;
            var format = column.DataFormatString;
            if (string.IsNullOrEmpty(format))
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            return string.Format(CultureInfo.CurrentCulture, format.Contains("{0") ? format : "{0:" + format + "}", value);
        }

        private static string FooterText(GridViewBoundColumnBase column, IList<object> rows)
        {
            var function = column.AggregateFunctions.FirstOrDefault();
            if (function == null)
                return Convert.ToString(column.Footer, CultureInfo.CurrentCulture);
            return function.FormatResult(function.Calculate(rows.Select(r => ReadValue(r, column))));
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadGridView : Telerik.Windows.Controls.GridView.GridViewDataControl
    {
    }
}
