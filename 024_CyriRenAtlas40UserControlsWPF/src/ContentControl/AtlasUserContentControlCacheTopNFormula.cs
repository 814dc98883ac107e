/*
 * Configures a column-selection control for a cached "Top N" query in which one numeric column,
 * held under a Top N Basis tree node, receives the aggregation chosen in a combo box, while the
 * other columns stay as plain detail. Each time the control's visibility changes it finds the
 * Report Detail, Report Total and Top N Basis nodes, creates the basis node if needed, moves a
 * numeric column into it, and removes matching entries from the detail list. Context menus are
 * trimmed so that basis columns offer only Ascending/Descending and numeric detail columns offer
 * only Make Top N Basis. When the query is written, every output field's aggregation is reset and
 * only the basis field gets the selected one, and the query is marked cache-only; when a query is
 * loaded back, the added Rank column is dropped and the combo box is synced to the stored
 * aggregation.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    internal class AtlasUserContentControlCacheTopNFormula :
        AtlasUserContentControlSummaryColumnSelection
    {
        /// <summary>
        /// Header text of the tree node that holds the basis column.
        /// </summary>
        public static string TOP_N_BASIS = "Top N Basis";
        /// <summary>
        /// Header of the menu item that moves a column into the basis node;
        /// ColumnContentMenu_Loaded expects it to be the last menu item.
        /// </summary>
        public static string MAKE_TOP_N_BASIS = "Make Top N Basis";

        /// <summary>
        /// Combo item last read by GetSelectedAggregation or chosen in QueryUpdated; QueryUpdated
        /// marks it selected.
        /// </summary>
        private AggregationComboBoxItem _selectedAggregationCBI;
        /// <summary>
        /// The only aggregations offered in lstAggregation; None comes first, so SelectedIndex 0 in
        /// the constructor selects None.
        /// </summary>
        private static Aggregation[] availableAggregation =
            new Aggregation[]{ Aggregation.None, Aggregation.Percentage, Aggregation.Rank };

        /// <summary>
        /// Level-1 tree nodes cached by RetrieveTreeViewItems; they are reset and looked up again
        /// on every visibility change.
        /// </summary>
        private ReportTreeViewItem reportDetail;
        private ReportTreeViewItem reportTotal;
        private ReportTreeViewItem reportTopN;

        public AtlasUserContentControlCacheTopNFormula()
        {
        }

        public AtlasUserContentControlCacheTopNFormula(AtlasUserControlBase host) :
            base(host)
        {
            try
            {
                // Fills the combo box with one item per entry of availableAggregation, in that
                // order, and hides the return-field controls; any exception only shows its stack
                // trace.
                grdLookUpFormula.Visibility = Visibility.Visible;

                AggregationComboBoxItem aggregationCBI;
                foreach (Aggregation aggregation in availableAggregation)
                {
                    aggregationCBI = new AggregationComboBoxItem(aggregation);
                    lstAggregation.Items.Add(aggregationCBI);
                }

                lstAggregation.SelectedIndex = 0;

                lstReturnField.Visibility = Visibility.Collapsed;
                lblReturnField.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.StackTrace);
            }
            // Runs outside the try block, so the report-style menus are disabled even if setup
            // above failed.
            HideUnusedMenus();
        }

        /// <summary>
        /// Disables the four report-style choices so this control cannot be switched to another
        /// report layout.
        /// </summary>
        private void HideUnusedMenus()
        {
            listReportStyle.IsEnabled = false;
            summaryReportStyle.IsEnabled = false;
            crossTabStyle.IsEnabled = false;
            pivotStyle.IsEnabled = false;
        }

        protected override void UpdateQueryWithDefaultColumns(Query query)
        {
            // The data source comes from the _query field, while the connection name comes from
            // the query argument.
            DataSource ds = _query.PrimaryDataSource;
            Aot topNAot = _host.Client.AotByName(query.DataConnection.Name, ds.Name);
            // The group name is chosen before the base call so the base default-column logic uses
            // it; AtlasSimpleSummary wins when the definition has both groups.
            if (topNAot.Groups.ContainsKey("AtlasSimpleSummary"))
                DefaultGroup = "AtlasSimpleSummary";
            else if (topNAot.Groups.ContainsKey("AutoReport"))
                DefaultGroup = "AutoReport";

            base.UpdateQueryWithDefaultColumns(query);

            List<Column> columnsToRemove = new List<Column>();

            AxField firstField = topNAot.FirstField;
            FieldOutputField foFirstField = new FieldOutputField(firstField.Attributes["Name"], Aggregation.None, false, firstField.Attributes["Type"], ds);
            foFirstField.Label = firstField.Attributes["Label"];
            foFirstField.Id = firstField.Id;
            columnsToRemove.Add(new Column(foFirstField, -1));
        }

        /// <summary>
        /// Refreshes the three cached node references from the top level of the tree and ensures a
        /// basis node exists whenever a Report Total node exists.
        /// </summary>
        protected void RetrieveTreeViewItems()
        {
            reportTopN = null;
            reportTotal = null;
            reportDetail = null;

            // Retrive successive level 1 nodes with node type Report Detail, Report Total and Top N Basis
            foreach (ReportTreeViewItem level1Item in treeView.Items)
            {
                // If several top-level nodes share a type, the last one in tree order is kept.
                if (level1Item.ReportNodeType == NodeType.ReportDetail)
                    reportDetail = level1Item;
                if (level1Item.ReportNodeType == NodeType.ReportTotal)
                    reportTotal = level1Item;
                if (level1Item.ReportNodeType == NodeType.TopNBasis)
                    reportTopN = level1Item;
            }

            // A new basis node is inserted at the index of the Report Total node, which puts it
            // just before that node, and it gets the detail-node context menu so fields can be
            // added to it.
            if (reportTopN == null && reportTotal != null)
            {
                reportTopN = new ReportTreeViewItem(CACHE_IMAGE, TOP_N_BASIS, NodeType.TopNBasis);
                reportTopN.ContextMenu = ReportDetailContextMenu();
                treeView.Items.Insert(treeView.Items.IndexOf(reportTotal), reportTopN);
                reportTopN.IsExpanded = true;

                if (_query != null)
                    reportTopN.Ds = _query.PrimaryDataSource;

            }

            // Hide Report Total, this node isn't used anymore
            if (reportTotal != null)
                reportTotal.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Order matters: RetrieveTreeViewItems must run before SelectFirstNumeric and
        /// ReorderReportDetailList, because both read the node references it sets.
        /// </summary>
        protected override void AtlasUserContentControlBase_IsVisibleChanged(
            object sender, DependencyPropertyChangedEventArgs e)
        {
            lstAggregation.Visibility = Visibility.Visible;
            lblAggregation.Visibility = Visibility.Visible;

            base.AtlasUserContentControlBase_IsVisibleChanged(sender, e);
            RetrieveTreeViewItems();
            SelectFirstNumeric();

            ReorderReportDetailList();
        }

        /// <summary>
        /// Wraps the base column menu so that only the sort items and the added Make Top N Basis
        /// item can be shown; ColumnContentMenu_Loaded then decides the final visibility.
        /// </summary>
        protected override ContextMenu ColumnSelectedContextMenu(
            Column reportColumn, string nodeLabel, bool managedColumn)
        {
            ContextMenu contextMenu =
                base.ColumnSelectedContextMenu(reportColumn, nodeLabel, managedColumn);
            // Removing the handler before adding it keeps it attached once, even when the base
            // returns a menu object that already has the handler.
            contextMenu.Loaded -= ColumnContentMenu_Loaded;
            contextMenu.Loaded += ColumnContentMenu_Loaded;

            foreach (object o in contextMenu.Items)
            {
                MenuItem mi = o as MenuItem;
                if (mi != null)
                {
                    // Every MenuItem whose header is not the Ascending or Descending enum name is
                    // collapsed; non-MenuItem entries such as separators are collapsed through the
                    // Control cast.
                    if (!(mi.Header.Equals(SortOrder.Ascending.ToString()) ||
                        mi.Header.Equals(SortOrder.Descending.ToString())))
                        mi.Visibility = Visibility.Collapsed;
                }
                else
                    (o as Control).Visibility = Visibility.Collapsed;
            }

            // Add make top n basis context menu
            MenuItem mit = new MenuItem();
            mit.Header = MAKE_TOP_N_BASIS;
            mit.Visibility = Visibility.Visible; // Set visible by default, will reevaluate conditions in Menu_Load event
            mit.Click += MakeTopNBasis_Clicked;
            contextMenu.Items.Add(mit);

            return contextMenu;
        }

        /// <summary>
        /// Acts on the currently selected tree node; nothing happens when no node is selected.
        /// </summary>
        protected void MakeTopNBasis_Clicked(object sender, RoutedEventArgs e)
        {
            if (SelectedNode != null)
            {
                SwapTopNBasisFields(SelectedNode);
            }
        }

        /// <summary>
        /// Sets the final visibility of menu items from the selected node: basis columns show only
        /// the sort items, other columns show only the last item, and that item appears only for
        /// numeric columns.
        /// </summary>
        protected void ColumnContentMenu_Loaded(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = sender as ContextMenu;
            if (contextMenu != null)
            {
                if (SelectedNode != null)
                {
                    if (SelectedNode.ReportColumn != null)
                    {
                        Column displayColumn = SelectedNode.ReportColumn;

                        Visibility visibilityMIMakeTopNBasis = Visibility.Visible;
                        // Make topNBasis only visible for numeric columns
                        if (!displayColumn.Fields[0].isNumeric())
                        {
                            contextMenu.Visibility = Visibility.Collapsed;
                            visibilityMIMakeTopNBasis = Visibility.Collapsed;
                        }

                        // This column is part of the TopN Basis node
                        if (SelectedNode.Parent == reportTopN)
                        {
                            // Inside the basis node, Ascending/Descending items are made visible,
                            // other MenuItems keep the visibility set earlier, and non-MenuItem
                            // entries are hidden.
                            foreach (Control item in contextMenu.Items)
                            {
                                if (item is MenuItem)
                                {
                                    if (((MenuItem)item).Header.Equals(SortOrder.Ascending.ToString()) ||
                                        ((MenuItem)item).Header.Equals(SortOrder.Descending.ToString()))
                                        item.Visibility = Visibility.Visible;
                                }
                                else
                                    item.Visibility = Visibility.Collapsed;
                            }

                            // Hide the last item (Make Top N Basis)
                            (contextMenu.Items[contextMenu.Items.Count - 1] as MenuItem).Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // Outside the basis node every item is hidden, then the last item, the
                            // one added by ColumnSelectedContextMenu, gets the visibility computed
                            // above.
                            foreach (Control item in contextMenu.Items)
                                item.Visibility = Visibility.Collapsed;
                            (contextMenu.Items[contextMenu.Items.Count - 1] as MenuItem).Visibility = visibilityMIMakeTopNBasis;
                        }
                    }

                }
            }

            // Marks the Loaded event handled whether or not any visibility was changed.
            e.Handled = true;
        }

        /// <summary>
        /// Removes from the detail branch every column node whose header label equals the label of
        /// the first basis node, so the basis column is not listed twice.
        /// </summary>
        private void ReorderReportDetailList()
        {
            if (reportDetail != null)
            {
                List<ReportTreeViewItem> tviToReorder = new List<ReportTreeViewItem>();
                string itemBasisHeaderContent = string.Empty;
                if (reportTopN != null)
                {
                    if (reportTopN.Items.Count > 0)
                        itemBasisHeaderContent = AtlasUserControlHelper.ExtractHeaderLabelContent((reportTopN.Items[0] as ReportTreeViewItem));
                }

                Column itemColumn;
                string itemHeaderContent;
                foreach (ReportTreeViewItem item in reportDetail.Items)
                {
                    itemColumn = item.ReportColumn;
                    if (itemColumn != null)
                    {
                        itemHeaderContent = AtlasUserControlHelper.ExtractHeaderLabelContent(item);
                        if (itemHeaderContent.Equals(itemBasisHeaderContent))
                            tviToReorder.Add(item);
                    }
                }

                // Removal happens after the scan because the collection cannot be changed while it
                // is being enumerated.
                foreach (ReportTreeViewItem item in tviToReorder)
                    reportDetail.Items.Remove(item);
            }
        }

        /// <summary>
        /// Fills an empty basis node automatically from the numeric columns under the detail node.
        /// </summary>
        protected void SelectFirstNumeric()
        {
            if (reportTopN != null && reportTopN.Items.Count == 0 && ReportDetailNode != null)
            {
                List<ReportTreeViewItem> numericColumns =
                    AtlasUserContentControlReportColumnSelection.GetNumericColumnsFromChildren(ReportDetailNode, false);

                // Takes the first numeric column when the query has no columns, otherwise the last
                // one; for example, with three numeric columns and a non-empty query, index 2 is
                // moved into the basis.
                int firstNumericIndex = 0;
                if (_query != null)
                    if (_query.Columns.Count > 0)
                        firstNumericIndex = numericColumns.Count - 1;

                if (numericColumns.Count > 0 && reportTopN != null)
                    if (reportTopN.Items.Count == 0)
                        // Select the numeric column
                        SwapTopNBasisFields(numericColumns[firstNumericIndex]);
            }
        }

        /// <summary>
        /// Changes the sort order only when the old or the new value is Real; for example,
        /// Ascending to Descending leaves the order as Ascending but still rebuilds the header.
        /// </summary>
        protected static void UpdateFieldSortOrder(ReportTreeViewItem tvi, SortOrder so)
        {
            if (tvi != null)
            {
                if (tvi.ReportColumn != null)
                {
                    Column column = tvi.ReportColumn;
                    if (column.SortOrder != so)
                    {
                        // This is a Top N Basis field to change
                        if (so == SortOrder.Real || column.SortOrder == SortOrder.Real)
                            column.SortOrder = so;

                        // The header is rebuilt from the label and the column's resulting sort
                        // order, shown as "real" for Real and as the enum name otherwise.
                        string originalText =
                            AtlasUserControlHelper.ExtractHeaderLabelContent(tvi);
                        string sortOrderText = column.SortOrder.ToString();
                        if (column.SortOrder == SortOrder.Real)
                            sortOrderText = "real";
                        tvi.Header = AtlasUserControlHelper.ImageText(sortOrderText, originalText);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps at most one swap per call: when the basis holds exactly one node, that node is set
        /// back to Real and added to the detail branch before the new node goes in.
        /// </summary>
        protected void SwapTopNBasisFields(
            ReportTreeViewItem newTvi)
        {
            if (reportTopN != null)
            {
                if (reportTopN.Items.Count == 1)
                {
                    // Retrieve, modify and move back this items to the detail level
                    ReportTreeViewItem oldTvi = (ReportTreeViewItem)reportTopN.Items[0];
                    // With zero or two or more basis nodes, nothing is moved back to the detail
                    // branch.
                    UpdateFieldSortOrder(oldTvi, SortOrder.Real);

                    AtlasUserControlHelper.AddTreeNodeToBranch(reportDetail.Items, oldTvi);
                }

                // Add new tvi to TopN Basis node
                AtlasUserControlHelper.AddTreeNodeToBranch(reportTopN.Items, newTvi);
                // The sort order is set after the node is added, so the new basis column always
                // ends up marked Ascending.
                UpdateFieldSortOrder(newTvi, SortOrder.Ascending);
            }
        }

        /// <summary>
        /// In this cache look up formula we need to validate only one column
        /// is sort
        /// </summary>
        /// <param name="selectedNodes"></param>
        /// <param name="reportDetail"></param>
        protected override void AddRemoveFieldApply(
            List<ReportTreeViewItem> selectedNodes, ReportTreeViewItem reportDetail)
        {
            // Validate only one column is sort        
            base.AddRemoveFieldApply(selectedNodes, reportDetail);
            // Runs after the base has applied the dialog's choices; note that the reportDetail
            // parameter hides the field of the same name within this method.
            List<ReportTreeViewItem> removeFromTopNBasis = new List<ReportTreeViewItem>();
            if (SelectedNode != null)
            {
                // Only when fields were edited on the basis node are its column nodes rebuilt as
                // fresh leaf nodes.
                if (SelectedNode.ReportNodeType == NodeType.TopNBasis)
                {
                    Column reportColumn;
                    ReportTreeViewItem newItem;
                    foreach (ReportTreeViewItem item in reportTopN.Items)
                    {
                        reportColumn = item.ReportColumn;
                        if (reportColumn != null)
                        {
                            // Each basis column is forced to Ascending with Percentage on both the
                            // column and its first field, whatever the combo box currently shows.
                            reportColumn.SortOrder = SortOrder.Ascending;
                            FieldOutputField firstField = reportColumn.Fields[0];
                            reportColumn.Aggregation = ((Field)firstField).Aggregation = Aggregation.Percentage;

                            newItem = new ReportTreeViewItem(
                                SortOrder.Ascending.ToString(), reportColumn.Label, NodeType.LeafNode);
                            newItem.ReportColumn = item.ReportColumn;
                            newItem.ContextMenu = ColumnSelectedContextMenu(reportColumn, reportColumn.Label, false);
                            removeFromTopNBasis.Add(newItem);
                        }
                    }

                    // The old nodes are replaced by the rebuilt ones, which carry new headers and
                    // context menus but the same Column objects.
                    reportTopN.Items.Clear();
                    foreach (ReportTreeViewItem item in removeFromTopNBasis)
                        reportTopN.Items.Add(item);
                }
            }

            // Removes any detail entry that now duplicates the basis column's label.
            ReorderReportDetailList();
        }

        public override void AddRemoveField()
        {
            try
            {
                // When the basis node is being edited, fields of type "Real" are excluded from the
                // selector.
                List<string> fieldTypesToRemove = new List<string>();
                if (SelectedNode.ReportNodeType == NodeType.TopNBasis)
                    fieldTypesToRemove.Add("Real");

                AddRemoveField frmAddRemoveField = new AddRemoveField(
                    _query.DataConnection.Name, SelectedNode, _host, false, true, fieldTypesToRemove);
                // The dialog reports its result through FieldsUpdated, so AddRemoveFieldApply runs
                // only if the dialog raises that event.
                frmAddRemoveField.FieldsUpdated += AddRemoveFieldApply;
                frmAddRemoveField.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user as a warning and written to the event log with
                // the exception.
                String strMessage = String.Format("Failed to show fields selector: {0}", ex.Message);
                MessageBox.Show(strMessage, "Contoso Labs - Atlas 5.0",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                AtlasEventLog.Write(strMessage, ex);
            }
        }

        /// <summary>
        /// Writes the tree state into the query: base columns, plus any basis column, one
        /// aggregation on the basis field only, and the cache-only query type.
        /// </summary>
        protected override void AtlasUserContentControlColumnSelection_UpdateQuery(Query query)
        {
            base.AtlasUserContentControlColumnSelection_UpdateQuery(query);

            // This is a specific clean up of aggregtion to write a valid export agg script
            List<Column> columnsReport = new List<Column>(query.Columns);
            string topNBasisDsKey = string.Empty;
            string topNBasisKey = string.Empty;
            if (reportTopN != null)
            {
                foreach (ReportTreeViewItem item in reportTopN.Items)
                {
                    if (item.ReportColumn != null)
                    {
                        // A basis column is appended here only if it is not already a query
                        // column. Its keys are recorded in either case, and the aggregation
                        // step below uses those keys.
                        if (!columnsReport.Contains(item.ReportColumn))
                        {
                            columnsReport.Add(item.ReportColumn);
                        }
                        // The keys come from the first field of the basis column; if several basis
                        // nodes have columns, the last one's keys are kept.
                        topNBasisDsKey = item.ReportColumn.Fields[0].DataSourceKey;
                        topNBasisKey = item.ReportColumn.Fields[0].Key;
                    }
                }

                // The query's column list is replaced only when a basis node exists.
                query.Columns.Clear();
                query.Columns = columnsReport;
            }

            // Every output field of every data source is reset to no aggregation so only the basis
            // field can carry one.
            foreach (DataSource ds in query.DataSources)
            {
                foreach (FieldOutputField field in ds.OutputFields.Values)
                    ((Field)field).Aggregation = Aggregation.None;
            }

            // Set the right aggregation to TopN Basis Field
            Aggregation aggregation = GetSelectedAggregation();
            // The selected aggregation is applied only when basis keys were recorded above.
            if (!string.IsNullOrEmpty(topNBasisDsKey) &&
                !string.IsNullOrEmpty(topNBasisKey))
                ((Field)query.GetDataSource(topNBasisDsKey).OutputFields[topNBasisKey]).Aggregation = aggregation;

            // Specific type of query for this cache group
            query.QueryType = QueryType.CacheOnly;
        }

        /// <summary>
        /// Prepares a loaded query for display: strips the Rank column, lets the base build the
        /// tree, then syncs the combo box.
        /// </summary>
        protected override void AtlasUserContentControlColumnSelection_QueryUpdated(Query query)
        {
            // We need to clean rank column automatically added, using some logic in this cache look up formula
            List<Column> columnsToRemove = new List<Column>();
            foreach (Column column in query.Columns)
            {
                if (column.Fields.Count > 0)
                {
                    // Only the first column whose first field is named Rank is removed, because of
                    // the break.
                    if (column.Fields[0].Name.Equals("Rank"))
                    {
                        columnsToRemove.Add(column);
                        break;
                    }
                }
            }

            foreach (Column column in columnsToRemove)
                query.Columns.Remove(column);

            base.AtlasUserContentControlColumnSelection_QueryUpdated(query);

            // Select correct Aggregation combobox value
            if (query.hasAggregation())
            {
                Aggregation aggregation = Aggregation.None;
                // The break leaves only the inner loop, so each later data source that has an
                // aggregated field replaces the value found earlier.
                foreach (DataSource ds in query.DataSources)
                {
                    foreach (FieldOutputField field in ds.OutputFields.Values)
                    {
                        if (((Field)field).Aggregation != Aggregation.None)
                        {
                            aggregation = ((Field)field).Aggregation;
                            _selectedAggregationCBI = GetAggregationComboBoxItem(aggregation);
                            break;
                        }
                    }
                }
            }
            else
                _selectedAggregationCBI = GetAggregationComboBoxItem(Aggregation.None);

            // If hasAggregation is true but no field has an aggregation, the combo item chosen
            // earlier is the one selected.
            _selectedAggregationCBI.IsSelected = true;
        }

        /// <summary>
        /// Keeps only the Add/Remove Field entry visible on detail and basis node menus.
        /// </summary>
        protected override ContextMenu ReportDetailContextMenu()
        {
            ContextMenu contextMenu = base.ReportDetailContextMenu();
            
            // Add/Remove column should be only allowed (remove is not valid here)
            foreach (MenuItem mi in contextMenu.Items)
            {
                if (!mi.Header.Equals(ADD_REMOVE_FIELD))
                    mi.Visibility = Visibility.Collapsed;
            }

            return contextMenu;
        }

        /// <summary>
        /// Returns the combo item holding the given aggregation, or null when none of the items
        /// matches.
        /// </summary>
        private AggregationComboBoxItem GetAggregationComboBoxItem(Aggregation aggregation)
        {
            AggregationComboBoxItem aggrCBX = null;
            
            foreach (AggregationComboBoxItem item in lstAggregation.Items)
            {
                if (item.Data == aggregation)
                {
                    aggrCBX = item;
                    break;
                }
            }

            return aggrCBX;
        }

        /// <summary>
        /// Reads the combo box and also refreshes _selectedAggregationCBI; with nothing selected it
        /// returns None.
        /// </summary>
        private Aggregation GetSelectedAggregation()
        {
            _selectedAggregationCBI = lstAggregation.SelectedItem as AggregationComboBoxItem;
            Aggregation aggregation = Aggregation.None;
            if (_selectedAggregationCBI != null)
            {
                aggregation = _selectedAggregationCBI.Data;
            }
            return aggregation;
        }
    }
}
