/*
 * Shows a table view model in a Telerik grid and keeps the two in step. Setting Table subscribes
 * weakly to the view model's update event, and each update rebuilds the grid's columns, footers,
 * groups and item source from scratch. When the user drags a group or reorders a column, the
 * grid's own change is cancelled and the request goes to Table instead, so the layout changes only
 * through a rebuild. Row selection is mirrored both ways between the grid and the bindable
 * SelectedRows collection, with _isUpdatingSelection stopping each direction from echoing back.
 * File export and the three clipboard copies all produce their output through ExportGridData.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
 	/// <summary>
	/// Interaction logic for TableContentView.xaml
	/// </summary>
	public partial class TableContentView : UserControl
	{
		#region Fields

        /// <summary>
        /// Holds the column view model of the grid's current cell, taken from the DataContext that
        /// UpdateGridColumns puts on each grid column.
        /// </summary>
        public static readonly DependencyProperty SelectedColumnProperty = DependencyProperty.Register(
			"SelectedColumn", 
			typeof(TableColumnViewModel), 
			typeof(TableContentView), 
			new PropertyMetadata());

        /// <summary>
        /// Replacing the collection instance moves the change subscription to the new collection
        /// and pushes its rows into the grid selection.
        /// </summary>
        public static readonly DependencyProperty SelectedRowsProperty = DependencyProperty.Register(
            "SelectedRows",
            typeof(ICollection<DataRowView>),
            typeof(TableContentView),
            new PropertyMetadata(OnSelectedRowsChanged));

        /// <summary>
        /// Replacing the view model moves the weak update subscription to the new one and rebuilds
        /// the whole grid.
        /// </summary>
        public static readonly DependencyProperty TableProperty = DependencyProperty.Register(
            "Table",
            typeof(TableContentViewModel),
            typeof(TableContentView),
            new PropertyMetadata((sender, e) => ((TableContentView)sender).OnTableContentChanged(sender, e)));

        /// <summary>
        /// True while UpdateGridGroups adds descriptors, so OnGrouping does not send those
        /// programmatic changes back to Table.
        /// </summary>
        private bool _isBuildingGroups;
        /// <summary>
        /// Re-entrancy guard shared by both selection directions: without it, clearing the grid
        /// selection in UpdateSelectedRows would raise SelectionChanged and overwrite SelectedRows
        /// halfway through the copy.
        /// </summary>
        private bool _isUpdatingSelection;
        #endregion

        #region Constructors
        public TableContentView()
		{
			this.InitializeComponent();

            this.GridView.ClipboardCopyMode = GridViewClipboardCopyMode.All;
            // Columns come only from the view model in UpdateGridColumns and UpdateGridGroups,
            // never from the DataTable schema.
            this.GridView.AutoGenerateColumns = false;
            this.GridView.CurrentCellChanged += OnSelectedCellChanged;
            // WPF bindings format with en-US unless Language is set, so this makes numbers and
            // dates in cells follow the current culture.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            this.GridView.SelectionChanged += OnGridViewSelectionChanged;
            this.GridView.ColumnReordering += OnMovingColumn;
            this.GridView.Grouping += OnGrouping;
        }
        #endregion

        #region Event handlers
        private void OnGrouping(object sender, GridViewGroupingEventArgs e)
        {
            // Ignore grouping changes invoked by us.
            if (_isBuildingGroups)
                return;

            var groupDescriptor = e.GroupDescriptor as ColumnGroupDescriptor;
            if (groupDescriptor != null && Table != null)
            {
                // The index may be null: a placed group then goes first (0), and a moved group is
                // passed -1.
                var groupColumnIndex = e.Index;
                // The grid column's DataContext is the TableColumnViewModel assigned when the
                // column was built.
                var column = (TableColumnViewModel)groupDescriptor.Column.DataContext;
                switch (e.Action)
                {
                    case Telerik.Windows.Controls.GroupingEventAction.Place:
                        Table.AddGroup(groupColumnIndex ?? 0, column);
                        break;
                    case Telerik.Windows.Controls.GroupingEventAction.Remove:
                        Table.RemoveGroup(column);
                        break;
                    case Telerik.Windows.Controls.GroupingEventAction.Move:
                        Table.MoveGroup(column, groupColumnIndex ?? -1);
                        break;
                }
                // Cancelled so the grid keeps its current descriptors; groups appear only after
                // UpdateGridGroups rebuilds them from Table.GroupColumns.
                e.Cancel = true;
            }
        }

        private void OnMovingColumn(object sender, ColumnReorderingEventArgs e)
        {
            if (Table != null && e.Column != null)
            {
                // Display indices are passed straight to the view model, and the grid's own move
                // is cancelled like grouping.
                var oldIndex = e.Column.DisplayIndex;
                var newIndex = e.NewDisplayIndex;
                Table.MoveColumn(oldIndex, newIndex);
                e.Cancel = true;
            }
        }

        private void OnGridViewSelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            if (_isUpdatingSelection)
                return;

            _isUpdatingSelection = true;
            if (SelectedRows != null)
            {
                // Suspending notifications keeps the clear-and-refill from raising one change per
                // row; any events raised anyway would hit the guard in UpdateSelectedRows.
                var eventSuspender = SelectedRows as ICollectionEventsController;
				if (eventSuspender != null)
				{
					eventSuspender.SuspendEvents();
				}
    
                try
                {
                    SelectedRows.Clear(); 
                    // Selected items that are not DataRowView are skipped, so SelectedRows holds
                    // data rows only.
                    foreach (var row in this.GridView.SelectedItems.OfType<DataRowView>())
                        SelectedRows.Add(row);
                }
                finally 
                {
                    if (eventSuspender != null)
                    {
                        eventSuspender.ResumeEvents();
                    }
                }
            }

            _isUpdatingSelection = false;
        }

        private void OnSelectedCellChanged(object sender, GridViewCurrentCellChangedEventArgs e)
        {
            if (e.NewCell != null)
            {
                // SetCurrentValue changes the value without replacing a binding set on
                // SelectedColumn; with no current cell the value becomes null.
                this.SetCurrentValue(SelectedColumnProperty, e.NewCell.Column.DataContext);
            }
            else
            {
                this.SetCurrentValue(SelectedColumnProperty, null);
            }
        }

        private void OnClickHyperlink(object sender, RoutedEventArgs e)
        {
            try
            {
                var hyperlink = sender as Hyperlink;
                // The hyperlink's Tag carries the URL text.
                if (hyperlink != null && hyperlink.Tag != null)
                {
                    Uri uri;
                    // Only absolute http or https URLs pass; anything else throws, and the catch
                    // below logs it and shows the same message as a launch failure.
                    if (!Uri.TryCreate(hyperlink.Tag.ToString(), UriKind.Absolute, out uri)
                        || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    {
                        throw new InvalidOperationException($"Unsupported url: '{hyperlink.Tag}'");
                    }

                    Process.Start(uri.AbsoluteUri);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to navigate url", ex, EventLogEntryType.Error);
                MessageBox.Show("Failed to navigate url");
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The currently selected column
        /// </summary>
        public TableColumnViewModel SelectedColumn
        {
            get { return (TableColumnViewModel)GetValue(SelectedColumnProperty); }
            set { SetValue(SelectedColumnProperty, value); }
        }

        /// <summary>
        /// Rows currently selected in the table
        /// </summary>
		public ICollection<DataRowView> SelectedRows
        {
            get => (ICollection<DataRowView>)GetValue(SelectedRowsProperty);
            set => SetValue(SelectedRowsProperty, value);
        }

        /// <summary>
        /// Runs on every instance change, including to or from null, so the old collection never
        /// keeps calling into this view.
        /// </summary>
        private static void OnSelectedRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (TableContentView)d;
            if (e.OldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= @this.OnSelectedRowsCollectionChanged;
            }

            if (e.NewValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += @this.OnSelectedRowsCollectionChanged;
            }

            // A null collection leaves the grid with no selection.
            @this.UpdateSelectedRows();
        }

        private void OnSelectedRowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateSelectedRows();
        }

        /// <summary>
        /// Pushes SelectedRows into the grid by clearing and re-adding every row; the guard keeps
        /// OnGridViewSelectionChanged from copying the half-built selection back.
        /// </summary>
        private void UpdateSelectedRows()
        {
            if (_isUpdatingSelection)
                return;

            _isUpdatingSelection = true;
            GridView.SelectedItems.Clear();
            if (SelectedRows != null)
            {
                foreach (var row in SelectedRows)
                    this.GridView.SelectedItems.Add(row);
            }

            _isUpdatingSelection = false;
        }

        public TableContentViewModel Table
        {
            get { return (TableContentViewModel)this.GetValue(TableProperty); }
            set { this.SetValue(TableProperty, value); }
        }

        private void OnTableContentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is TableContentViewModel oldGrid)
            {
                WeakEventManager<TableContentViewModel, EventArgs>.RemoveHandler(oldGrid, TableContentViewModel.TableUpdatedEventName, OnTableChanged);
            }

            if (e.NewValue is TableContentViewModel newGrid)
            {
                // The weak handler lets the view be collected even while the view model lives on.
                WeakEventManager<TableContentViewModel, EventArgs>.AddHandler(newGrid, TableContentViewModel.TableUpdatedEventName, OnTableChanged);
            }

            this.UpdateEntireGrid();
        }
        #endregion

        #region Methods

        private void OnTableChanged(object sender, EventArgs e)
        {
            UpdateEntireGrid();
        }

        /// <summary>
        /// The order matters: item source is cleared first, columns are rebuilt (which also drops
        /// old group columns), group columns are appended, and only then is the DataTable's default
        /// view bound.
        /// </summary>
        private void UpdateEntireGrid()
        {
            if (this.GridView != null)
            {
                // Remember to clear item source (many Grid properties cannot be changed while bound to an item source)
                this.GridView.ItemsSource = null;
                if (Table != null)
                {
                    UpdateGridColumns(Table.OutputColumns);
                    UpdateGridGroups(Table.GroupColumns);                 
                    if (Table.DataTable != null)
                    {
                        this.GridView.ItemsSource = Table.DataTable.DefaultView;
                    }
                }
                else
                {
                    // If we have no Table, we also clear existing columns and groups
                    this.GridView.Columns.Clear();
                    this.GridView.GroupDescriptors.Clear();
                }
            }
        }

        /// <summary>
        /// Rebuilds visible data columns, footer aggregates and the grand total label from the view
        /// model's output columns.
        /// </summary>
        private void UpdateGridColumns(IEnumerable<TableColumnViewModel> outputColumns)
        {
            this.GridView.Columns.Clear();
            bool containsAggregatedData = false;
            bool containsSparklineData = false;
            if (outputColumns != null)
            {
                GridViewBoundColumnBase firstVisibleColumn = null;
                foreach (var co in outputColumns)
                {
                    var excelNumberFormat = co.FormatString;

                    var column = new GridViewDataColumn()
                    {
                        DataMemberBinding = new Binding(co.Name),
                        Header = co.Label,
                        DataContext = co,
                        IsVisible = co.IsVisible
                    };

                    // The first visible column may later carry the "Grand total" label.
                    if (firstVisibleColumn == null && co.IsVisible)
                    {
                        firstVisibleColumn = column;
                    }

                    if (co.IsSparklineData)
                    {
                        containsSparklineData = true;
                        // Sparkline columns get star width, which is written onto the view model's
                        // column style rather than onto the grid column.
                        co.ColumnStyle.Width = (GridViewLength)new GridViewLengthConverter().ConvertFromInvariantString("*");
                        column.SetResourceReference(Telerik.Windows.Controls.GridViewColumn.CellTemplateProperty, "SparklineCellTemplate");
                        column.SetResourceReference(Telerik.Windows.Controls.GridViewColumn.CellStyleProperty, "SparkGridCellStyle");
                    }

                    if (co.IsHyperlinkData)
                    {
                        column.SetResourceReference(Telerik.Windows.Controls.GridViewColumn.CellTemplateProperty, "HyperlinkCellTemplate");
                    }

                    AggregateFunction func = null;
                    // Sum is added only for numeric types; Count, Minimum and Maximum apply to any
                    // type, and any other value adds no aggregate.
                    switch (co.TotalAggregation)
                    {
                        case Aggregation.Sum:
                            if (IsNumeric(co))
                            {
                                func = new SumFunction() { SourceField = co.Name, SourceFieldType = co.DataType };
                            }
                            break;
                        case Aggregation.Count:
                            func = new CountFunction();
                            break;
                        case Aggregation.Minimum:
                            func = new MinFunction();
                            break;
                        case Aggregation.Maximum:
                            func = new MaxFunction();
                            break;
                    }

                    this.GridView.Columns.Add(column);

                    if (func != null)
                    {
                        containsAggregatedData = true;
                        column.AggregateFunctions.Add(func);

                        // The total in the footer uses the column's own format string.
                        GridExt.SetColumnTotalFormat(excelNumberFormat, column);
                    }
                }

                // Footers show only when at least one column got an aggregate.
                this.GridView.ShowColumnFooters = containsAggregatedData;

                // Example: columns Region (no aggregate) then Sales (Sum) give Region the "Grand
                // total" footer; if Sales were the first visible column, no label is added.
                if (containsAggregatedData && firstVisibleColumn != null && !firstVisibleColumn.AggregateFunctions.Any())
                {
                    firstVisibleColumn.Footer = "Grand total";
                    firstVisibleColumn.GroupFooterTemplateSelector = new GroupFooterTemplateSelector();
                }
            }

            if (Table != null)
            {
                // Column reordering is turned off whenever any sparkline column is present.
                this.GridView.CanUserReorderColumns = !containsSparklineData;
            }
        }

        /// <summary>
        /// Each group column becomes a hidden grid column plus a descriptor, in the order Table
        /// lists them; the flag stops OnGrouping from treating these additions as user actions.
        /// </summary>
        private void UpdateGridGroups(IEnumerable<TableColumnViewModel> groups)
        {
            _isBuildingGroups = true;
            this.GridView.AutoExpandGroups = true;
            this.GridView.ShowGroupFooters = true;
            this.GridView.GroupDescriptors.Clear();

            if (groups != null)
            {
                foreach (var co in groups)
                {
                    var groupDescriptor = new ColumnGroupDescriptor();
                    var column = new GridViewDataColumn()
                    {
                        DataMemberBinding = new Binding(co.Name),
                        DataFormatString = co.FormatString,
                        Header = co.Label,
                        DataContext = co,
                        IsVisible = false
                    };

                    groupDescriptor.Column = column;

                    this.GridView.Columns.Add(column);
                    this.GridView.GroupDescriptors.Add(groupDescriptor);
                }
            }

            _isBuildingGroups = false;
        }

         /// <summary>
         /// Only decimal, double, int and long count, so a Sum on, for example, a float column adds
         /// no footer total.
         /// </summary>
         private static bool IsNumeric(TableColumnViewModel column)
        {
            return column.DataType == typeof(decimal)
                || column.DataType == typeof(double)
                || column.DataType == typeof(int)
                || column.DataType == typeof(long);
        }
        private void OnUserExport(object sender, EventArgs e)
        {
            try
            {
                var exportFormats = new[]
                {
                    new { title = "Text", format = ExportFormat.Text, ext = "txt" },
                    new { title = "Comma-separated values", format = ExportFormat.Csv, ext = "csv" },
                    new { title = "HTML", format = ExportFormat.Html, ext = "html" },
                };

                // Builds a filter such as "Text (*.txt)|*.txt|Comma-separated values
                // (*.csv)|*.csv|HTML (*.html)|*.html".
                var filter = string.Join("|", exportFormats.Select(f => $"{f.title} (*.{f.ext})|*.{f.ext}"));
                var dlg = new SaveFileDialog()
                {
                    Title = "Export table data",
                    Filter = filter
                };

                if (dlg.ShowDialog() == true)
                {
                    var file = new FileInfo(dlg.FileName);
                    var fileExtension = file.Extension.ToLowerInvariant();
                    // The extension is lowercased before matching, so "report.CSV" gives ".csv"
                    // and picks CSV; "report.htm" matches none and raises the unknown extension
                    // error.
                    var match = exportFormats.FirstOrDefault(f => fileExtension.EndsWith(f.ext));
                    if (match != null)
                    {
                        var exportformat = match.format;
                        // Create overwrites an existing file, and the stream stays open until the
                        // success box is closed.
                        using (var stream = file.Create())
                        {
                            ExportGridData(stream, exportformat);
                            ShowInfo("Export successful", "Success");
                        }
                    }
                    else
                    {
                        // Caught below and shown through ShowError with the extension in the
                        // message.
                        throw new Exception($"Unknown extension: '{file.Extension}'");
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("Export failed: " + ex.Message, ex);
            }
        }

        private static void ShowInfo(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Shows the message with a warning icon, then logs it with the exception at error level.
        /// </summary>
        private static void ShowError(string error, Exception exception)
        {
            MessageBox.Show(error, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            AtlasEventLog.Write(error, exception, EventLogEntryType.Error);
        }

        /// <summary>
        /// Exports what the grid currently shows, with headers, column footers and group footers,
        /// in the given format.
        /// </summary>
        private void ExportGridData(Stream stream, ExportFormat exportformat)
        {
            var exportOptions = new GridViewExportOptions()
            {
                Format = exportformat,
                ShowColumnHeaders = true,
                ShowColumnFooters = true,
                ShowGroupFooters = true
            };

            this.GridView.Export(stream, exportOptions);
        }

        private void OnUserCopyData(object sender, EventArgs e)
        {
            // The three copy handlers differ only in the format passed to CopyData.
            this.CopyData(ExportFormat.Text);
        }
        private void OnUserCopyHTML(object sender, EventArgs e)
        {
            this.CopyData(ExportFormat.Html);
        }

        private void OnUserCopyCSV(object sender, EventArgs e)
        {
            this.CopyData(ExportFormat.Csv);
        }
        /// <summary>
        /// Exports into memory, reads the bytes back as text and places them on the clipboard; any
        /// failure is reported through ShowError.
        /// </summary>
        private void CopyData(ExportFormat format)
        {
            try
            {
                string text;
                using (var stream = new MemoryStream())
                {
                    // Do export
                    ExportGridData(stream, format);
                    // Copy data to clipboard
                    stream.Position = 0;
                    // Rewinding is needed because the export leaves the stream at its end, where
                    // reading would return an empty string.
                    text = new StreamReader(stream).ReadToEnd();
                }
                Clipboard.SetText(text);

                ShowInfo("Data copied to clipboard", "Success" );
            }
            catch (Exception ex)
            {
                ShowError($"Copy failed: {ex.Message}", ex);
            }
        }

        #endregion

    }
}
