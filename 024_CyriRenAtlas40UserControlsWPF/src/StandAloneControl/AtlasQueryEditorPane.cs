/*
 * Builds a two-page navigation pane for editing a query. The "Filters" page holds a range grid
 * above an add/remove field picker and an "Update filters" button, and the "Report columns" page
 * holds a second picker. The constructor creates the empty layout once. QueryUpdated then rebuilds
 * the grid and both pickers from a query, and UpdateQuery writes the pickers' and grid's choices
 * back into the query before reloading the pane. Filter picker changes flow through
 * ApplyAddRemoveFilter into the range grid, while column changes flow through
 * ApplyAddRemoveColumns into the query's columns and output fields. _activeQuery and
 * _activeQueryID record which query the pane is showing.
 */
namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using CyriRen.Atlas40.AtlasClientServiceAppShared;
    using CyriRen.Atlas40.AtlasCommon.Type;

    using DevComponents.WpfRibbon;

    using CyriRen.Atlas40.AtlasCommon;
    using CyriRen.Atlas40.UserControlsWPF.Common;
    using CyriRen.Atlas40.UserControlsWPF.ContentControl;
    using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
    
    using ContentControl = System.Windows.Controls.ContentControl;
    
    public class AtlasQueryEditorPane
    {
        private DevComponents.WpfRibbon.NavigationPane _editorPane;

        private Query _activeQuery;

        private string _activeQueryID;

        private Grid grdFilterGrid;

        private Button cmdUpdateAddRemoveFilter;

        private Grid grdFilterAddRemove;

        private Grid grdColumnsAddRemove;

        private RangeUserControl cntRangeFilterGrid;

        private AddRemoveFieldControl cntAddRemoveFilter;

        private AddRemoveFieldControl cntAddRemoveColumns;

        private ClientServiceResilientProxy _client;

        public AtlasQueryEditorPane(ClientServiceResilientProxy client)
        {
            _client = client;
            this.BuildEditors();
        }

        public DevComponents.WpfRibbon.NavigationPane EditorPane
        {
            get { return _editorPane; }
        }

        public void QueryUpdated(string id, Query query)
        {
            // The pane is rebuilt when no query has been shown yet, or when a non-null id differs
            // from the active one. For example, with "A" active, id "A" is ignored and id "B"
            // rebuilds. A null id is ignored once an id is set, and ControlUpdateQuery blanks the
            // active id to force a rebuild.
            if (_activeQueryID == null || (_activeQueryID != null && id != null && !_activeQueryID.Equals(id)))
            {
                ControlQueryUpdated(id, query);
            }
        }

        public void UpdateQuery(Query query)
        {
            ControlUpdateQuery(query);
        }

        /// <summary>
        /// Produces a root node labelled with the primary data source, holding one leaf per range
        /// field. Each leaf wraps a grouped output field built from the field's "Label" and "Type"
        /// attributes.
        /// </summary>
        private static ReportTreeViewItem ExtractFiltersToReportTreeViewItem(Query query)
        {
            ReportTreeViewItem root = new ReportTreeViewItem(null, query.PrimaryDataSource.Label, NodeType.ReportDetail);

            root.Ds = query.PrimaryDataSource;
            var rangeFields = query.GetRangeFields();

            foreach (FieldString field in rangeFields)
            {
                string label = field.Attributes["Label"];

                ReportTreeViewItem riNode = new ReportTreeViewItem(null, label, NodeType.LeafNode);
                riNode.Ds = query.PrimaryDataSource;
                FieldOutputField column = new FieldOutputField(field.Name, Aggregation.Group, false, field.Attributes["Type"], label, query.PrimaryDataSource);
                riNode.ReportColumn = new Column(column, 0);

                root.Items.Add(riNode);
            }

            return root;
        }

        /// <summary>
        /// Only AXField columns become leaves. Each leaf's label comes from the output field found
        /// through the column's first field, via its data source key and field key; other column
        /// types are left out of the picker.
        /// </summary>
        private static ReportTreeViewItem ExtractQueryColumnsToReportTreeViewItem(Query query)
        {
            ReportTreeViewItem root = new ReportTreeViewItem(null, query.PrimaryDataSource.Label,NodeType.ReportDetail);

            root.Ds = query.PrimaryDataSource;

            foreach (Column column in query.Columns)
            {
                if (column.ColumnType == ColumnType.AXField)
                {
                    var field = column.Fields[0];

                    DataSource ds = query.GetDataSource(field.DataSourceKey);
                    FieldOutputField outputField = ds.OutputFields[field.Key];

                    ReportTreeViewItem riNode = new ReportTreeViewItem(null, outputField.Label, NodeType.LeafNode);
                    riNode.Ds = ds;
                    riNode.ReportColumn = column;
                    root.Items.Add(riNode);
                }
            }

            return root;
        }

        /// <summary>
        /// Build the Editors on the pane
        /// </summary>
        private void BuildEditors()
        {
            // The pane is created here and every later method writes into the grids made below, so
            // this must run before any query is loaded.
            _editorPane = new DevComponents.WpfRibbon.NavigationPane();

            // Add the parameters editor
            PaneItem pi = new PaneItem() { Header = "Filters" };

            NavigationPaneHelper.HideExpansion(_editorPane );
            NavigationPaneHelper.HidePaneCustomization(_editorPane);

            Grid grd = new Grid();
            GridLengthConverter gridLengthConverter = new GridLengthConverter();
            // Row 0 is star-sized so the range grid takes the spare height, row 1 is five pixels
            // high for the splitter, and row 2 starts at 100 pixels and cannot shrink below that,
            // keeping the picker visible.
            grd.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)gridLengthConverter.ConvertFromString("*") });
            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5) });
            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100), MinHeight = 100 });

            grdFilterGrid = new Grid();
            Grid.SetRow(grdFilterGrid, 0);
            grd.Children.Add(grdFilterGrid);

            // Stretching the splitter across its thin row lets the user move height between the
            // range grid and the picker area.
            GridSplitter gridSplitter = new GridSplitter { HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, VerticalAlignment = System.Windows.VerticalAlignment.Stretch };
            Grid.SetRow(gridSplitter, 1);
            grd.Children.Add(gridSplitter);

            Grid filterAddRemoveParent = new Grid();
            Grid.SetRow(filterAddRemoveParent, 2);
            grd.Children.Add(filterAddRemoveParent);

            // Inside the bottom area the picker fills the star row and the button sits in the
            // auto-sized row beneath it.
            filterAddRemoveParent.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)gridLengthConverter.ConvertFromString("*") });
            filterAddRemoveParent.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)gridLengthConverter.ConvertFromString("Auto") });

            grdFilterAddRemove = new Grid();
            Grid.SetRow(grdFilterAddRemove, 0);
            filterAddRemoveParent.Children.Add(grdFilterAddRemove);
            
            // The button has no command until ControlQueryUpdated binds it to the filter picker's
            // apply command.
            cmdUpdateAddRemoveFilter = new Button() { Content = "Update filters", HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Width = 100 };
            Grid.SetRow(cmdUpdateAddRemoveFilter, 1);
            filterAddRemoveParent.Children.Add(cmdUpdateAddRemoveFilter);

            pi.Content = grd;

            // Add the columns editor
            PaneItem pi2 = new PaneItem() { Header = "Report columns" };

            grdColumnsAddRemove = new Grid();
            pi2.Content = grdColumnsAddRemove;


            EditorPane.Items.Add(pi);
            EditorPane.Items.Add(pi2);
        }

        /// <summary>
        /// Handles FieldsUpdated from the filter picker by reconciling the tree under
        /// reportDetailNode with the selection, matching nodes by their Column. It then rebuilds
        /// the range grid from the result.
        /// </summary>
        private void ApplyAddRemoveFilter(List<ReportTreeViewItem> selectedFields, ReportTreeViewItem reportDetailNode)
        {
            List<ReportTreeViewItem> toRemove = new List<ReportTreeViewItem>();
            List<Column> toAdd = new List<Column>();

            // Collect the selected columns
            foreach (ReportTreeViewItem item in selectedFields)
            {
                Column column = item.ReportColumn;
                toAdd.Add(column);
            }

            // Find things to remove
            foreach (ReportTreeViewItem rti in reportDetailNode.Items)
            {
                Column column = rti.ReportColumn;

                // A node whose column is no longer selected is queued for removal, and its fields
                // are dropped from its data source's RangeFields.
                if (!toAdd.Contains(column))
                {
                    toRemove.Add(rti);

                    foreach (FieldOutputField field in column.Fields)
                    {
                        rti.Ds.RangeFields.Remove(field.Key);
                    }
                }

                // Taking matched columns out of toAdd leaves only those not yet in the tree. For
                // example, if the tree holds A and B and the selection is B and C, A is queued for
                // removal and B is struck from toAdd, so only C is added below.
                toAdd.Remove(column);

            }

            // Remove things no longer selected
            foreach (ReportTreeViewItem rti in toRemove)
            {
                reportDetailNode.Items.Remove(rti);
            }

            // Add the newly selected items
            foreach (ReportTreeViewItem item in selectedFields)
            {
                Column column = item.ReportColumn;

                // New leaves copy the icon, label, data source and related column from the
                // selected item.
                if (toAdd.Contains(column))
                {
                    ReportTreeViewItem rti = new ReportTreeViewItem(
                        column.Icon,
                        column.Label,
                        NodeType.LeafNode);

                    rti.ReportColumn = column;
                    rti.Ds = item.Ds;

                    rti.RelatedColumn = item.RelatedColumn;

                    reportDetailNode.Items.Add(rti);
                }
            }

            // Rebuild the fields
            Dictionary<string, string> criterias = new Dictionary<string, string>();
            foreach(var item in cntRangeFilterGrid.RangeFilters)
            {
                criterias.Add(item.FilterField.Key, item.Criteria );
            }
            
            List<FilterItem> ranges = AddRemoveFieldAdapter.ConvertReportTreeViewItemsToFilterFields(reportDetailNode, criterias);
            cntRangeFilterGrid.UpdateFields(ranges);
        }

        private void ControlQueryUpdated(string id, Query query)
        {
            _activeQuery = query;
            _activeQueryID = id;

            // The old controls are discarded and fresh ones are created for every query that
            // reaches this method.
            grdFilterGrid.Children.Clear();
            grdFilterAddRemove.Children.Clear();
            grdColumnsAddRemove.Children.Clear();

            cntRangeFilterGrid = new RangeUserControl(_client );
            // Auto-report mode is switched on only when the query has no range fields, and it is
            // set before the grid receives the query.
            var isAutoReportUncollapsed = (_activeQuery.GetRangeFields().Count == 0);
            cntRangeFilterGrid.IsUsingAutoReport = isAutoReportUncollapsed;
            cntRangeFilterGrid.QueryUpdated(_activeQuery);
            grdFilterGrid.Children.Add(cntRangeFilterGrid);

            DataSource ds = _activeQuery.PrimaryDataSource;


            // The filter picker's tree is built from the grid's filters, so the grid must be
            // loaded first.
            var filters = cntRangeFilterGrid.RangeFilters;

            ReportTreeViewItem root = AddRemoveFieldAdapter.ConvertFilterFieldsToReportTreeViewItems(query.DataConnection.Name, query.PrimaryDataSource, filters, _client);
            this.cntAddRemoveFilter = BuildAddRemoveFilters(query.DataConnection.Name, root);
            
            // Clicking "Update filters" runs the filter picker's apply command.
            // ApplyAddRemoveFilter was subscribed to that picker in BuildAddRemoveFilters.
            cmdUpdateAddRemoveFilter.Command = this.cntAddRemoveFilter.ApplyChangesComand;
            grdFilterAddRemove.Children.Add(this.cntAddRemoveFilter);

            // The column picker starts from the query's current AXField columns.
            root = ExtractQueryColumnsToReportTreeViewItem(_activeQuery);
            cntAddRemoveColumns = BuildAddRemoveColumns(query.DataConnection.Name , root);
            grdColumnsAddRemove.Children.Add(cntAddRemoveColumns );
        }

        private void ControlUpdateQuery(Query query)
        {
            if (this.cntAddRemoveColumns != null)
            {
                // The handler is attached before the apply command runs, so any FieldsUpdated
                // raised by it writes the selection into this query via ApplyAddRemoveColumns.
                this.cntAddRemoveColumns.FieldsUpdated += (List<ReportTreeViewItem> result, ReportTreeViewItem root) =>
                                                          {
                                                              this.ApplyAddRemoveColumns(result, query);
                                                          };
                 
                if (this.cntAddRemoveColumns.ApplyChangesComand.CanExecute(null))
                {
                    this.cntAddRemoveColumns.ApplyChangesComand.Execute(null);
                }
            }

            if (cntRangeFilterGrid != null)
            {
                cntRangeFilterGrid.UpdateQuery(query,true);
            }

            // Blanking the active id makes QueryUpdated's check pass for the stored id, so the
            // pane is rebuilt from the updated query; if the stored id was null or empty, no
            // rebuild occurs.
            string storedId = _activeQueryID;
            _activeQueryID = string.Empty;

            DrillDownQueryBuilder.SetQueryDefaultSort(query); 
            this.QueryUpdated(storedId, query);
        }
        
        /// <summary>
        /// Replaces the query's columns with the selected ones in selection order. It adds data
        /// sources the query lacks, trims every data source's output fields to the selection, and
        /// then applies Metric sums and child link fields.
        /// </summary>
        private void ApplyAddRemoveColumns(List<ReportTreeViewItem> selectedFields, Query query)
        {
            query.Columns.Clear();
            var columns = new List<Column>();
            var keys = new List<string>();

            // Take the selected fields and add them to the columns
            foreach (ReportTreeViewItem item in selectedFields)
            {
                // A selected field whose data source is not yet part of the query brings that data
                // source into the query.
                DataSource ds = query.GetDataSource(item.Ds.Key);
                
                if (ds == null)
                {
                    ds = item.Ds;
                    query.AddDataSource(ds);
                }

                columns.Add(item.ReportColumn);
                // Only each column's first field key is recorded, so in the trim below an output
                // field survives only if it is the first field of some selected column.
                keys.Add( item.ReportColumn.Fields[0].Key  );
            }

            // Keys are gathered first and removed afterwards, so OutputFields is not changed while
            // its keys are being enumerated.
            foreach (DataSource ds in query.DataSources)
            {
                var toBeRemoved = new List<string>();
                foreach (string item in ds.OutputFields.Keys)
                {
                    if (!keys.Contains(item))
                    {
                        toBeRemoved.Add(item);
                    }
                }

                foreach (string removeItem in toBeRemoved)
                {
                    ds.OutputFields.Remove(removeItem);
                }
            }
            
            query.Columns = columns;
                    
            DataSource recordDataSource = query.PrimaryDataSource;
                
            // For Metric queries, numeric output fields of the primary data source are set to Sum;
            // other fields keep their aggregation.
            foreach (FieldOutputField column in recordDataSource.OutputFields.Values)
            {
                if (query.QueryType == QueryType.Metric && column.isNumeric())
                {
                    column.Aggregation = Aggregation.Sum;
                }
            }
                  
            // This step runs after the trim, so each child data source gets its related field back
            // as an output field even if it was not selected. The key is built from the data
            // source key and the related field name, e.g. "Orders" and "CustId" give
            // "Orders.CustId".
            foreach (DataSource ds in recordDataSource.ChildDataSources.Values)
            {
                // There are two types of datastores
                // 1. Head store  
                // 2. link to more data sources (each must have unique OutputKeySet key as Tables may appear more then once)

                // Add the required fields
                string dataStoreKey = string.Format("{0}.{1}", ds.Key, ds.RelatedFieldName);

                if (!ds.OutputFields.ContainsKey(dataStoreKey))
                {
                    // The related field's name, type and label come from the Aot fetched for this
                    // child's data source name.
                    var field = _client.AotByName(query.DataConnection.Name, ds.Name).Fields[ds.RelatedFieldName];
                    var column = new FieldOutputField(field.Attributes["Name"], Aggregation.Group, false, field.Attributes["Type"],
                                                      field.Attributes["Label"], ds);
                    ds.OutputFields.Add(column.Key, column);
                }
                 
            }
        }

        private AddRemoveFieldControl BuildAddRemoveColumns(string connectionName, ReportTreeViewItem root)
        {
            // The column picker is created with false and gets its FieldsUpdated handler in
            // ControlUpdateQuery rather than here.
            return new AddRemoveFieldControl(connectionName, root, false);
        }

        private AddRemoveFieldControl BuildAddRemoveFilters(string connectionName, ReportTreeViewItem root)
        {
            // The filter picker is created with true and is wired to ApplyAddRemoveFilter at once.
            var filters = new AddRemoveFieldControl(connectionName, root, true);

            filters.FieldsUpdated += new FrmAddRemoveFieldApply(this.ApplyAddRemoveFilter);
            return filters;
        }
    }
}
