/*
 * Builds and edits the range filters a user applies to a query, shown in a grid with Label and
 * Criteria columns. RangeUserControl loads filters from the query's existing range fields, plus
 * the AutoReport fields from the table's AOT and a leading DataAreaId row, and UpdateQuery writes
 * the edited criteria back into a target query. DynamicRangeUserControl adds an add/remove step:
 * AddRemoveFieldAdapter turns the current filters into a tree and hosts the field selector's
 * content inside a caller-supplied ContentControl. When the user applies, it rebuilds the filter
 * list and keeps criteria already typed. QueryUpdated must run before the grid shows anything,
 * because population needs both the query and its AOT.
 */
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    /// <summary>
    /// Field selector whose content is shown inside a separate ContentControl rather than in its
    /// own window, so closing it also has to hide that container.
    /// </summary>
    public class AddRemoveFieldContainer: AddRemoveField
    {
        private System.Windows.Controls.ContentControl _container;
        
        public AddRemoveFieldContainer(string connectionName, ReportTreeViewItem reportDetailNode,AtlasUserControlBase host, System.Windows.Controls.ContentControl container)
            : base(connectionName, reportDetailNode, host, false, true, null)
        {
            _container = container;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The user sees the container, not the dialog, so the container is collapsed before
            // the base closing logic runs.
            _container.Visibility = System.Windows.Visibility.Collapsed;
            base.OnClosing(e);
        }
    }

    /// <summary>
    /// Connects a RangeUserControl to the field selector. It converts the grid's filters to tree
    /// nodes for the dialog and converts the chosen nodes back into filters when the user applies.
    /// </summary>
    public class AddRemoveFieldAdapter
    {
        private ClientServiceResilientProxy _client;
        private RangeUserControl _rangeUserControl;
        private System.Windows.Controls.ContentControl _container;

        public AddRemoveFieldAdapter(ClientServiceResilientProxy client, RangeUserControl control, System.Windows.Controls.ContentControl container)
        {
            _client = client;
            _rangeUserControl = control;
            _container = container;
        }

        public virtual void ShowAddRemoveDialog()
        {
            try
            {
                // The tree is built from the filters currently in the grid; no host control is
                // passed to the dialog.
                AddRemoveFieldContainer frmAddRemoveField = new AddRemoveFieldContainer(_rangeUserControl.CurrentQuery.DataConnection.Name,
                        ConvertFilterFieldsToReportTreeViewItems(_rangeUserControl.CurrentQuery.DataConnection.Name, _rangeUserControl.CurrentQuery.PrimaryDataSource, _rangeUserControl.RangeFilters,_client),
                        null, _container);
                frmAddRemoveField.FieldsUpdated += new FrmAddRemoveFieldApply(AddRemoveFilterApply);
                // The dialog's content is detached before it is placed in the container, because a
                // WPF element can have only one content parent at a time.
                object o = frmAddRemoveField.Content;
                frmAddRemoveField.Content = null;
                _container.Content = o;
                _container.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Any failure while building the tree or the dialog, such as an AOT lookup error,
                // is shown to the user and written to the event log instead of propagating.
                string msg = string.Format("Failed to show field selector: {0}", ex.Message);
                System.Windows.MessageBox.Show(msg, "Fabrikam - Atlas 5.0", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                AtlasCommon.AtlasEventLog.Write(msg, ex);
            }
        }

        private static readonly string STRING_FORMAT_FIELD_CONTEXTMENU = "{0} ({1})";
        /// <summary>
        /// Builds a root node labelled with the data source and one leaf per filter. Each leaf
        /// carries a single-field Column with no aggregation, so the selector can treat filters
        /// like report columns.
        /// </summary>
        public static ReportTreeViewItem ConvertFilterFieldsToReportTreeViewItems(string connectionName, DataSource ds, AtlasBindingList<FilterItem> rangeFilters, ClientServiceResilientProxy client)
        {
            ReportTreeViewItem root = new ReportTreeViewItem(null, ds.Label, NodeType.ReportDetail)
            {
                Ds = ds
            };

            foreach (FilterItem item in rangeFilters)
            {
                string nodeLabel = item.Label;
                Field filterField = item.FilterField;

                string relatedFieldName = filterField.RelatedFieldName;
                // A field that points at a related table gets that field's label appended; for
                // example, filter label "Customer" with related label "Name" becomes "Customer
                // (Name)". This costs one AOT lookup per such filter.
                if (relatedFieldName != null)
                {
                    string relatedDataSourceName = filterField.RelatedDataSourceName;
                    AtlasCommon.AxType.Aot aot = client.AotByName(connectionName, relatedDataSourceName);
                    string relatedLabel = aot.Fields[relatedFieldName].Attributes["Label"];
                    nodeLabel = string.Format(STRING_FORMAT_FIELD_CONTEXTMENU, nodeLabel, relatedLabel);
                }
                ReportTreeViewItem lookupNode = new ReportTreeViewItem(null, nodeLabel, NodeType.LeafNode)
                {
                    Ds = item.Ds
                };
                FieldOutputField outputField = new FieldOutputField(filterField.Name, Aggregation.None, false, filterField.Attributes["Type"], item.Label, item.Ds);
                lookupNode.ReportColumn = new Column(outputField, 0);
                root.Items.Add(lookupNode);
            }
            return root;
        }

        /// <summary>
        /// Reverse of the conversion above. Each child node becomes a string filter built from the
        /// first field of its column only, and criteria entered earlier are restored by field key;
        /// criteria with no earlier value stay null.
        /// </summary>
        public static List<FilterItem> ConvertReportTreeViewItemsToFilterFields(ReportTreeViewItem root, Dictionary<string, string> previousFilterValues)
        {
            List<FilterItem> filterItems = new List<FilterItem>();
            foreach (ReportTreeViewItem node in root.Items)
            {
                FieldOutputField fieldOutputField = node.ReportColumn.Fields[0];
                FieldString filterField = new FieldString(null, node.Ds, fieldOutputField.Name);
                filterField.Attributes["Type"] = fieldOutputField.Type;
                filterField.Attributes["Label"] = fieldOutputField.Label;
                string previousValue = null;
                if (previousFilterValues.ContainsKey(filterField.Key))
                {
                    previousValue = previousFilterValues[filterField.Key];
                }
                FilterItem item = new FilterItem(fieldOutputField.Label, previousValue, node.Ds, filterField);
                filterItems.Add(item);
            }
            return filterItems;
        }

        /// <summary>
        /// Makes root hold exactly the selected columns, keeping existing nodes and appending new
        /// ones in selection order. Example: root holds A and B and the selection is B and C. A is
        /// dropped and its range fields are removed from its data source, B stays, and a new node
        /// is added for C.
        /// </summary>
        private void AddRemoveFilterApply(List<ReportTreeViewItem> selectedNodes, ReportTreeViewItem root)
        {
            List<ReportTreeViewItem> removeNodeList = new List<ReportTreeViewItem>();
            List<Column> removeList = new List<Column>();
            foreach (ReportTreeViewItem node in selectedNodes)
            {
                removeList.Add(node.ReportColumn);
            }
            // Columns are matched by instance. After this loop removeList holds only the selected
            // columns that had no node in root, which are the ones to add.
            foreach (ReportTreeViewItem node in root.Items)
            {
                Column column = node.ReportColumn;
                if (!removeList.Contains(column))
                {
                    removeNodeList.Add(node);
                    foreach (FieldOutputField fieldOutputField in column.Fields)
                    {
                        node.Ds.RangeFields.Remove(fieldOutputField.Key);
                    }
                }
                removeList.Remove(column);
            }

            // Nodes are removed after the loop because Items cannot be changed while it is being
            // enumerated.
            foreach (ReportTreeViewItem node in removeNodeList)
            {
                root.Items.Remove(node);
            }
            
            foreach (ReportTreeViewItem node in selectedNodes)
            {
                Column column = node.ReportColumn;
                if (removeList.Contains(column))
                {
                    ReportTreeViewItem newNode = new ReportTreeViewItem(column.Icon, column.Label, NodeType.LeafNode);
                    newNode.ReportColumn = column;
                    newNode.Ds = node.Ds;
                    newNode.RelatedColumn = node.RelatedColumn;
                    root.Items.Add(newNode);
                }
            }
            // Current criteria, keyed by field key, let the rebuilt list keep the values the user
            // already typed. Dictionary.Add throws if two filters share a key.
            Dictionary<string, string> info = new Dictionary<string,string>();
            foreach (FilterItem fi in _rangeUserControl.RangeFilters)
            {
                info.Add(fi.FilterField.Key, fi.Criteria);
            }
            List<FilterItem> addRemoveFilterItems = ConvertReportTreeViewItemsToFilterFields(root, info);

            // Replacing the grid's filters and then hiding the container ends the add/remove step.
            _rangeUserControl.UpdateFields(addRemoveFilterItems);
            _container.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
    /// <summary>
    /// Grid of range filters for one query: the read-only Label column names the field, and the
    /// editable Criteria column holds the value the user types.
    /// </summary>
    public class RangeUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Criteria starting with this prefix are kept as references, in the RefersTo attribute or,
        /// for DataAreaId, in the DataAreaIdQuery attribute, rather than as plain values.
        /// </summary>
        private String REF_PREFIX = "=";
        private XamDataGridEx xdgRangeFields = new XamDataGridEx();
        private AtlasBindingList<FilterItem> _rangeFilters = new AtlasBindingList<FilterItem>();

        /// <summary>
        /// Set whenever a grid cell is edited. Nothing in this class clears it, so callers reset it
        /// through IsRangeModified.
        /// </summary>
        private bool _isRangeModified;
        /// <summary>
        /// When true, the AutoReport fields are always added to the grid; when false, they are
        /// added only if the primary data source has no filter fields.
        /// </summary>
        private bool _isUsingAutoReport = true;
        private ClientServiceResilientProxy _client;

        private Query _query;
        private AtlasCommon.AxType.Aot _aot;

        public bool IsRangeModified
        {
            get
            {
                return _isRangeModified;
            }
            set
            {
                _isRangeModified = value;
            }
        }

        public AtlasBindingList<FilterItem> RangeFilters
        {
            get
            {
                return _rangeFilters;
            }
        }

        public Query CurrentQuery
        {
            get
            {
                return _query;
            }
        }

        public bool IsUsingAutoReport
        {
            get
            {
                return _isUsingAutoReport;
            }
            set
            {
                _isUsingAutoReport = value;
            }
        }

        /// <summary>
        /// Columns are declared by hand, with auto generation off, and bound by name to
        /// FilterItem's Label and Criteria. Only Criteria is editable, and new rows cannot be
        /// added.
        /// </summary>
        public void InitializeComponents()
        {
            xdgRangeFields.RecordContainerGenerationMode = Infragistics.Windows.Controls.ItemContainerGenerationMode.LazyLoad;
            xdgRangeFields.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            xdgRangeFields.FieldLayoutSettings.AutoGenerateFields = false;
            xdgRangeFields.FieldLayoutSettings.HighlightAlternateRecords = true;
            xdgRangeFields.FieldLayoutSettings.AllowAddNew = false;
            xdgRangeFields.FieldLayoutSettings.RecordSelectorLocation = Infragistics.Windows.DataPresenter.RecordSelectorLocation.None;
            xdgRangeFields.FieldLayouts.Add(new Infragistics.Windows.DataPresenter.FieldLayout());
            Infragistics.Windows.DataPresenter.Field fieldLabel = new Infragistics.Windows.DataPresenter.Field() { Name= "Label" };
            fieldLabel.Settings.AllowEdit = false;
            xdgRangeFields.DefaultFieldLayout.Fields.Add(fieldLabel);
            xdgRangeFields.DefaultFieldLayout.Fields.Add(new Infragistics.Windows.DataPresenter.Field() { Name = "Criteria" });

            // register events
            this.Content = xdgRangeFields;
            xdgRangeFields.InitializeRecord += new EventHandler<Infragistics.Windows.DataPresenter.Events.InitializeRecordEventArgs>(RangeFieldRecordInitialized);
            xdgRangeFields.CellUpdated += new EventHandler<Infragistics.Windows.DataPresenter.Events.CellUpdatedEventArgs>(RangeFilter_ValueChanged);
        }

        private void RangeFieldRecordInitialized(Object sender, Infragistics.Windows.DataPresenter.Events.InitializeRecordEventArgs e)
        {
        }

        /// <summary>
        /// InitializeComponents runs first, so the grid exists before any query is loaded.
        /// QueryUpdated needs _client later.
        /// </summary>
        public RangeUserControl(ClientServiceResilientProxy client)
        {
            InitializeComponents();
            _client = client;
        }

        /// <summary>
        /// Entry point for a new query: it resolves labels and types, caches the primary table's
        /// AOT and rebuilds the grid. The AOT must be set before PopulateGrid runs, because
        /// PopulateGrid does nothing without it.
        /// </summary>
        public void QueryUpdated(Query query)
        {
            _query = query;
            ClientHelper.ResolveLabelsAndTypes(_query);
            _aot = _client.AotByName(CurrentQuery.DataConnection.Name, CurrentQuery.PrimaryDataSource.Name);
            // Unbinding first keeps the grid from showing the old list while RangeFilters is
            // cleared and refilled.
            xdgRangeFields.DataSource = null;
            PopulateGrid(IsUsingAutoReport);
        }

        private void RangeFilter_ValueChanged(object sender, Infragistics.Windows.DataPresenter.Events.CellUpdatedEventArgs e)
        {
            _isRangeModified = true;
        }

        /// <summary>
        /// Writes the grid's criteria into query. Existing filters on the primary data source are
        /// cleared first, so the grid becomes the whole filter set. Blank or whitespace-only
        /// criteria add no filter.
        /// </summary>
        public void UpdateQuery(Query query, bool onlyIncludeNonEmpty)
        {
            // If no filters are loaded yet, the grid is rebuilt from the current query so its
            // range fields are not lost.
            if (_rangeFilters.Count == 0)
            {
                QueryUpdated(CurrentQuery);
            }
            // DataAreaId is kept as a query attribute, not as a range field. This ensures the key
            // exists even when no DataAreaId filter is present.
            if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.DataAreaId))
            {
                query.Attributes.Add(AtlasQueryAttributeName.DataAreaId, string.Empty);
            }
            ContentControl.AtlasUserContentControlReportColumnSelection.UpdateNewQueryDataSource(_query, query);
            query.PrimaryDataSource.ClearAllFilters();
            foreach (FilterItem item in _rangeFilters)
            {
                string criteria = item.Criteria;
                Field field = item.FilterField;
                // DataAreaId goes to the query attributes: "=X" is stored as DataAreaIdQuery. Any
                // other value, with null treated as empty, is stored as DataAreaId, and any
                // DataAreaIdQuery is removed.
                if (field.Name.Equals("DataAreaId"))
                {
                    if (criteria == null)
                    {
                        criteria = string.Empty;
                    }
                    bool isRef = criteria.StartsWith(REF_PREFIX);
                    if (isRef)
                    {
                        query.Attributes[AtlasQueryAttributeName.DataAreaIdQuery] = criteria;
                    }
                    else
                    {
                        query.Attributes[AtlasQueryAttributeName.DataAreaId] = criteria;
                        query.Attributes.Remove(AtlasQueryAttributeName.DataAreaIdQuery);
                    }
                    continue;
                }
                bool isEmptyValue = !onlyIncludeNonEmpty;
                if (!string.IsNullOrEmpty(criteria) && !criteria.Trim().Equals(string.Empty))
                {
                    isEmptyValue = false;
                    // When the user types a plain value, a stale RefersTo left from an earlier
                    // reference criterion is removed.
                    if (criteria.StartsWith(REF_PREFIX))
                    {
                        field.Attributes["RefersTo"] = criteria;
                    }
                    else if (field.Attributes.ContainsKey("RefersTo"))
                    {
                        field.Attributes.Remove("RefersTo");
                    }
                    DataSource ds;
                    // If the field's data source is not in the target query yet, the filter's data
                    // source is attached under the primary one. The query's data sources are then
                    // refreshed and the lookup is repeated.
                    while ((ds = query.GetDataSource(field.DataSourceKey)) == null)
                    {
                        if (!query.PrimaryDataSource.ChildDataSources.ContainsKey(item.Ds.Key))
                        {
                            query.PrimaryDataSource.ChildDataSources.Add(item.Ds.Key, item.Ds);
                        }
                        AtlasUserContentControlReportColumnSelection.UpdateNewQueryDataSource(query, query);
                    }
                    if (!isEmptyValue)
                    {
                        // Indexer assignment replaces any filter already present for the same
                        // field key.
                        ds.RangeFields[field.Key] = field;
                        field.Value = criteria == null ? string.Empty : criteria;
                    }
                }
            }    // foreach

            // remove dataSources with no fields included
            List<string> trimmedDsKeys = new List<string>();
            query.PrimaryDataSource.CleanDataSource(trimmedDsKeys);
            query.RemoveDataSources(trimmedDsKeys);
        }

        /// <summary>
        /// Builds the field list for the grid from the query's range fields. It adds the AOT's
        /// AutoReport fields that are not of type Real and are not already present, matched by key.
        /// If the AOT has no AutoReport group, the grid is left as it was.
        /// </summary>
        public void PopulateGrid(bool isUsingAutoReport)
        {
            if (CurrentQuery != null && _aot != null)
            {
                List<FieldString> fieldStrings = CurrentQuery.GetRangeFields();
                if (isUsingAutoReport || !CurrentQuery.PrimaryDataSource.FilterFieldsExists()) 
                {
                    // show the AutoReport filters
                    AtlasCommon.AxType.AxGroup autoReportGroup;
                    if (_aot.Groups.TryGetValue("AutoReport", out autoReportGroup))
                    {
                        foreach (AtlasCommon.AxType.AxField field in autoReportGroup.Fields.Values)
                        {
                            if (!field.Attributes["Type"].Equals("Real"))
                            {
                                if (fieldStrings.Find(item => item.Key.Equals(field.Key)) == null)
                                {
                                    FieldString fieldString = new FieldString(string.Empty, CurrentQuery.PrimaryDataSource, field.Attributes["Name"]);
                                    fieldString.Attributes["Label"] = field.Attributes["Label"];
                                    fieldString.Attributes["Type"] = field.Attributes["Type"];
                                    fieldStrings.Add(fieldString);
                                }
                            }
                        }
                        PopulateGrid(fieldStrings);
                    }
                }
                else
                {
                    PopulateGrid(fieldStrings);
                }
            }
        }

        /// <summary>
        /// Rebuilds RangeFilters from fieldStrings and binds the list to the grid. A DataAreaId row
        /// goes first when the list lacks one and the AOT defines that field. Its value comes from
        /// DataAreaIdQuery if set, otherwise from DataAreaId, otherwise it is null.
        /// </summary>
        private void PopulateGrid(List<FieldString> fieldStrings)
        {
            if (CurrentQuery != null && _aot != null)
            {
                RangeFilters.Clear();
                if (fieldStrings.Find(delegate(FieldString field) { return field.Name.Equals("DataAreaId"); }) == null)
                {
                    string value;
                    if (!CurrentQuery.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaIdQuery, out value))
                    {
                        CurrentQuery.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaId, out value);
                    }
                    // add DataAreaId from AOT to beginning of RangeFilters
                    if (_aot.Fields.ContainsKey("DataAreaId"))
                    {
                        AtlasCommon.AxType.AxField aif = _aot.Fields["DataAreaId"];
                        FieldString fs = new FieldString(value, CurrentQuery.PrimaryDataSource, "DataAreaId");
                        fs.Attributes["Type"] = "String";
                        FilterItem daa = new FilterItem(aif.Attributes["Label"], value, CurrentQuery.PrimaryDataSource, fs);
                        RangeFilters.Add(daa);
                    }
                }

                // add the fieldstring in the result from output fields because they have the fields included that the user wishes to have
                foreach (FieldString fs in fieldStrings)
                {
                    DataSource ds = CurrentQuery.GetDataSource(fs.DataSourceKey);
                    string fsLabel = fs.Attributes["Label"];
                    string criteria;
                    // A stored reference takes priority over the field's value, so "=..." criteria
                    // show as they were typed. A null value shows as an empty string.
                    if (!fs.Attributes.TryGetValue("RefersTo", out criteria))
                    {
                        criteria = (fs.Value ?? "").ToString();
                    }
                    FilterItem filterItem = new FilterItem(fsLabel, criteria, ds, fs);
                    RangeFilters.Add(filterItem);
                }
                xdgRangeFields.DataSource = RangeFilters;
            }
        }

        /// <summary>
        /// Replaces the filter list wholesale. The grid is already bound to this same list, so only
        /// a layout refresh is needed.
        /// </summary>
        public virtual void UpdateFields(List<FilterItem> filterItems)
        {
            RangeFilters.Clear();
            RangeFilters.AddRange(filterItems);
            xdgRangeFields.UpdateLayout();
        }
    }

    /// <summary>
    /// Range control whose field set the user can change through the add/remove selector hosted in
    /// container. AutoReport fields are added only when the query has no filter fields.
    /// </summary>
    public class DynamicRangeUserControl : RangeUserControl
    {
        private AddRemoveFieldAdapter _addRemoveFieldAdapter;
        public DynamicRangeUserControl(ClientServiceResilientProxy client, System.Windows.Controls.ContentControl container): base(client)
        {
            _addRemoveFieldAdapter = new AddRemoveFieldAdapter(client, this, container);
            IsUsingAutoReport = false;
        }

        public virtual void ModifyRangeFields()
        {
            _addRemoveFieldAdapter.ShowAddRemoveDialog();
        }

    }
}
