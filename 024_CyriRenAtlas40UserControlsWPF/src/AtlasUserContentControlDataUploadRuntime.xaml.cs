/*
 * Shows the columns of an upload query in an Infragistics XamDataGrid and lets the user set each
 * column's criteria value by typing in a text box or through the reference edit, range lookup and
 * document properties dialogs. Query events raised on the control are forwarded to an
 * UploadRuntimeModelBase, which owns the column collection and a filtered view that hides
 * invisible columns unless IsShowHiddenFields is set. Activating a grid record sets the model's
 * ActiveSelection, and the editing handlers read and write that selection's Value. The journal
 * subclass groups the grid by DataSource and expands the group rows. AddColumnsFromAOT builds
 * columns from AOT field metadata, marking them mandatory or unique.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.ComponentModel;
using System.Windows.Data;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
	/// Contains the design of an upload form for defining its fields, criteria and source of documents
	/// </summary>
	public partial class AtlasUserContentControlDataUploadRuntime : AtlasUserContentControlBase, INotifyPropertyChanged
	{
        /// <summary>
        /// Label resource ids, resolved once into the public STR_ fields below by the static
        /// constructor.
        /// </summary>
        private static string STR_FIELD_ID = "@LBL358";
        private static string STR_CRITERIA_ID = "@LBL10";
        private static string STR_MAP_ID = "@LBL114";
        private static string STR_VIEW_ID = "@LBL394";
        private static string STR_VIEW_SHOW_HIDDEN_FIELDS_ID = "@LBL226";

        /// <summary>
        /// Filled by the static constructor; STR_VIEW_SHOW_HIDDEN_FIELDS gets fixed English text,
        /// so the label fetched for its id is not used.
        /// </summary>
        public static string STR_FIELD;
        public static string STR_CRITERIA;
        public static string STR_MAP;
        public static string STR_VIEW;
        public static string STR_VIEW_SHOW_HIDDEN_FIELDS;

        static AtlasUserContentControlDataUploadRuntime()
        {
            // All ids are fetched in one call; the Dictionary indexer below throws
            // KeyNotFoundException for any id missing from the result, which makes the type
            // initializer fail.
            Dictionary<string, string> allLabels = AtlasLabelResource.GetLabels(new List<string>{STR_FIELD_ID, STR_CRITERIA_ID, STR_MAP_ID, STR_VIEW_ID, STR_VIEW_SHOW_HIDDEN_FIELDS_ID});

            STR_FIELD = allLabels[STR_FIELD_ID];
            STR_CRITERIA = allLabels[STR_CRITERIA_ID];
            STR_MAP = allLabels[STR_MAP_ID];
            STR_VIEW = allLabels[STR_VIEW_ID];
            STR_VIEW_SHOW_HIDDEN_FIELDS = "Show hidden fields";
        }

        #region Properties

        public UploadRuntimeModelBase UploadRuntimeModel { get; set; }

		#endregion

		#region Constructors, destructors and clone
        
		/// <summary>
		/// Subscribes the base class query events to the model forwarding handlers, loads the XAML,
		/// then binds the control to itself so its XAML bindings resolve against this instance.
		/// </summary>
		public AtlasUserContentControlDataUploadRuntime(AtlasUserControlBase host, UploadRuntimeModelBase uploadRuntimeModel)
		{
            this.UploadRuntimeModel = uploadRuntimeModel;
			ContentType = AtlasContentControlType.DataUpload;

			QueryUpdated += UploadRuntime_QueryUpdated;
			UpdateQuery += UploadRuntime_UpdateQuery;
			ContentRefresh += UploadRuntime_ContentRefresh;
            InitializeComponent();
            
            this.DataContext = this; //this is necessary since all our controls won't be displayed in the window if this line is not present
            _host = host;
		}

        /// <summary>
        /// Refreshing content needs no work here, because the grid is rebound in
        /// UploadRuntime_QueryUpdated.
        /// </summary>
        void UploadRuntime_ContentRefresh()
        {            
        }

        /// <summary>
        /// The model decides how the query is changed from the current column criteria.
        /// </summary>
        void UploadRuntime_UpdateQuery(Query query)
        {
            UploadRuntimeModel.UpdateQuery(query);
        }

        /// <summary>
        /// The grid is detached before the model rebuilds its columns for the new query, then bound
        /// to a fresh wrapper around the filtered view, so it only picks up the finished
        /// collection.
        /// </summary>
        void UploadRuntime_QueryUpdated(Query query)
        {
            xdgUploadColumns.DataSource = null;
            UploadRuntimeModel.QueryUpdated(query);
            xdgUploadColumns.DataSource = new NotifyCollectionEnumerable(UploadRuntimeModel.UploadColumnsCollectionView);            
        }

		#endregion

        #region Private Methods

        public List<Column> Columns { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Passes the current value (empty instead of null) and the column label to the reference
        /// editor, and writes whatever it returns back into the selected column.
        /// </summary>
        private void cmdRefEdit_Click(object sender, RoutedEventArgs e)
        {
            if (UploadRuntimeModel.ActiveSelection == null)
                return;
            string result = ReferenceHelper.PerformReferenceEdit(_host, UploadRuntimeModel.ActiveSelection.Value ?? string.Empty, UploadRuntimeModel.ActiveSelection.Label);
            UploadRuntimeModel.ActiveSelection.Value = result;
        }

        /// <summary>
        /// Opens a modal range lookup for the selected column, pre-filled with its label and
        /// current criteria, and writes the chosen range back through ApplyRangeCriteria.
        /// </summary>
        private void cmdRangeLookup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection, activating the first record selects it through
                // UploadRecordActivated; the null check that follows still skips the dialog when
                // the grid is empty.
                if (UploadRuntimeModel.ActiveSelection == null && xdgUploadColumns.Records.Count > 0)
                {
                    // Force the first record to be the selected row
                    xdgUploadColumns.ActiveRecord = xdgUploadColumns.Records[0];
                }

                this.Cursor = Cursors.Wait;
                
                if (UploadRuntimeModel.ActiveSelection != null)
                {
                    string fieldLabel = UploadRuntimeModel.ActiveSelection.Label;
                    string fieldCriteria = UploadRuntimeModel.ActiveSelection.Value;                       

                    // A value starting with "=" refers to a host control: "=Ctrl1" asks the host
                    // for the value of Ctrl1, and a null answer becomes "*".
                    if (fieldCriteria != null && fieldCriteria.StartsWith("="))
                    {
                        string controlName = fieldCriteria.Substring(1);
                        string controlValue = _host.GetControlValue.Invoke(controlName);
                        fieldCriteria = (controlValue != null) ? controlValue : "*";
                    }

                    // A separate query on the same connection name is built for the lookup, and
                    // when a company entry exists both Company and DataAreaId are set to its
                    // value.
                    Query query = new QueryImpl();
                    query.DataConnection = new DataConnection() { Name = UploadRuntimeModel.ConnectionName };

                    if (UploadRuntimeModel.CompanyEntry != null)
                    {
                        query.Attributes[AtlasQueryAttributeName.Company] = UploadRuntimeModel.CompanyEntry.Value;
                        query.Attributes[AtlasQueryAttributeName.DataAreaId] = UploadRuntimeModel.CompanyEntry.Value;
                    }

                    frmRangeLookup rangeLookup = new frmRangeLookup(50, UploadRuntimeModel.ActiveSelection.Field, _host, query, false);
                    // Applying in the dialog calls ApplyRangeCriteria before ShowDialog returns.
                    rangeLookup.RangeCriteriaApply += new frmRangeLookupApply(ApplyRangeCriteria);
                    rangeLookup.lblFieldName.Content = fieldLabel;
                    rangeLookup.txtFieldName.Text = fieldCriteria;
                    rangeLookup.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Lookup failures are logged and shown to the user rather than passed on; the
                // finally block restores the arrow cursor either way.
                AtlasEventLog.Write(ex);
                MessageBox.Show("Failed to perform lookup: " + ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        
        /// <summary>
        /// Joins a multi-line range into one comma list, e.g. "A" + Environment.NewLine + "B"
        /// becomes "A,B"; only the platform newline sequence is replaced.
        /// </summary>
        private void ApplyRangeCriteria(string criteria)
        {
            criteria = criteria.Replace(Environment.NewLine, ",");
            UploadRuntimeModel.ActiveSelection.Value = criteria;
        }

        /// <summary>
        /// Callback for the document properties dialog: stores the combined property string from
        /// the selected items in the active column.
        /// </summary>
        private void ApplySelectedDocumentProperties(List<SelectableEntryBase> selectedItems)
        {
            string docFields = frmDocumentProperties.GetDocumentProperties(selectedItems);
            UploadRuntimeModel.ActiveSelection.Value = (docFields.Length > 0) ? docFields : string.Empty;                 
        }

        /// <summary>
        /// The dialog opens only when a column is selected, because its callback writes to
        /// ActiveSelection.
        /// </summary>
        private void cmdDocumentProperties_Click(object sender, RoutedEventArgs e)
        {
                if (UploadRuntimeModel.ActiveSelection != null)
                {
                    frmDocumentProperties documentProperties = frmDocumentProperties.CreateCustomDocumentPropertiesForm(_host, ApplySelectedDocumentProperties);
                    documentProperties.ShowDialog();                
                }
        }

        /// <summary>
        /// With the journal grouping the active record can be a group row, so only data records
        /// change the selection; the text box is then loaded with that column's value.
        /// </summary>
        private void UploadRecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (xdgUploadColumns.ActiveRecord is DataRecord)
            {
                UploadRuntimeModel.ActiveSelection = (UploadRuntimeColumnData)((DataRecord)xdgUploadColumns.ActiveRecord).DataItem;
                txtFieldValue.Text = UploadRuntimeModel.ActiveSelection.Value;
            }
        }

        /// <summary>
        /// Enter commits the text box to the selected column and Escape clears only the text box,
        /// both returning focus to the grid; these paths expect a column to be selected.
        /// </summary>
        private void txtFieldValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                UploadRuntimeModel.ActiveSelection.Value = txtFieldValue.Text;
                xdgUploadColumns.Focus();
            }
            else if (e.Key == Key.Escape)
            {
                txtFieldValue.Text = string.Empty;
                xdgUploadColumns.Focus();
            }

            // F4 is checked separately from Enter and Escape; only Excel hosts handle it, turning
            // the text with RotateExcelRangeFormula and storing the result in the column.
            if (e.Key == Key.F4)
            {
                HostAppType hostAppType = _host.AddInState.HostAppType;
                switch (hostAppType)
                {
                    case HostAppType.Excel:
                        AtlasUserContentControlRangeField.RotateExcelRangeFormula(txtFieldValue);
                        UploadRuntimeModel.ActiveSelection.Value = txtFieldValue.Text;
                        break;
                }
            }
        }

        /// <summary>
        /// While the active cell is not being edited, a key press in the grid moves focus to the
        /// value text box.
        /// </summary>
        private void xdgUploadColumns_KeyDown(object sender, KeyEventArgs e)
        {
            if (xdgUploadColumns.ActiveCell != null && !xdgUploadColumns.ActiveCell.IsInEditMode)
            {
                txtFieldValue.Focus();
            }
        }

        /// <summary>
        /// Keeps the text box in step with values edited directly in the grid cells.
        /// </summary>
        private void xdgUploadColumns_CellUpdated(object sender, CellUpdatedEventArgs e)
        {
            txtFieldValue.Text = UploadRuntimeModel.ActiveSelection.Value;
        }

        /// <summary>
        /// Writes the "=" reference form that cmdRangeLookup_Click resolves through the host's
        /// control values.
        /// </summary>
        private void miInsertFieldName_Clicked(object sender, RoutedEventArgs e)
        {
            UploadRuntimeModel.ActiveSelection.Value = "=" + UploadRuntimeModel.ActiveSelection.Name;
        }

        /// <summary>
        /// The menu's DataContext is the row it was opened on; making that row active points
        /// ActiveSelection at it before a menu item runs.
        /// </summary>
        private void FieldContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            DataRecord dataRecord = (DataRecord)((ContextMenu)sender).DataContext;
            xdgUploadColumns.ActiveRecord = dataRecord;
        }
        /// <summary>
        /// Only for Journal Upload Runtime
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal virtual void xdgUploadColumns_InitializeRecord(object sender, InitializeRecordEventArgs e)    //Attach onto the XamDataGrid control -- row created event: fires when a record object is created (even if not in view)                
        {            
        }

        /// <summary>
        /// Only for Journal Upload Runtime
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal virtual void xdgUploadColumns_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {            
        }
        
        /// <summary>
        /// Scrolling clears cell and record selection, and with no active record and at least two
        /// records the second record (index 1) is activated.
        /// </summary>
        private void xdgUploadColumns_RecordsInViewChanged(object sender, RecordsInViewChangedEventArgs e)
        {
            //Unselect all selected cells when scrolling
            xdgUploadColumns.SelectedItems.Cells.Clear();
            xdgUploadColumns.SelectedItems.Records.Clear();

            if(xdgUploadColumns.ActiveRecord == null && xdgUploadColumns.Records.Count > 1)
                xdgUploadColumns.ActiveRecord = xdgUploadColumns.Records[1];
        }

        #endregion

        #endregion
    }
}

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Journal variant of the upload control that uses the two virtual grid hooks to group columns
    /// by data source.
    /// </summary>
    public class AtlasUserContentControlJournalUploadRuntime : AtlasUserContentControlDataUploadRuntime
    {
        public AtlasUserContentControlJournalUploadRuntime(AtlasUserControlBase host, UploadRuntimeModelBase runtimeModel)
            : base(host, runtimeModel)
        {
        }

        /// <summary>
        /// Adds a group-by sort on the DataSource field to the first field layout, so columns are
        /// grouped under their data source.
        /// </summary>
        internal override void xdgUploadColumns_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            xdgUploadColumns.FieldLayouts[0].SortedFields.Add(new FieldSortDescription() { FieldName = "DataSource", IsGroupBy = true });           
        }

        /// <summary>
        /// Top-level records (NestingDepth 0) are the DataSource group rows under this grouping;
        /// expanding them shows every column without the user opening each group.
        /// </summary>
        internal override void xdgUploadColumns_InitializeRecord(object sender, InitializeRecordEventArgs e)    //Attach onto the XamDataGrid control -- row created event: fires when a record object is created (even if not in view)       
        {
            if (e.Record.NestingDepth == 0)
            {
                e.Record.IsExpanded = true;
            }
        }        
    }
}

namespace CyriRen.Atlas40.UserControlsWPF
{
	/// <summary>
	/// Holds the upload columns and the active selection for the runtime controls; subclasses
	/// implement the query hooks and fill the collection.
	/// </summary>
	public abstract class UploadRuntimeModelBase : INotifyPropertyChanged
	{
        #region Members/Variables

        protected ObservableCollection<UploadRuntimeColumnData> _uploadColumnProperties;
        protected ICollectionView _uploadColumnPropertiesView;
        protected AtlasUserControlBase _host;
        /// <summary>
        /// False by default, so the view starts with invisible columns filtered out.
        /// </summary>
        bool _isShowHiddenFields;
        /// <summary>
        /// Set by subclasses; when present, range lookups are scoped to its value as company.
        /// </summary>
        protected UploadRuntimeColumnData _companyEntry;
        UploadRuntimeColumnData _activeColumnSelection;
        protected Query _query;

        #endregion        

        #region Abstracts

        public abstract void UpdateQuery(Query query);
        public abstract void QueryUpdated(Query query);
        protected abstract void AddColumnsFromQuery(Query query, Aot aot);

        #endregion

        #region Properties

        public ObservableCollection<UploadRuntimeColumnData> UploadColumnsCollection
        {
            get { return this._uploadColumnProperties; }
        }

        public string ConnectionName
        {
            // Empty string when no query or connection has been set yet.
            get { return ((_query != null) && (_query.DataConnection != null)) ? _query.DataConnection.Name : string.Empty; }
        }

        public ICollectionView UploadColumnsCollectionView
        {
            get { return this._uploadColumnPropertiesView; }
        }

        /// <summary>
        /// Refreshing the view makes FilterHiddenColumns run again with the new flag before
        /// listeners are notified.
        /// </summary>
        public bool IsShowHiddenFields
        {
            get { return this._isShowHiddenFields; }
            set
            {
                _isShowHiddenFields = value;
                UploadColumnsCollectionView.Refresh();
                NotifyPropertyChanged("IsShowHiddenFields");
            }
        }

        public UploadRuntimeColumnData CompanyEntry
        {
            get { return this._companyEntry; }
        }

        /// <summary>
        /// The setter raises ActiveSelectionChanged and then PropertyChanged on every assignment,
        /// including null or the same column.
        /// </summary>
        public UploadRuntimeColumnData ActiveSelection
        {
            get { return _activeColumnSelection; }
            set
            {
                _activeColumnSelection = value;
                if (ActiveSelectionChanged != null)
                    ActiveSelectionChanged(this, new RoutedEventArgs());
                NotifyPropertyChanged("ActiveSelection");
            }

        }

        #endregion

        #region Constructors, Destructors, Clones

        /// <summary>
        /// The default view of the collection gets the hidden-column filter once here; subclasses
        /// add and remove items in the same collection so the view and its filter stay attached.
        /// </summary>
        public UploadRuntimeModelBase(AtlasUserControlBase host)
        {            
            _host = host;

            _uploadColumnProperties = new ObservableCollection<UploadRuntimeColumnData>();
            _uploadColumnPropertiesView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.UploadColumnsCollection);
            UploadColumnsCollectionView.Filter = new Predicate<object>(FilterHiddenColumns);
        }

        #endregion

        /// <summary>
        /// Lets every item through when hidden fields are shown, otherwise only columns with
        /// IsVisible; items must be UploadRuntimeColumnData or the cast throws.
        /// </summary>
        protected bool FilterHiddenColumns(object obj)
        {
            if (this.IsShowHiddenFields)
                return true;
            UploadRuntimeColumnData column = (UploadRuntimeColumnData)obj;
            return column.IsVisible;
        }

        /// <summary>
        /// Appends one column per AOT field except DataAreaId, without clearing existing ones;
        /// Name, Label, Type and HelpText are read with the indexer, so a field lacking any of them
        /// throws.
        /// </summary>
        protected void AddColumnsFromAOT(Query query, Aot aot)
        {
            string primaryIndexName;
            List<string> uniqueIndices = new List<string>();
            // If PrimaryIndex names an entry in Indexes, all its fields are unique, e.g.
            // "AccountIdx" listing AccountNum marks AccountNum; otherwise the attribute value
            // itself is treated as one field name.
            if (aot.Attributes.TryGetValue("PrimaryIndex", out primaryIndexName))
            {
                List<string> indices;
                if (aot.Indexes.TryGetValue(primaryIndexName, out indices))
                {
                    uniqueIndices.AddRange(indices);
                }
                else
                {
                    uniqueIndices.Add(primaryIndexName);
                }
            }

            DataSource dataSource = query.PrimaryDataSource;
            foreach (var axField in aot.Fields.Values)
            {
                string axFieldName = axField.Attributes["Name"];
                if (axFieldName.Equals("DataAreaId"))
                {
                    continue;
                }

                string axFieldLabel = axField.Attributes["Label"];
                string axType = axField.Attributes["Type"];
                string axHelpText = axField.Attributes["HelpText"];
                FieldOutputField outputField = new FieldOutputField("", axFieldName, axFieldLabel, dataSource, axType);
                Column column = new Column(outputField, 0);

                string isMandatory;
                if (axField.Attributes.TryGetValue("Mandatory", out isMandatory))
                {
                    // "Yes" or "True" in any letter case means mandatory; any other value sets it
                    // false, and a missing attribute leaves the column's flag unchanged.
                    bool mandatory = (isMandatory.Equals("Yes", StringComparison.InvariantCultureIgnoreCase) || isMandatory.Equals(true.ToString(), StringComparison.InvariantCultureIgnoreCase));
                    UploadDesignerUtility.SetIsMandatory(column, mandatory);
                }

                if (uniqueIndices.Count > 0 && uniqueIndices.Contains(axFieldName))
                {
                    UploadDesignerUtility.SetIsUnique(column, true);
                }

                // Each column records the query's connection name, so query.DataConnection must
                // already be set.
                UploadRuntimeColumnData uploadColumn = new UploadRuntimeColumnData(column, axHelpText, dataSource, query.DataConnection.Name);
                UploadColumnsCollection.Add(uploadColumn);
            }
        }

        #region Events

        public virtual event RoutedEventHandler ActiveSelectionChanged;

        #endregion

        #region INotifyPropertyChanged Members

        public virtual event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        /// <summary>
        /// True once a subclass has stored a query in _query.
        /// </summary>
        protected  bool IsQueryLoaded()
        {
            return (_query != null);
        }
	}
}
