namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using CyriRen.Atlas40.AtlasClientServiceAppShared;
    using CyriRen.Atlas40.AtlasCommon;
    using CyriRen.Atlas40.AtlasCommon.AxType;
    using CyriRen.Atlas40.AtlasCommon.Type;
    using CyriRen.Atlas40.AtlasCommonClient;
    using CyriRen.Atlas40.AtlasCommonClient.WPF;
    using CyriRen.Atlas40.UserControlsWPF.Common;
    using CyriRen.Atlas40.UserControlsWPF.ContentControl;
    using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using Record = Infragistics.Windows.DataPresenter.Record;
    using Infragistics.Windows.DockManager;
    using Infragistics.Windows.DockManager.Events;
    using System.Windows.Media;
    using System.Windows.Xps.Packaging;
    using System.Windows.Xps;
    using System.Windows.Documents;
    using System.IO;
    using System.IO.Packaging;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.ComponentModel;
    using Field = Infragistics.Windows.DataPresenter.Field;

    /// <summary>
    /// Interaction logic for DataGridViewer.xaml
    /// </summary>
    public partial class DataGridViewer : StandAloneControlBase
    {
        /// <summary>
        /// Contructor that creates the viewer and queries with the FieldField of the Dataconnection as a primary template
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="client">ClientResilientProxy</param>
        /// <param name="columnTemplateQuery">Query containing laid out columns</param>
        public DataGridViewer(Query query, ClientServiceResilientProxy client, Query columnTemplateQuery)
        {
            // Resolve labels and types if it's a QueryType.ManualReport (the does so automatically for AutoReport queries)
            ResolveQueryColumns(query);

            // The template route merges numeric columns only. Otherwise an AutoReport listing is
            // built from the AOT.
            if (columnTemplateQuery != null)
            {
                // *** A query containing laid out columns has been specificed (likely from Playground execution)
                // so let's use that as a template for columns rather than the FieldField (auto report variety)
                query = CreateSimpleListQuery(query, columnTemplateQuery, true);

            }
            else
            {
                // Create query for FieldField dataconnection (auto report variety)
                query = CreateSimpleListQuery(query, client);
            }
            string queryLabel = query.PrimaryDataSource.Label;
            Title = queryLabel ?? query.PrimaryDataSource.Name;


            Initialize(client, query);
            PopulateDataViewGrid(query, client);
        }

        /// <summary>
        /// Resolve labels and types if it's a QueryType.ManualReport (the does so automatically for AutoReport queries)
        /// </summary>
        /// <param name="query">Query</param>
        private void ResolveQueryColumns(Query query)
        {
            // Only Normal and UserReport queries are resolved. Each output field without a column
            // gets one, all with Order 0, and the passed query is changed in place.
            if(query.QueryType.Equals(QueryType.Normal) || query.QueryType.Equals(QueryType.UserReport))
            {
                ClientHelper.ResolveLabelsAndTypes(query);
                foreach (DataSource ds in query.DataSources)
                {
                    foreach (FieldOutputField fof in ds.OutputFields.Values)
                    {
                        if (query.ColumnGetByFieldKey(fof.Key) == null)
                        {
                            query.Columns.Add(new Column(fof, 0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Constructor used when it's required that the provided query is to be merged with an autoreport query.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="client"></param>
        public DataGridViewer(Query query, ClientServiceResilientProxy client, bool isMergeWithAutoReport, bool isMergeNumericOnly)
        {
            // Resolve labels and types if it's a QueryType.ManualReport (the does so automatically for AutoReport queries)
            ResolveQueryColumns(query);

            // Without merging, the query is shown with its own columns as given.
            if (isMergeWithAutoReport == true)
            {
                // Create the autoreport version of the query
                Query simpleReport = CreateSimpleListQuery(query, client);

                // And then merge it with the passed in report
                query = CreateSimpleListQuery(query, simpleReport, isMergeNumericOnly);
            }
            string queryLabel = query.PrimaryDataSource.Label;
            Title = queryLabel ?? query.PrimaryDataSource.Name;


            Initialize(client, query);
            PopulateDataViewGrid(query, client);
        }

        /// <summary>
        /// A static used for defining the tab name for the drilldown pane
        /// </summary>
        public static string STR_DRILLDOWN_NAME = "Drilldown";
        public static string STR_DRILLDOWN_HEADER = "Drilldown Results";
        public static string STR_FILTER_NAME = "Filters";
        public static string STR_FILTER_HEADER = "Filters";

        /// <summary>
        /// A list of drilldown grids that are active for this viewer
        /// </summary>
        private List<XamDataGridEx> _drillDownGrids = new List<XamDataGridEx>();

        public XamDataGridEx ActiveDrilldownGrid { get; set; }

        /// <summary>
        /// The query shown; ActiveQuery sets it and opens its drilldown tab.
        /// </summary>
        private Query CurrentQuery { get; set; }

        /// <summary>
        /// Accessor for the active query, any modifications to this value (including sub-fields) will immediate reflect in any drilldown grid or query modifications
        /// </summary>
        private Query ActiveQuery
        {
            get { return this.CurrentQuery; }
            set
            {
                // Every assignment of a query that differs from the current one opens a new
                // drilldown tab and makes its grid the active one. Assigning the current query
                // again adds nothing, which is why refreshes reuse the open tab.
                if (this.CurrentQuery != value)
                {
                    this.CurrentQuery = value;
                    // queryContent must already exist here, so Initialize builds the range control
                    // before the first assignment.
                    this.queryContent.QueryUpdated(value);

                    string label;
                    if (!this.CurrentQuery.Attributes.TryGetValue(AtlasQueryAttributeName.Label, out label))
                    {
                        // The count is taken before the new grid is added, so the first untitled
                        // tab reads "Drilldown results 0".
                        label = "Drilldown results " + this._drillDownGrids.Count;
                    }

                    this.AddNewDrilldown(label, tabDrillDownHost);
                }


            }
        }

        private bool draggingLabel;

        private ClientServiceResilientProxy _client;

        private DynamicRangeUserControl queryContent;

        /// <summary>
        /// Constructor used for simple creation
        /// </summary>
        public DataGridViewer()
        {
            this.Initialize(null, null);
        }

        /// <summary>
        /// Creates a simple list query from the connection based on the FieldFields representation of the AOT
        /// </summary>
        /// <param name="query"></param>
        /// <param name="client"></param>
        private static Query CreateSimpleListQuery(Query query, ClientServiceResilientProxy client)
        {
     
            // Take all sorts of info out of the query
            Query queryOut = new QueryImpl();

            queryOut.QueryType = QueryType.ManualReport;
            queryOut.DataSources = query.DataSources;
            DataSource ds = query.PrimaryDataSource;
            Aot aot = client.AotByName(query.DataConnection.Name, ds.Name);

            int counter = 0;

            var columns = new Dictionary<string, Column>();

            // First of all, we apply the fields FROM the autodesigner (AOT) with the FieldFields type
            foreach (AxField f in aot.Groups["AutoReport"].Fields.Values)
            {
                FieldOutputField field = new FieldOutputField(f.Attributes["Name"], Aggregation.None, false, f.Attributes["Type"], f.Attributes["Label"], ds);
                Column column = new Column(field, counter);
                columns.Add(field.Key, column);
                counter++;
            }

            // We only apply the range fields if they don't already exist in the FieldFields
            foreach (CyriRen.Atlas40.AtlasCommon.Type.Field f in ds.RangeFields.Values)
            {
                if (!aot.Groups["AutoReport"].Fields.ContainsKey(f.Name))
                {
                    // And 'RecId' will always exist in the AxObjectASutodesinger, so 
                    // it's safe to always ignore these fields here
                    if (!f.Name.Equals("RecId"))
                    {
                        AxField axField = aot.Fields[f.Name];
                        FieldOutputField field = new FieldOutputField(axField.Attributes["Name"], Aggregation.None, false, axField.Attributes["Type"], axField.Attributes["Label"], ds);
                        Column column = new Column(field, counter);
                        columns.Add(field.Key, column);
                    }
                    // The counter advances even when RecId was skipped, which leaves a gap in the
                    // Order values.
                    counter++;

                }
            }

            // Reset the aggregation of all output fields
            foreach (DataSource dataSource2 in query.DataSources)
            {
                foreach (FieldOutputField field in dataSource2.OutputFields.Values)
                {
                    field.Aggregation = Aggregation.None;
                }
            }


            foreach (FieldOutputField field in query.PrimaryDataSource.OutputFields.Values)
            {
                // Create column if not existing
                if (!columns.ContainsKey(field.Key))
                {
                    // Output fields the AOT group did not cover get a Count aggregation and the
                    // current counter as Order. Their type and label are looked up in the AOT by
                    // field name.
                    FieldOutputField newField = new FieldOutputField(field.Name, Aggregation.Count, false,
                        aot.Fields[field.Name].Attributes["Type"], aot.Fields[field.Name].Attributes["Label"], ds);
                    Column column = new Column(newField, counter);
                    columns.Add(newField.Key, column);
                }

                // Check if we should group the query, only done if there are non-grouped columns
                if (columns[field.Key].Aggregation.Equals(Aggregation.None))
                {
                    // Any output field whose column is still unaggregated gets Count, so the
                    // result is an aggregated listing.
                    columns[field.Key].Aggregation = Aggregation.Count;
                }

            }
            queryOut.Columns = columns.Values.ToList();
            return queryOut;
        }


        /// <summary>
        /// Creates a simple list query by merging the columns of the query into a copy of the column template query
        /// </summary>
        /// <param name="query"></param>
        /// <param name="columnTemplQuery"></param>
        /// <param name="isMergeNumericOnly"></param>
        public Query CreateSimpleListQuery(Query query, Query columnTemplQuery, bool isMergeNumericOnly)
        {
            // The template is cloned so that its columns and ranges are never altered by the
            // merge.
            Query queryOut = ObjectCopier.Clone(columnTemplQuery);
     
            ClientHelper.ResolveLabelsAndTypes(query);
            ClientHelper.ResolveLabelsAndTypes(queryOut);

            // Add any missing DataSources, useful if this query was create from the Playground which does not have a complete view of the AOT yet
            // but we should still includ fields into the results
            foreach (DataSource ds in query.DataSources)
            {
                if (queryOut.GetDataSource(ds.Key) == null)
                {
                    queryOut.AddDataSource(ds);
                }
            }

            List<FieldString> rangeFields2 = query.GetRangeFields();

            List<FieldString> rangeFields = queryOut.GetRangeFields();

            // Clear all set RefersTo ranges
            foreach (FieldString rangeField in rangeFields)
            {
                // RefersTo ranges in the copy are blanked first, and then the caller's range
                // fields overwrite any entries with the same key.
                if (rangeField.Attributes.ContainsKey("RefersTo"))
                { 
                    rangeField.Value = string.Empty; 
                }
            }

            // Copy the range fields of the query into the data sources
            foreach (FieldString rangeField2 in rangeFields2)
            {
                DataSource dataSource2 = queryOut.GetDataSource(rangeField2.DataSourceKey);
                if (dataSource2 == null)
                {
                    // Missing data sources were added above, so this is reached only when a range
                    // field's DataSourceKey matches no data source of either query.
                    throw new Exception("DataSource null for key: " + rangeField2.DataSourceKey);
                }
                dataSource2.RangeFields[rangeField2.Key] = rangeField2;
            }


            // This is the output query's own list, so columns added below land in it directly.
            // Later columns in the loop are also checked against ones added earlier.
            List<Column> columns = queryOut.Columns;
            // We only use the columns of the user column query
            foreach (Column column in query.Columns)
            {
                if (column.ColumnType != ColumnType.CalculatedField)
                {
                    // Calculated columns are never merged. With isMergeNumericOnly set, only
                    // columns whose first field is numeric are merged. Matching uses only the key
                    // of the first field.
                    if (!isMergeNumericOnly || (column.Fields[0]).isNumeric())
                    {

                        bool foundIt = false;
                        foreach (Column column2 in columns)
                        {
                            if ((column2.Fields[0]).Key.Equals((column.Fields[0]).Key))
                            {
                                foundIt = true;
                                break;
                            }
                        }

                        if (!foundIt)
                        {
                            ((FieldOutputField)column.Fields[0]).Aggregation = Aggregation.None;
                            // The caller's column is added by reference, and its field's
                            // aggregation was cleared just above, so the caller's query changes as
                            // well.
                            columns.Add(column);
                        }
                    }
                }
            }

            queryOut.Columns = columns;

            return queryOut;
        }

        /// <summary>
        /// This method is used for populating exclusively the DataViewGrid for simple listings
        /// </summary>
        /// <param name="query">Query</param>
        /// <param name="client">ClientResilientProxy</param>
        private void PopulateDataViewGrid(Query query, ClientServiceResilientProxy client)
        {
            this.ActiveQuery = query;


            Title = this.ActiveQuery.PrimaryDataSource.Label;

            // Range references are resolved and the query is run on a clone, so whatever the
            // resolution changes stays out of ActiveQuery. Here the pane is only ever pinned,
            // never unpinned.
            Query queryCopy = ObjectCopier.Clone(query);

            List<FieldString> missingRanges;

            // check if range is missing, this has to be done to ensure that any reference that will be lost actually gets the range filter fields applied
            if(!ClientUtility.ResolveRangeReference(queryCopy, true, out missingRanges, client.FieldNameToLabel))
            {
                frmRangeFilters.IsPinned = true;
            }

            // A failed query or populate is only logged, and the grid keeps whatever it showed
            // before.
            try
            {
                QueryResult results = client.QueryGet(queryCopy);
                UserControlsWPF.Common.DataViewGrid.Populate(results, this.ActiveDrilldownGrid, null);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Exception in PopulateDataViewGrid", ex);
            }
        }

        /// <summary>
        /// Helper method for initializing common elements and default QueryColumns with preset column collections
        /// </summary>
        /// <param name="query">Query that includes list of columns to display</param>
        public void Initialize(ClientServiceResilientProxy client, Query query)
        {
            // InitializeComponent has to run first because it creates the panes used below.
            // CreateRangeUserControl must also build queryContent before ActiveQuery is set.
            InitializeComponent();
            this.frmRangeFilters.Content = this.CreateRangeUserControl(client);

            this._client = client;

            List<FieldString> missingRanges;

            // check if range is missing, this has to be done to ensure that any reference that will be lost actually gets the range filter fields applied
            this.frmRangeFilters.IsPinned = !ClientUtility.ResolveRangeReference(query, true, out missingRanges, client.FieldNameToLabel);

            this.ActiveQuery = query;

            this.frmAddRemove.AllowClose = true;
            // Closing hides the pane rather than removing it, so ModifyColumns can show it again
            // through Visibility.
            this.frmAddRemove.CloseAction = PaneCloseAction.HidePane;

            // This updates the range control even when the setter above skipped its update because
            // the query was unchanged.
            this.queryContent.QueryUpdated(query);

            RestoreSettings();
        }

        /// <summary>
        /// Puts the window where the drill-down viewers were last closed (position and size).
        /// </summary>
        private void RestoreSettings()
        {
            DrillDownViewerSettings.RestoreSettings(this);
        }

        /// <summary>
        /// Creates the UserControl reflecting variable ranges
        /// </summary>
        /// <param name="client">ClientServiceResilientProxy</param>
        /// <returns>UIElement that always is a usercontrol for flexible layout</returns>
        private UIElement CreateRangeUserControl(ClientServiceResilientProxy client)
        {
            UserControl host = new UserControl();

            Grid grid = new Grid();
            RowDefinition row = new RowDefinition();
            GridLengthConverter converter = new GridLengthConverter();

            // The filter control fills the star row, and the 25-unit row holds the Add/Remove
            // fields button.
            row.Height = (GridLength)converter.ConvertFromString("*");
            grid.RowDefinitions.Add(row);

            row = new RowDefinition();
            row.Height = (GridLength)converter.ConvertFromString("25");
            grid.RowDefinitions.Add(row);

            queryContent = new DynamicRangeUserControl(client, this.frmAddRemove);
            grid.Children.Add(queryContent);

            Button modifyBtn = new Button();
            modifyBtn.Content = "Add/Remove fields";
            modifyBtn.Click += new RoutedEventHandler(AddRemoveFilterFields);

            grid.Children.Add(modifyBtn);
            Grid.SetRow(modifyBtn, 1);

            host.Content = grid;
            return host;
        }

        /// <summary>
        /// Event callback for the toolbar launch
        /// </summary>
        /// <param name="sender">AddRemoveFilterButton</param>
        /// <param name="e">RoutedEventArgs</param>
        private void AddRemoveFilterFields(object sender, RoutedEventArgs e)
        {
            this.queryContent.ModifyRangeFields();
        }

        private void RefreshDrillDown(object sender, RoutedEventArgs e)
        {
            // Order matters here. The range control first writes its values into the query, and
            // then the grid's grouping, sorting and order are captured into its columns, so both
            // survive the re-query. The query itself is unchanged, so no new tab opens.
            this.queryContent.UpdateQuery(this.ActiveQuery, true);
            DataGridViewer.UpdateQueryColumns(ActiveQuery, ActiveDrilldownGrid);
            this.PopulateDataViewGrid(this.ActiveQuery, _client);
        }

        private XamDataGridEx CreateDrillDownPane()
        {
            XamDataGridEx newPane = new XamDataGridEx();
            newPane.Background = Brushes.White;

            newPane.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(drillDownGrid_FieldLayoutInitialized);

            newPane.FieldLayouts.Clear();
            newPane.FieldLayouts.Add(new FieldLayout());
            newPane.FieldSettings.AllowSummaries = true;
            newPane.FieldSettings.SummaryUIType = SummaryUIType.MultiSelect;
            newPane.FieldLayoutSettings.HighlightAlternateRecords = true;
            newPane.FieldLayoutSettings.RecordSelectorLocation = RecordSelectorLocation.None;
            newPane.FieldLayoutSettings.AllowAddNew = false;
            newPane.FieldLayoutSettings.AllowClipboardOperations = AllowClipboardOperations.Cut;

            return newPane;
        }


        private void AddNewDrilldown(string tabHeader, TabGroupPane documentTabHost)
        {
            XamDataGridEx dataGrid = this.CreateDrillDownPane();

            ContentPane newTab = new ContentPane();
            newTab.Header = tabHeader;
            newTab.AllowDocking = false;
            newTab.AllowDockingInTabGroup = false;
            newTab.AllowFloatingOnly = false;
            newTab.AllowInDocumentHost = false;
            newTab.AllowPinning = false;
            newTab.AllowClose = false;
            newTab.IsPinned = false;
            newTab.Closed += new EventHandler<PaneClosedEventArgs>(DrillDownPane_Closed);
            newTab.Content = dataGrid;

            this._drillDownGrids.Add(dataGrid);
            // The newest tab's grid becomes active straight away, before any selection change.
            this.ActiveDrilldownGrid = dataGrid;
            documentTabHost.Items.Add(newTab);
        }

        private void Drilldown_PaneSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selected tab holds no XamDataGridEx, the active grid becomes null.
            XamDataGridEx grid = ExtractGridFromPane((sender as TabGroupPane).SelectedItem as ContentPane);

            // Make the grid active so previewed or opened queries are added in this pane
            this.ActiveDrilldownGrid = grid;
        }

        private void DrillDownPane_Closed(object sender, PaneClosedEventArgs e)
        {
            XamDataGridEx grid = ExtractGridFromPane(sender as ContentPane);
            if (grid != null)
            {
                this._drillDownGrids.Remove(grid);
            }
        }

        private static XamDataGridEx ExtractGridFromPane(ContentPane contentPane)
        {
            XamDataGridEx dataPresenter = null;
            if (contentPane != null)
            {
                dataPresenter = contentPane.Content as XamDataGridEx;
            }
            return dataPresenter;
        }

        /// <summary>
        /// Prints the visible drilldown dataset in one column
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintDrillDown(object sender, RoutedEventArgs e)
        {
            //There must be a path..
            var path = System.IO.Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "AtlasDrillDown.xps");
            var fds = new FixedDocumentSequence();
            var fd = new FixedDocument();
            var pc = new PageContent();

            // The print grid gets one column per visible field. FormatGrid fills the cells in
            // visible field order and spans group headers across all columns.
            var grid = new Grid();

            //Add columns..
            for (int i = 0; i < this.ActiveDrilldownGrid.DefaultFieldLayout.Fields.Count; i++)
            {
                if (this.ActiveDrilldownGrid.DefaultFieldLayout.Fields[i].Visibility == System.Windows.Visibility.Visible)
                {
                    var cd = new ColumnDefinition();
                    grid.ColumnDefinitions.Add(cd);
                }
            }

            //Create row content..
            for (int i = 0; i < this.ActiveDrilldownGrid.Records.Count; i++)
            {
                FormatGrid(grid, this.ActiveDrilldownGrid.Records[i]);
            }

            // The grid sits in no window, so it is measured and arranged by hand at a fixed 450 by
            // 2500 before being written.
            Size rowContentSize = new Size(450, 2500);
            grid.Measure(rowContentSize);

            grid.Arrange(new Rect(rowContentSize));
            grid.UpdateLayout();

            using (var pack = System.IO.Packaging.Package.Open(path, System.IO.FileMode.Create))
            {
                using (var xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(pack))
                {
                    var writer = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                    writer.Write(grid);
                }
            }

            // The viewer reads from the file, so the file is deleted only after the dialog closes
            // and the document is closed.
            var dest = new XpsDocument(path, FileAccess.Read);
            Window w = new Window();
            w.Content = new DocumentViewer();
            (w.Content as DocumentViewer).Document = dest.GetFixedDocumentSequence();
            w.ShowDialog();

            dest.Close();
            File.Delete(path);
        }

        private void FormatGrid(Grid grid, Record record)
        {
            GroupByRecord groupRec;
            DataRecord dataRec;

            if ((groupRec = record as GroupByRecord) != null)
            {
                var summaries = groupRec.GroupByField.SummaryStringFormats;

                RowDefinition rd = new RowDefinition();
                GridLengthConverter gc = new GridLengthConverter();

                rd.Height = (GridLength)gc.ConvertFromString("Auto");
                grid.RowDefinitions.Add(rd);

                Label header = new Label();
                header.Content = groupRec.Description;
                header.FontSize = 14;
                header.Background = new SolidColorBrush(Color.FromRgb(128, 128, 128));

                Grid.SetColumnSpan(header, grid.ColumnDefinitions.Count);
                grid.Children.Add(header);
                Grid.SetRow(header, grid.RowDefinitions.Count - 1);

                // Group rows recurse into their children, so nested groups print as successive
                // header rows above their data rows.
                if (groupRec.HasChildren == true)
                {
                    foreach (Record subR in groupRec.ChildRecords)
                    {
                        FormatGrid(grid, subR);
                    }
                }
            }
            else if ((dataRec = record as DataRecord) != null)
            {
                int colCounter = 0;

                //Create data row..
                RowDefinition rd = new RowDefinition();
                GridLengthConverter gc = new GridLengthConverter();

                rd.Height = (GridLength)gc.ConvertFromString("Auto");

                grid.RowDefinitions.Add(rd);

                foreach (Field column in record.FieldLayout.Fields)
                {
                    if (column.Visibility == Visibility.Visible)
                    {
                        Label textBox = new Label();

                        textBox.Height = 30;
                        textBox.Content = dataRec.Cells[column].Value;
                        textBox.FontSize = 14;

                        //Add cell
                        grid.Children.Add(textBox);

                        Grid.SetRow(textBox, grid.RowDefinitions.Count - 1);
                        Grid.SetColumn(textBox, colCounter++);

                        // Rows are striped by the row count after adding, so group header rows
                        // shift the striping as well.
                        if ((grid.RowDefinitions.Count % 2) == 0)
                            textBox.Background = new SolidColorBrush(Color.FromRgb(250, 200, 250));
                    }
                }
            }
        }

        /// <summary>
        /// Method that forms all values of the grid into the query. This method alters the grid and the query
        /// </summary>
        /// <param name="query"></param>
        private static void UpdateQueryColumns(Query query, XamDataGridEx grid)
        {
            // First, save reset all values
            List<Column> columns  = query.Columns;
            // Sort, grouping, headers and footers are reset on every column before the grid is
            // read. A null grid or layout below therefore leaves the query with no sorting or
            // grouping at all.
            foreach(Column column in columns)
            {
                column.SortOrder = SortOrder.None;
                column.Group = false;
                column.HeaderColumns = null;
                column.FooterColumns = null;
            }

            // Create a new representation of the order and groupings
            List<Column> headers = new List<Column>();
            List<Column> footers = new List<Column>();

            if (grid == null || grid.DefaultFieldLayout == null)
            {
                return;
            }

            foreach (Field field in grid.DefaultFieldLayout.Fields)
            {
                Column column = query.ColumnGetByKey(Common.DataViewGrid.GetFieldKey(field));
                if(column != null)
                {
                    // Column could potentially not map correctly, but only if the grid has been modified
                    // and there are no viable reason to do so at the moment

                    if (field.IsGroupBy == true)
                    {
                        column.Group = true;

                        // Add Header column if needed
                        column.HeaderColumns = new List<Column>();

                        // The clone is taken after Group is set, so it is reset to false to serve
                        // as the ungrouped description column under the group header.
                        Column descriptionColumn = ObjectCopier.Clone(column);
                        descriptionColumn.Group = false;
                        column.HeaderColumns.Add(descriptionColumn);
                        headers.Add(column);
                    }
                    else
                    {
                        // Sort status is read only for non-grouped fields. A grouped column keeps
                        // SortOrder.None from the reset above.
                        switch (field.SortStatus)
                        {
                            case Infragistics.Windows.Controls.SortStatus.Ascending:
                                column.SortOrder = SortOrder.Ascending;
                                break;
                            case Infragistics.Windows.Controls.SortStatus.Descending:
                                column.SortOrder = SortOrder.Descending;
                                break;
                            case Infragistics.Windows.Controls.SortStatus.NotSorted:
                                column.SortOrder = SortOrder.None;
                                break;
                        }

                        // Add to the footer list so all values can be altered identically 
                        footers.Add(column);
                    }
                }

            }

            // Alter the internall representation of the query
            int i = 0;
            // Group-by columns move to the front of the list in grid field order and take Orders
            // 0, 1, 2 and so on. Columns that have no grid field keep their relative order after
            // the footers.
            foreach (Column column in headers)
            {
                columns.Remove(column);
                columns.Insert(i, column);

                column.Order = i;
                // All group columns share this one footer list instance, so a change to the
                // footers of one group shows in every group.
                column.FooterColumns = footers;
                i++;
            }

            // Add the footer columns in the query as well
            int j = 0;
            // Each footer column is replaced in the list by a clone placed after the group
            // columns, and the clone's Order continues on from the last group position. The
            // original stays in the shared footer list and gets its position among the footers as
            // Order. For grid fields A (grouped), B and C, A has Order 0 and FooterColumns [B, C]
            // with Orders 0 and 1. The query list then reads A, copy of B (Order 1), copy of C
            // (Order 2).
            foreach (Column column in footers)
            {
                columns.Remove(column);
                Column newCopy = ObjectCopier.Clone(column);
                columns.Insert(i, newCopy);
                newCopy.Order = i;
                column.Order = j++;
                i++;

            }

            query.Columns = columns;
        }

        private void SaveQuery(object sender, RoutedEventArgs e)
        {
            // This writes the active grid's grouping, sorting and column order into ActiveQuery in
            // memory. The handler sends nothing to the client.
            DataGridViewer.UpdateQueryColumns(ActiveQuery, ActiveDrilldownGrid);
        }


        /// <summary>
        /// Show the field selector with the current columns selected
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ModifyColumns(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            ReportTreeViewItem root = new ReportTreeViewItem(null, "root", NodeType.ReportDetail);
            root.Ds = this.ActiveQuery.PrimaryDataSource;

            foreach (Column column in this.ActiveQuery.Columns)
            {
                ReportTreeViewItem item = new ReportTreeViewItem(column.Fields[0].Type, (column.Fields[0]).Name, NodeType.LeafNode, column, true);
                item.Ds = this.ActiveQuery.PrimaryDataSource;
                root.Items.Add(item);
            }

            try
            {
                AddRemoveFieldContainer content = new AddRemoveFieldContainer(this.ActiveQuery.DataConnection.Name, root, null, this.frmAddRemove);
                content.FieldsUpdated += new FrmAddRemoveFieldApply(ApplyAddRemoveColumns);

                object oldContent = content.Content;
                // A WPF element can have only one logical parent, so the content is detached from
                // the container before it is placed in the pane.
                content.Content = null;

                this.frmAddRemove.Content = oldContent;

                this.frmAddRemove.Visibility = Visibility.Visible;

            }
            catch (Exception ex)
            {
                string msg = String.Format("Failed to show field selector: {0}", ex.Message);
                MessageBox.Show(msg, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Warning);
                AtlasEventLog.Write(msg, ex);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
         }

        private void ApplyAddRemoveColumns(List<ReportTreeViewItem> selectedFields, ReportTreeViewItem reportDetailNode)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            // Columns are rebuilt in selection order, and the data sources of selected fields are
            // added when missing.
            this.ActiveQuery.Columns.Clear();
            foreach (ReportTreeViewItem treeItem in selectedFields)
            {
                if (this.ActiveQuery.GetDataSource(treeItem.Ds.Key) == null)
                {
                    this.ActiveQuery.AddDataSource(treeItem.Ds);
                }
                this.ActiveQuery.Columns.Add(treeItem.ReportColumn);
            }

            var ds = this.ActiveQuery.PrimaryDataSource;
            foreach (FieldOutputField field in ds.OutputFields.Values)
            {
                // Numeric primary output fields without aggregation get Count, which keeps the
                // listing aggregated.
                if(field.isNumeric() == true && field.Aggregation == Aggregation.None)
                    field.Aggregation = Aggregation.Count;
            }
            foreach (DataSource child in ds.ChildDataSources.Values)
            {
                // FK key for relation
                string key = String.Format("{0}.{1}", child.Key, child.RelatedFieldName);

                if (!child.OutputFields.ContainsKey(key))
                {
                    AxField axField = _client.AotByName(this.ActiveQuery.DataConnection.Name, child.Name).Fields[child.RelatedFieldName];
                    FieldOutputField field = new FieldOutputField(axField.Attributes["Name"], Aggregation.None, false, axField.Attributes["Type"], axField.Attributes["Label"], child);

                    child.OutputFields.Add(field.Key, field);
                }
            }

            // Refreshing captures the grid layout into the new columns and reruns the query in the
            // current tab.
            this.RefreshDrillDown(null, null);

            this.Cursor = System.Windows.Input.Cursors.Arrow;

            // Hide the field selector
            this.frmAddRemove.Visibility = Visibility.Collapsed;

        }

        #region Drag'n'Drop
        //Listen for the LabelPresenters events..
        private void drillDownGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Style globalLabelStyle = new Style(typeof(LabelPresenter));
            Setter dropSetter = new Setter(LabelPresenter.AllowDropProperty, true);
            globalLabelStyle.Setters.Add(dropSetter);
            EventSetter mouseMove = new EventSetter(LabelPresenter.MouseMoveEvent, new MouseEventHandler(xdgDataview_LabelDragged));
            globalLabelStyle.Setters.Add(mouseMove);
            mouseMove = new EventSetter(LabelPresenter.MouseUpEvent, new MouseButtonEventHandler(xdgDataview_LabelMouseEvent));
            globalLabelStyle.Setters.Add(mouseMove);
            mouseMove = new EventSetter(LabelPresenter.MouseLeftButtonDownEvent, new MouseButtonEventHandler(xdgDataview_LabelMouseEvent));
            globalLabelStyle.Setters.Add(mouseMove);
            mouseMove = new EventSetter(LabelPresenter.DropEvent, new DragEventHandler(xdgDataview_LabelDropped));
            globalLabelStyle.Setters.Add(mouseMove);

            foreach (Field field in e.FieldLayout.Fields)
            {
                // Set my style property..
                field.Settings.LabelClickAction = LabelClickAction.Nothing;
                field.Settings.LabelPresenterStyle = globalLabelStyle;
            }
        }

        private void xdgDataview_LabelDropped(object sender, DragEventArgs e)
        {
            //Let's get the information..
            LabelPresenter target = sender as LabelPresenter;
            LabelPresenter dropped = e.Data.GetData(typeof(LabelPresenter)) as LabelPresenter;

            if (target != null && dropped != null)
            {
                Field targetField = target.Field;
                Field droppedField = dropped.Field;

                int location = targetField.Index;

                // The target index is read before the removal, so a field dragged rightwards lands
                // after the target and one dragged leftwards lands before it. With fields A, B, C,
                // dropping A on C gives B, C, A, and dropping C on A gives C, A, B.
                this.ActiveDrilldownGrid.DefaultFieldLayout.Fields.Remove(droppedField);
                this.ActiveDrilldownGrid.DefaultFieldLayout.Fields.Insert(location, droppedField);
            }
        }

        void xdgDataview_LabelMouseEvent(object sender, MouseButtonEventArgs e)
        {
            // A left-button press only arms a drag. A mouse-up with the left button released sorts
            // by this label instead, standing in for the built-in click action that is switched
            // off below.
            draggingLabel = false;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                draggingLabel = true;
            }
            else
            {
                //Let's do sorting..
                Field sortField = (sender as LabelPresenter).Field;

                ListSortDirection dir = ListSortDirection.Ascending;
                bool isGroupBy = false;

                // Clicking an already sorted field flips its direction, and an unsorted field
                // starts ascending.
                if (this.ActiveDrilldownGrid.DefaultFieldLayout.SortedFields.Contains(sortField))
                {
                    dir = this.ActiveDrilldownGrid.DefaultFieldLayout.SortedFields[sortField].Direction;
                    dir = (dir == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                    isGroupBy = this.ActiveDrilldownGrid.DefaultFieldLayout.SortedFields[sortField].IsGroupBy;
                }
                // Only non-group-by sorts are cleared, so groupings survive and the clicked field
                // becomes the single extra sort. A group-by field keeps its current direction and
                // is not reinserted.
                this.ActiveDrilldownGrid.DefaultFieldLayout.SortedFields.ClearNonGroupByFields();

                if (!isGroupBy)
                {
                    this.ActiveDrilldownGrid.DefaultFieldLayout.SortedFields.Insert(0, new FieldSortDescription
                    {
                        Direction = dir,
                        Field = sortField
                    });
                }
            }
        }

        void xdgDataview_LabelDragged(object sender, MouseEventArgs e)
        {
            if (draggingLabel)
            {
                // DoDragDrop blocks until the drop ends. The label presenter itself is the
                // payload, which LabelDropped reads back by type. Clearing the flag afterwards
                // stops further mouse moves from starting a second drag before the next press.
                DragDrop.DoDragDrop(sender as UIElement, sender, DragDropEffects.All);
                draggingLabel = false;
            }
        }
        #endregion
    }
}
