/*
 * Shows a WPF form for saving a query or a batch task under a file name, title, description and
 * shared flag, and lists existing saved items the user can pick from. All reading, listing and
 * saving goes through an ISavedQueryControlModel: SavedQueryControlModel keeps the values as
 * attributes of a Query, and SavedBatchControlModel keeps them on a BatchTask. SetSavedQuery must
 * run before the list is loaded or ApplyChanges is called, because both use the model it stores.
 * The saved list is fetched once, when the expander event fires, and split into private and shared
 * lists. The shared checkbox picks which list the grid shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Interaction logic for frmSaveQueryDialog.xaml
    /// </summary>
    public partial class SaveQueryDialogControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set only by SetSavedQuery; PopulateSavedQueriesList, FilterSavedQueryList's callers and
        /// ApplyChanges all go through it.
        /// </summary>
        private ISavedQueryControlModel _savedControl;
        /// <summary>
        /// Resource ids resolved once in the static constructor; the resolved text is held in the
        /// matching fields without the _ID suffix.
        /// </summary>
        private static readonly string STR_FILENAME_ID = "@LBL406";
        private static readonly string STR_TITLE_ID = "@LBL177";
        private static readonly string STR_DESCRIPTION_ID = "@LBL45";
        private static readonly string STR_OK_ID = "@LBL38";
        private static readonly string STR_SHARED_ID = "@LBL245";
        private static readonly string STR_MODIFIED_DATE_ID = "@LBL283";
        private static readonly string STR_VIEW_EXISTING_ID = "@LBL191";
        private static readonly string STR_SAVE_TITLE_ID = "@LBL191";

        private static readonly string STR_FILENAME;
        private static readonly string STR_TITLE;
        private static readonly string STR_DESCRIPTION;
        private static readonly string STR_OK;
        private static readonly string STR_SHARED;
        private static readonly string STR_MODIFIED_DATE;
        private static readonly string STR_VIEW_EXISTING;
        
        /// <summary>
        /// Holds every entry from both display lists, so clearing selections in
        /// RecordCheckBox_ValueChanged reaches private and shared rows alike.
        /// </summary>
        private SelectableList _savedQuerySelectionList = new SelectableList();
        /// <summary>
        /// The grid is bound to one of these list instances directly, not to a copy, so both lists
        /// keep their contents across checkbox toggles.
        /// </summary>
        private BindingList<SavedQueryEntry> _savedQueryDisplayablePrivate =
            new BindingList<SavedQueryEntry>();
        private BindingList<SavedQueryEntry> _savedQueryDisplayableShared =
            new BindingList<SavedQueryEntry>();

        /// <summary>
        /// In this control the callback is invoked only with true, after a save that reported
        /// success.
        /// </summary>
        public delegate void OnSavedQueryApplyClickedDelegate(bool saveOK);
        private OnSavedQueryApplyClickedDelegate OnSaveQueryApplyClicked;

        private Query _query;
        private ClientServiceResilientProxy _client;
        /// <summary>
        /// Set before the fetch starts, so later expander events never reload the lists, even if
        /// the first fetch threw part way through.
        /// </summary>
        private bool _isSavedQueriesLoaded = false;
        /// <summary>
        /// Guards the checkbox handler against being entered again while it changes selection
        /// state; nested calls are only marked handled.
        /// </summary>
        private bool isChanging;
        private DataConnection _connection;

        /// <summary>
        /// Runs once for the type and fetches all labels in a single GetLabels call before any
        /// instance sets its captions.
        /// </summary>
        static SaveQueryDialogControl()
        {
            var labels = AtlasLabelResource.GetLabels(new List<string>
                {
                    STR_FILENAME_ID, STR_DESCRIPTION_ID, STR_OK_ID,
                    STR_SHARED_ID, STR_MODIFIED_DATE_ID, STR_VIEW_EXISTING_ID,
                    STR_TITLE_ID
                });

            STR_TITLE = labels[STR_TITLE_ID];
            STR_FILENAME = labels[STR_FILENAME_ID];
            STR_DESCRIPTION = labels[STR_DESCRIPTION_ID];
            STR_OK = labels[STR_OK_ID];
            STR_SHARED = labels[STR_SHARED_ID];
            STR_MODIFIED_DATE = labels[STR_MODIFIED_DATE_ID];
            STR_VIEW_EXISTING = labels[STR_VIEW_EXISTING_ID];
        }

        /// <summary>
        /// With this constructor _client, _connection and the apply callback remain null.
        /// </summary>
        public SaveQueryDialogControl()
        {
            InitializeComponent();
            txtFileName.Focus();
        }

        /// <summary>
        /// The callback is combined into the delegate field; client and connection are kept for
        /// listing and loading saved items.
        /// </summary>
        public SaveQueryDialogControl(ClientServiceResilientProxy client, DataConnection connection, OnSavedQueryApplyClickedDelegate saveClicked)
        {
            InitializeComponent();
            OnSaveQueryApplyClicked += saveClicked;

            _client = client;
            _connection = connection;
            txtFileName.Focus();
        }

        /// <summary>
        /// Copies the model's current values into the input fields.
        /// </summary>
        public void SetSavedQuery(ISavedQueryControlModel savedControlModel)
        {
            _savedControl = savedControlModel;

            string savedFileName = _savedControl.SavedFileName;
            string queryDescription = _savedControl.QueryDescription;
            string queryTitle = _savedControl.QueryTitle;
            bool isShared = _savedControl.IsShared;

            txtFileName.Text = savedFileName;
            txtDescription.Text = queryDescription;
            txtTitle.Text = queryTitle;
            chkSaveAsShared.IsChecked = isShared;
        }

        /// <summary>
        /// Each dictionary key is the shared flag for its list. For example, {false: [a, b], true:
        /// [c]} gives a private list of a and b and a shared list of c, and all three go into the
        /// selection list. The grid is bound only once loading finishes.
        /// </summary>
        private void PopulateSavedQueriesList(ClientServiceResilientProxy client)
        {
            _client = client;

            if (!_isSavedQueriesLoaded)
            {
                _savedQueryDisplayablePrivate.Clear();
                _savedQueryDisplayableShared.Clear();
                _isSavedQueriesLoaded = true;
                var savedQueryLists = _savedControl.GetSavedQueryList(client);
                foreach (var pair in savedQueryLists)
                {
                    var isShared = pair.Key;
                    foreach (AtlasSavedQuery savedQuery in pair.Value)
                    {
                        // Info is rebuilt through the model rather than reused, so each entry
                        // carries the model's query type (QueryType.None for batch tasks).
                        var savedQueryInfo = _savedControl.GetSavedQueryInfo(savedQuery.QueryName, isShared);
                        var entry = new SavedQueryEntry
                        {
                            SavedQueryInfo = savedQueryInfo,
                            IsSelected = false
                        };

                        _savedQuerySelectionList.AddEntry(entry);

                        if (isShared) {
                            _savedQueryDisplayableShared.Add(entry);
                        }
                        else {
                            _savedQueryDisplayablePrivate.Add(entry);
                        }
                    }
                }
                UpdateSavedQueryGrid();
            }
        }

        private void UpdateSavedQueryGrid()
        {
            xdgQueryList.DataSource = FilterSavedQueryList();
        }

        private BindingList<SavedQueryEntry> FilterSavedQueryList()
        {
            // IsChecked is a nullable bool, and Value throws if the checkbox is in the
            // indeterminate state.
            var shared = chkSaveAsShared.IsChecked.Value;
            if (shared)
            {
                return _savedQueryDisplayableShared;
            }
            return _savedQueryDisplayablePrivate;
        }

        private void cmdApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        /// <summary>
        /// Inputs are trimmed. A file name that is empty after trimming shows a warning and saves
        /// nothing. Any exception, including one from the save, is shown as an error message.
        /// </summary>
        public void ApplyChanges() {
            try {
                string fileName = txtFileName.Text.Trim();
                string title = txtTitle.Text.Trim();
                string description = txtDescription.Text.Trim();
                if (!fileName.Length.Equals(0)) {

                    // The values are written into the model before saving. The query model stores
                    // them as query attributes, so they stay changed even if the save returns
                    // false.
                    _savedControl.SavedFileName = fileName;
                    _savedControl.QueryDescription = description;
                    _savedControl.QueryTitle = title;
                    // The unbraced if governs only the callback below. When SaveQuery returns
                    // false, nothing is shown and the callback is not invoked.
                    if (_savedControl.SaveQuery(fileName, chkSaveAsShared.IsChecked.Value, _connection))

                        // Invoke the callback now that we are done
                        OnSaveQueryApplyClicked.Invoke(true);
                }
                else {
                    MessageBox.Show(AtlasLabelResource.GetLabel("@LBL89"), AtlasLabelResource.GetLabel("@LBL153"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ec) {
                MessageBox.Show(ec.Message, AtlasLabelResource.GetLabel("@LBL153"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The field keys "FileName" and "ModifiedDate" must match the SavedQueryEntry property
        /// names the grid binds to.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            lblFileName.Content = STR_FILENAME;
            lblTitle.Content = STR_TITLE;
            lblDescription.Content = STR_DESCRIPTION;
            cmdApply.Content = STR_OK;
            chkSaveAsShared.Content = STR_SHARED;

            // Update the header items that are static
            xdgQueryList.DefaultFieldLayout.Fields["FileName"].Label = STR_FILENAME;
            xdgQueryList.DefaultFieldLayout.Fields["ModifiedDate"].Label = STR_MODIFIED_DATE;
            grpViewExisting.Header = STR_VIEW_EXISTING;
        }

        /// <summary>
        /// Works as a single-selection list. Every selected entry is cleared first, and then only
        /// this row's entry takes the checkbox state. For example, with row A checked, checking row
        /// B deselects A, selects B and puts B's name in the file name box. Unchecking a row clears
        /// the file name.
        /// </summary>
        private void RecordCheckBox_ValueChanged(object sender, System.Windows.RoutedEventArgs e) {
            if (!isChanging) {
                isChanging = true;

                // The checkbox sits in a cell of a row,
                // so we have to walk up the visual tree to get the row it's on.
                DataRecordCellArea cellArea = Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordCellArea), true) as DataRecordCellArea;
                if (cellArea != null) {
                    bool isChecked = ((System.Windows.Controls.CheckBox)sender).IsChecked.Value;
                    foreach (var entry in _savedQuerySelectionList.GetSelectedEntries()) {
                        entry.IsSelected = false;
                    }

                    if (isChecked) {
                        var savedQuery = (SavedQueryEntry)cellArea.Record.DataItem;
                        txtFileName.Text = savedQuery.FileName;
                        AtlasSavedQuery queryInfo = savedQuery.SavedQueryInfo;
                        // Loads the full stored query only to read its description. When the query
                        // or the attribute is missing, the description box keeps its previous
                        // text.
                        var query = AtlasUserControlIO.LoadQuery(queryInfo.QueryName, queryInfo.IsShared, _connection);
                        string savedDescription;
                        if (query != null && query.Attributes.TryGetValue(AtlasQueryAttributeName.Description, out savedDescription))
                            txtDescription.Text = savedDescription;
                    }
                    else {
                        txtFileName.Text = string.Empty;
                    }

                    ((SelectableEntryBase)cellArea.Record.DataItem).IsSelected = isChecked;
                }

                isChanging = false;
            }
            // Marked handled on every path, including nested calls, so the event does not bubble
            // further.
            e.Handled = true;
        }

        /// <summary>
        /// Changes the group box height by the same amount as the control's height change, so going
        /// from 400 to 450 adds 50.
        /// </summary>
        private void frmBase_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            var deltaSize = e.NewSize.Height - e.PreviousSize.Height;
            grpViewExisting.Height += deltaSize;
        }

        /// <summary>
        /// Loading is deferred until this event fires; after the first load
        /// PopulateSavedQueriesList returns without doing anything.
        /// </summary>
        private void ExpanderResized(object sender, RoutedEventArgs e)
        {
            PopulateSavedQueriesList(_client);
        }

        /// <summary>
        /// Rebinds the grid to whichever of the two prebuilt lists matches the shared flag; nothing
        /// is fetched again.
        /// </summary>
        private void chkShared_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateSavedQueryGrid();
        }
    }

    /// <summary>
    /// One grid row for a saved item. FileName is derived from SavedQueryInfo on each read and
    /// requires it to be set. For example, a QueryName of "dir\Sales.xml" shows as "Sales". Only
    /// ModifiedDate raises a change notification.
    /// </summary>
    public class SavedQueryEntry : SelectableEntryBase
    {
        private string fileName;
        private string modifiedDate;
        private AtlasSavedQuery savedQueryInfo;

        public string FileName
        {
            get
            {
                return Path.GetFileNameWithoutExtension(savedQueryInfo.QueryName);
            }
            
        }

        public string ModifiedDate
        {
            get
            {
                return modifiedDate;
            }
            set
            {
                modifiedDate = value;
                NotifyPropertyChanged("ModifiedDate");
            }
        }

        public AtlasSavedQuery SavedQueryInfo
        {
            get
            {
                return savedQueryInfo;
            }
            set
            {
                savedQueryInfo = value;
            }
        }

    }

    internal class SavedBatchControlModel : ISavedQueryControlModel
    {
        private readonly BatchTask _batchTask;
        private readonly IBatchAddIn _batchAddIn;
        private string _queryTitle;

        /// <summary>
        /// Takes the title from the task at construction. The file name is set only when SavedInfo
        /// has a non-empty QueryName, stripped of its directory and extension; otherwise it stays
        /// null. Without SavedInfo, the item is treated as private.
        /// </summary>
        public SavedBatchControlModel(BatchTask batchTask, IBatchAddIn batchAddIn) 
        {
            _batchTask = batchTask;
            _batchAddIn = batchAddIn;
            _queryTitle = _batchTask.Title;
            if (batchTask.SavedInfo != null)
            {
                if (!string.IsNullOrEmpty(batchTask.SavedInfo.QueryName))
                    SavedFileName = Path.GetFileNameWithoutExtension(batchTask.SavedInfo.QueryName);    
                IsShared = batchTask.SavedInfo.IsShared;
            }
            else
            {
                IsShared = false;
            }
        }

        public string QueryTitle
        {
            get { return _queryTitle; }
            set { _queryTitle = value; }
        }

        public string QueryDescription
        {
            get;
            set;
        }

        public string SavedFileName
        {
            get;
            set;
        }

        /// <summary>
        /// A fixed value for every batch task, unlike the query model, which uses the query type
        /// name.
        /// </summary>
        public string Extension
        {
            get { return "BatchTask"; }
        }

        public bool IsShared
        {
            get;
            set;
        }

        public AtlasSavedQuery GetSavedQueryInfo(string file, bool isShared)
        {
            // Batch entries carry QueryType.None, since they are not queries.
            return new AtlasSavedQuery(file, isShared, QueryType.None);
        }

        public Dictionary<bool, List<AtlasSavedQuery>> GetSavedQueryList(ClientServiceResilientProxy client)
        {
            return AtlasUserControlIO.GetSavedBatchTaskList(client);
        }

        /// <summary>
        /// Writes the edited title back onto the task, passes the add-in in a TaskParameter, and
        /// returns SaveBatchTask's result as the success flag.
        /// </summary>
        public bool SaveQuery(string savedFileName, bool isShared, DataConnection connection)
        {
            _batchTask.Title = _queryTitle;
            TaskParameter additionalParameters = new TaskParameter
            {
                AddIn = _batchAddIn
            };

            return AtlasUserControlIO.SaveBatchTask(_batchTask, isShared, savedFileName, additionalParameters);
        }
    }

    /// <summary>
    /// Every property reads or writes an entry in the wrapped query's Attributes, so edits made
    /// through this model change the caller's Query object directly.
    /// </summary>
    public class SavedQueryControlModel : ISavedQueryControlModel
    {
        private readonly Query _query;

        public SavedQueryControlModel(Query query)
        {
            _query = query;
        }

        public string QueryTitle
        {
            get
            {
                string savedQueryTitle;
                // Without a stored ReportTitle, builds a default title from label @LBL366, with
                // "%1" replaced by the query type label, followed by the primary data source name
                // in parentheses. If building it throws, the title falls back to the data source
                // name alone.
                if (!_query.Attributes.TryGetValue(AtlasQueryAttributeName.ReportTitle,
                                                  out savedQueryTitle))
                {
                    try
                    {
                        savedQueryTitle = string.Format("{0} ({1})", AtlasLabelResource.GetLabel("@LBL366").Replace("%1", ClientHelper.GetQueryTypeLabel(_query.QueryType)), _query.PrimaryDataSource.Name);
                    }
                    catch
                    {
                        savedQueryTitle = _query.PrimaryDataSource.Name;
                    }
                }
                return savedQueryTitle;
            }
            set
            {
                _query.Attributes[AtlasQueryAttributeName.ReportTitle] = value;
            }
        }

        public string QueryDescription
        {
            get
            {
                string savedQueryDescription;
                // When no description attribute exists, TryGetValue leaves the out value null, so
                // null is returned.
                _query.Attributes.TryGetValue(AtlasQueryAttributeName.Description,
                                              out savedQueryDescription);
                return savedQueryDescription;
            }
            set
            {
                _query.Attributes[AtlasQueryAttributeName.Description] = value;
            }
        }

        public string SavedFileName
        {
            get
            {
                string savedFileName = null;
                _query.Attributes.TryGetValue(AtlasQueryAttributeName.SavedFileName,
                                              out savedFileName);
                return savedFileName;
            }
            set
            {
                _query.Attributes[AtlasQueryAttributeName.SavedFileName] = value;
            }
        }

        public string Extension
        {
            get { return _query.QueryType.ToString(); }
        }

        /// <summary>
        /// Read-only here. A missing location attribute counts as Local, so only a stored value
        /// equal to the Shared enum name gives true.
        /// </summary>
        public bool IsShared
        {
            get
            {
                string savedQuerySaveLocation;
                if (!_query.Attributes.TryGetValue(AtlasQueryAttributeName.SAVEDQUERYLOCATION,
                                                   out savedQuerySaveLocation))
                {
                    // If the query doesn't have any save information, assume that we're
                    // saving to the default location.
                    savedQuerySaveLocation = AtlasUserControlIO.SavedQueryLocation.Local.ToString();
                }

                return savedQuerySaveLocation.Equals(AtlasUserControlIO.SavedQueryLocation.Shared.ToString());
            }
        }

        public AtlasSavedQuery GetSavedQueryInfo(string file, bool isShared)
        {
            return new AtlasSavedQuery(file, isShared, _query.QueryType);   
        }

        public Dictionary<bool, List<AtlasSavedQuery>> GetSavedQueryList(ClientServiceResilientProxy client)
        {
            Dictionary<bool, List<AtlasSavedQuery>> querylist;
            try
            {
                // Lists saved queries of this query type for the primary data source, using the
                // connection that the client returns for the query's connection name. On any
                // exception the error is shown and an empty dictionary is returned, so the grid
                // stays empty.
                querylist = AtlasUserControlIO.GetSavedQueryList(_query.QueryType.ToString(), _query.QueryType, _query.PrimaryDataSource.Name,
                                                         client.GetDataConnection(_query.DataConnection.Name));
            }
            catch (Exception ex)
            {
                querylist = new Dictionary<bool, List<AtlasSavedQuery>>();
                MessageBox.Show(ex.Message, AtlasLabelResource.GetLabel("@LBL153"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return querylist;
        }

        public bool SaveQuery(string savedFileName, bool isShared, DataConnection connection)
        {
            // Passes the query type name as the extension, together with the location flag and the
            // connection chosen by the dialog.
            return AtlasUserControlIO.SaveQuery(_query, savedFileName, Extension, isShared, connection);
        }

    }
}
