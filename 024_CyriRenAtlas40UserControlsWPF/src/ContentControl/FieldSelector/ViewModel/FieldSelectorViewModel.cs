/*
 * Shows a tree of data sources and their fields from which the user picks columns or filter
 * fields, and lets the user add related tables to that tree. Load wraps each DataSource in a
 * DataSourceViewModel through CommonHelper.RunAsync, and FieldSelectorBuilder then fills the
 * observable BindingSource tree from the DataSources list. The add-table commands append wrappers
 * to that same list and rebuild the tree. ApplyChangesCommand syncs the checked fields, links
 * child data sources to their parents, drops the ones CleanDataSource reports and hands the result
 * to ApplyCallbackAction. IsBusy is set while a load or an add runs. The two subclasses differ
 * only in the IsFilterMode value they set and in whether checked fields land in OutputFields or
 * RangeFields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel
{
    /// <summary>
    /// Base view model for the selector; subclasses override OnAddSelectedField and
    /// OnRemoveSelectedField to decide where checked fields are recorded on the underlying
    /// DataSource.
    /// </summary>
    public class FieldSelectorViewModel: ViewModelBase
    {
        #region Private

        /// <summary>
        /// Placeholders are the data source name, its 1-based position and the total count, so the
        /// third of five sources named Customers shows "Loading: Customers (3 of 5)...".
        /// </summary>
        private const string STR_LOADING_STATUS_MESSAGE = "Loading: {0} ({1} of {2})...";
        private const string STR_LOADING_MESSAGE = "Loading...";

        /// <summary>
        /// Label ids sent to AtlasLabelResource by the static constructor; the text it returns
        /// replaces the matching public defaults below.
        /// </summary>
        private static string STR_FIELD_NAME_ID = "@LBL405";
        private static string STR_JOIN_ID = "@LBL407";
        private static string STR_REFERENCE_TABLE_NAME_ID = "@LBL409";
        private static string STR_REFERENCE_FIELD_NAME_ID = "@LBL410";
        private static string STR_ADD_TABLE_HEADER_ID = "@LBL412";
        private static string STR_ADD_TABLE_ID = "@LBL407";

        /// <summary>
        /// Public defaults. STR_FIELD_NAME, STR_JOIN, STR_REFERENCE_TABLE_NAME,
        /// STR_REFERENCE_FIELD_NAME, STR_ADD_TABLE and STR_ADD_TABLE_HEADER are overwritten with
        /// resolved labels once the type initializes; the rest keep these literals.
        /// </summary>
        public static string STR_AVAILABLE_FIELDS = "Available fields";
        public static string STR_RELATIONS = "Relations";
        public static string STR_FIELD_GROUPS = "Field groups";
        public static string STR_ADD_MAIN_TABLE = "Add main table";
        public static string STR_SHOW_SYSTEM_NAMES = "Show system names";
        public static string STR_JOIN_MODE = "Join";
        public static string STR_FETCH_MODE = "Fetch";
        public static string STR_JOIN_MODE_HEADER = "Details";
        public static string STR_FIELD_NAME = "Field name";
        public static string STR_JOIN = "Join";
        public static string STR_REFERENCE_TABLE_NAME = "Reference table name";
        public static string STR_REFERENCE_FIELD_NAME = "Reference field name";
        public static string STR_ADD_TABLE = "Add join";
        public static string STR_ADD_TABLE_HEADER = "Add join";

        private readonly string _connectionName;
        private bool _isBusy;
        /// <summary>
        /// Every wrapper known to the selector. LoadDataSources replaces the whole list, the add
        /// commands append to it, and Apply removes the entries that CleanDataSource marks.
        /// </summary>
        private readonly List<DataSourceViewModel> _dataSources = new List<DataSourceViewModel>();
        /// <summary>
        /// The builder gets this same collection in the constructor, so whatever it builds appears
        /// directly in the bound tree.
        /// </summary>
        private readonly ObservableCollection<NodeViewModel> _bindingSource = new ObservableCollection<NodeViewModel>();
        private readonly FieldSelectorBuilder _fieldSelectorBuilder;
        private readonly TableJoinViewModel _tableJoinViewModel;
        private string _filterText;
        private bool _isFilter;
        private bool _isShowSystemNames;
        private DataSourceViewModel _selectedDataSource;
        private FieldViewModel _selectedField;

        /// <summary>
        /// Runs once before the type is first used. It fetches all six labels in one call and
        /// overwrites the static defaults, which affects every instance and both subclasses.
        /// </summary>
        static FieldSelectorViewModel()
        {
            var labelIds = new List<string>
                               {
                                   STR_FIELD_NAME_ID,
                                   STR_JOIN_ID,
                                   STR_REFERENCE_TABLE_NAME_ID,
                                   STR_REFERENCE_FIELD_NAME_ID,
                                   STR_ADD_TABLE_ID,
                                   STR_ADD_TABLE_HEADER_ID
                               };
            var labels = AtlasLabelResource.GetLabels(labelIds);

            STR_FIELD_NAME = labels[STR_FIELD_NAME_ID];
            STR_JOIN = labels[STR_JOIN_ID];
            STR_REFERENCE_TABLE_NAME = labels[STR_REFERENCE_TABLE_NAME_ID];
            STR_REFERENCE_FIELD_NAME = labels[STR_REFERENCE_FIELD_NAME_ID];
            STR_ADD_TABLE = labels[STR_ADD_TABLE_ID];
            STR_ADD_TABLE_HEADER = labels[STR_ADD_TABLE_HEADER_ID];
        }

        #endregion

        #region Public

        /// <summary>
        /// The setter is private. Load and the add commands set it to true, and their completion
        /// handlers set it back to false. ApplyChangesCommand can execute only while it is false.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                _isBusy = value; 
                RaisePropertyChanged("IsBusy");
            }
        }

        public TableJoinViewModel TableJoinViewModel
        {
            get { return _tableJoinViewModel; }
        }

        /// <summary>
        /// Each assignment rebuilds the tree straight away. BuildBindingSources copies this text
        /// into the builder before building.
        /// </summary>
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                _filterText = value;
                RaisePropertyChanged("FilterText");
                BuildBindingSources();
            }
        }

        /// <summary>
        /// Only stores the value and raises the change; the subclasses fix it in their
        /// constructors.
        /// </summary>
        public bool IsFilterMode
        {
            get { return _isFilter; }
            set
            {
                _isFilter = value;
                RaisePropertyChanged("IsFilterMode");
            }
        }

        public List<DataSourceViewModel> DataSources
        {
            get { return _dataSources; }
        }

        public ObservableCollection<NodeViewModel> BindingSource
        {
            get { return _bindingSource; }
        }

        /// <summary>
        /// Only stores the value and raises the change; nothing here rebuilds the tree.
        /// </summary>
        public bool IsShowSystemNames
        {
            get { return _isShowSystemNames; }
            set
            {
                _isShowSystemNames = value;
                RaisePropertyChanged("IsShowSystemNames");
            }
        }

        /// <summary>
        /// The value is also pushed to the join form as its parent data source, so a manual join is
        /// always attached to the current selection. A null value clears the parent there too.
        /// </summary>
        public DataSourceViewModel SelectedDataSource
        {
            get { return _selectedDataSource; }
            set
            {
                _selectedDataSource = value;
                TableJoinViewModel.ParentDataSource = value;
                RaisePropertyChanged("SelectedDataSource");
            }
        }

        /// <summary>
        /// Null and unchanged values are ignored, so this setter cannot clear the selection. A new
        /// field also selects its own data source and gives its name to the join form.
        /// _selectedField is assigned first because the join form reads SelectedField.Name.
        /// </summary>
        public FieldViewModel SelectedField
        {
            get { return _selectedField; }
            set
            {
                if (_selectedField != value && value != null)
                {
                    _selectedField = value;
                    SelectedDataSource = _selectedField.DataSource;
                    TableJoinViewModel.ParentFieldName = SelectedField.Name;

                    RaisePropertyChanged("SelectedField");
                }
            }
        }

        /// <summary>
        /// The flag is stored in the builder rather than here. Changing it does not rebuild the
        /// tree by itself.
        /// </summary>
        public bool IsShowFieldMainTables
        {
            get { return _fieldSelectorBuilder.IsShowFieldMainTables; }
            set
            {
                _fieldSelectorBuilder.IsShowFieldMainTables = value;
                RaisePropertyChanged("IsShowFieldMainTables");
            }
        }

        #endregion

        /// <summary>
        /// The builder is tied to BindingSource before anything can build. InitCommands must run
        /// here, or the command properties stay null.
        /// </summary>
        public FieldSelectorViewModel(string connectionName)
        {
            _connectionName = connectionName;

            _fieldSelectorBuilder = new FieldSelectorBuilder(BindingSource);

            _tableJoinViewModel = new TableJoinViewModel(_connectionName);

            InitCommands();
        }

        /// <summary>
        /// A call made while IsBusy is true is ignored. Otherwise a loading node is shown and the
        /// wrappers are built in RunAsync's work delegate. When the completion handler finds an
        /// Exception in e.Result, it shows an error node, logs the error and keeps the previous
        /// selection; otherwise it marks the given columns and rebuilds. The catch only covers
        /// scheduling the work, and it logs and rethrows.
        /// </summary>
        public void Load(List<DataSource> dataSources, List<Column> selectedColumns)
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;
                _fieldSelectorBuilder.BuildMessageNode(STR_LOADING_MESSAGE);
                
                CommonHelper.RunAsync((sender, e) => LoadDataSources(dataSources),
                                      (sender, e) =>
                                      {
                                          IsBusy = false;

                                          if (e.Result is Exception)
                                          {
                                              var error = (Exception)e.Result;

                                              _fieldSelectorBuilder.BuildErrorNode(error);

                                              AtlasEventLog.Write(
                                                  string.Format(
                                                      "FieldSelector Loading datasources failed. {0}",
                                                      error.Message), error);
                                              return;
                                          }

                                          BuildBindingSources(selectedColumns);
                                      });
                

            }
            catch (Exception exc)
            {
                AtlasEventLog.Write(string.Format("Failed to load field selector: {0}", exc.Message), exc);

                throw;
            }

        }

        /// <summary>
        /// Same flow as the column overload, except that the wrappers are told which Field objects
        /// are selected.
        /// </summary>
        public void Load(List<DataSource> dataSources, List<Field> selectedFields)
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;

                _fieldSelectorBuilder.BuildMessageNode(STR_LOADING_MESSAGE);

                CommonHelper.RunAsync((sender, e) => LoadDataSources(dataSources),
                                      (sender, e) =>
                                      {
                                          IsBusy = false;

                                          if (e.Result is Exception)
                                          {
                                              var error = (Exception)e.Result;

                                              _fieldSelectorBuilder.BuildErrorNode(error);

                                              AtlasEventLog.Write(
                                                  string.Format(
                                                      "FieldSelector Loading datasources failed. {0}",
                                                      error.Message), error);
                                              return;
                                          }

                                          BuildBindingSources(selectedFields);
                                      });
            }
            catch (Exception exc)
            {
                AtlasEventLog.Write(string.Format("Failed to load field selector: {0}", exc.Message), exc);

                throw;
            }
        }

        /// <summary>
        /// Each wrapper marks its own fields from the shared column list before the tree is
        /// rebuilt.
        /// </summary>
        private void BuildBindingSources(List<Column> selectedColumns)
        {
            foreach (DataSourceViewModel dataSourceViewModel in _dataSources)
            {
                dataSourceViewModel.SetSelectedColumns(selectedColumns);
            }

            BuildBindingSources();
        }

        /// <summary>
        /// Same as the column variant, using Field objects to mark the selection.
        /// </summary>
        private void BuildBindingSources(List<Field> selectedFields)
        {
            foreach (DataSourceViewModel dataSourceViewModel in _dataSources)
            {
                dataSourceViewModel.SetSelectedFields(selectedFields);
            }

            BuildBindingSources();
        }

        /// <summary>
        /// forceRebuild is true only when called from ApplyChangesCommand. After building, a
        /// missing or stale selection falls back to the first wrapper. This happens after a reload,
        /// because the old wrappers are no longer in the list. An empty list leaves the selection
        /// null.
        /// </summary>
        private void BuildBindingSources(bool forceRebuild = false)
        {
            _fieldSelectorBuilder.FilterText = FilterText;
            
            _fieldSelectorBuilder.Build(_dataSources, forceRebuild);

            if (SelectedDataSource == null ||
                _dataSources.Contains(SelectedDataSource) == false)
            {
                SelectedDataSource = _dataSources.FirstOrDefault();
            }
        }

        /// <summary>
        /// Builds into a local list and swaps it into DataSources only after every source is
        /// wrapped. If a source throws partway through, the previous list is left untouched.
        /// </summary>
        private void LoadDataSources(List<DataSource> dataSources)
        {
            List<DataSourceViewModel> newDataSourceViewModels = new List<DataSourceViewModel>();

            for (int i = 0; i < dataSources.Count; i++)
            {
                DataSource dataSource = dataSources[i];

                string message = string.Format(STR_LOADING_STATUS_MESSAGE,
                                          dataSource.Name, i + 1, dataSources.Count);
                    
                // Updates the loading node once per source, for example to "Loading: Orders (2 of
                // 3)...".
                _fieldSelectorBuilder.SetMessage(message);
                
                // Only wrappers created earlier in this loop are searched, so a parent must come
                // before its children in the input. With the order [A, B child of A], B gets A's
                // wrapper. With [B, A], B gets a null parent.
                DataSourceViewModel parent =
                    newDataSourceViewModels.Find(
                        item => item.DataSourceKey.Equals(dataSource.ParentFieldDataSourceKey));

                DataSourceViewModel newDataSourceViewModel = CreateDataSourceViewModel(dataSource, parent);

                newDataSourceViewModels.Add(newDataSourceViewModel);
            }

            DataSources.Clear();
            DataSources.AddRange(newDataSourceViewModels);
        }

        /// <summary>
        /// The one place where a DataSource is wrapped for this connection. It does not add the
        /// wrapper to DataSources.
        /// </summary>
        private DataSourceViewModel CreateDataSourceViewModel(DataSource dataSource, DataSourceViewModel parent)
        {
            return new DataSourceViewModel(_connectionName, dataSource, parent);
        }

        /// <summary>
        /// Restricts the field types the builder shows, then rebuilds from the wrappers already
        /// loaded. No reload is needed.
        /// </summary>
        public void SetAcceptedTypes(List<string> acceptedTypes)
        {
            _fieldSelectorBuilder.SetSupportedFieldTypes(acceptedTypes);
            BuildBindingSources();
        }

        #region Commands

        /// <summary>
        /// Called at the end of Apply with the checked fields and the linked data sources. When it
        /// is null, Apply still syncs the selection and rebuilds the tree.
        /// </summary>
        public FieldSelectorApplyDelegate ApplyCallbackAction { get; set; }

        public RelayCommand<FieldViewModel> AddMainTableCommand { get; set; }

        public RelayCommand<RelationViewModel> AddRelationCommand { get; set; }

        public RelayCommand ApplyChangesCommand { get; set; }

        public RelayCommand AddTableJoinCommand { get; set; }

        private void InitCommands()
        {
            // Can execute only for a field that has a main table. It does nothing while IsBusy is
            // true. The work delegate finds or creates a data source for the main table, keyed to
            // this field and to the related field taken from the table. The completion handler
            // rebuilds the tree, then marks that wrapper selected.
            AddMainTableCommand = new RelayCommand<FieldViewModel>
                (
                    field =>
                    {
                        try
                        {
                            if (IsBusy == false)
                            {
                                IsBusy = true;

                                var mainTable = field.MainTable;
                                if (mainTable != null)
                                {
                                    CommonHelper.RunAsync(
                                        (sender, e) =>
                                        {
                                            string fieldKey = field.FieldKey;
                                            var parentDataSource = field.DataSource;
                                            DataSourceViewModel dataSourceViewModel = CreateDataSourceViewModel(mainTable,
                                                                                                                parentDataSource,
                                                                                                                fieldKey,
                                                                                                                CommonHelper.
                                                                                                                    GetAotRelatedField
                                                                                                                    (mainTable));

                                            e.Result = dataSourceViewModel;
                                        },
                                        (sender, e) =>
                                        {
                                            IsBusy = false;

                                            if (e.Result is Exception)
                                            {
                                                // On failure the tree is replaced with an error
                                                // node, and nothing is written to the event log
                                                // here.
                                                _fieldSelectorBuilder.BuildErrorNode((Exception)e.Result);
                                            }
                                            else
                                            {
                                                var dataSourceViewModel = (DataSourceViewModel)e.Result;

                                                BuildBindingSources();

                                                dataSourceViewModel.IsSelected = true;
                                            }
                                        });
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // Only errors raised while starting the command land here. They are
                            // logged with the field key and not rethrown.
                            AtlasEventLog.Write(
                                                string.Format("Field Selector: Add main table failed ({0}): {1}",
                                                              field.FieldKey, exc.Message),
                                                exc);
                        }
                    },
                    field => field != null && field.HasMainTable);

            // Can execute only when the relation has a RelationAot. The new DataSource is keyed by
            // a FieldRelation built from the owning data source and the relation name. When a
            // wrapper with that key already exists, it is reused, so adding the same relation
            // twice adds no second entry.
            AddRelationCommand = new RelayCommand<RelationViewModel>
                (
                    relation =>
                    {
                        try
                        {
                            var relationAot = relation.RelationAot;

                            if (relationAot != null && IsBusy == false)
                            {
                                IsBusy = true;

                                CommonHelper.RunAsync(
                                    (sender, e) =>
                                    {
                                        var label = CommonHelper.GetAotLabel(relationAot);
                                        var fieldRelation = new FieldRelation(relation.DataSource.DataSource,
                                                                              relation.RelationName);

                                        string name = CommonHelper.GetAotName(relationAot);
                                        DataSourceType type = relationAot.DsType;

                                        DataSource newDataSource = new DataSource(type,
                                                                                  name,
                                                                                  fieldRelation,
                                                                                  null,
                                                                                  label);

                                        // Same find-or-add rule as the AOT overload of
                                        // CreateDataSourceViewModel, applied to a relation-based
                                        // data source.
                                        DataSourceViewModel dataSourceViewModel =
                                            DataSources.
                                                Find(ds => ds.DataSourceKey.Equals(newDataSource.Key));

                                        if (dataSourceViewModel == null)
                                        {
                                            dataSourceViewModel = CreateDataSourceViewModel(newDataSource,
                                                                                            relation.DataSource);
                                            DataSources.Add(dataSourceViewModel);
                                        }

                                        e.Result = dataSourceViewModel;
                                    },
                                    (sender, e) =>
                                    {
                                        IsBusy = false;

                                        if (e.Result is Exception)
                                        {
                                            _fieldSelectorBuilder.BuildErrorNode((Exception)e.Result);
                                        }
                                        else
                                        {
                                            var dataSourceViewModel = (DataSourceViewModel)e.Result;

                                            BuildBindingSources();

                                            dataSourceViewModel.IsSelected = true;
                                        }
                                    });
                            }
                        }
                        catch (Exception exc)
                        {
                            AtlasEventLog.Write(
                                string.Format("Field Selector: Add relation failed ({0}): {1}", relation.RelationName,
                                              exc.Message), exc);
                        }

                    }, relation => relation != null && relation.RelationAot != null);

            // Runs synchronously and only while IsBusy is false. The order matters:
            // GetSelectedFields syncs SelectedFields and the subclass hooks,
            // GetSelectedDataSources copies join and fetch modes and links children, and
            // CleanDataSource fills one shared list of keys. Those keys are then removed from both
            // the model list and the wrapper list before a forced rebuild. Any exception is
            // logged, not rethrown, and the callback is skipped.
            ApplyChangesCommand = new RelayCommand(() =>
                                                       {
                                                           try
                                                           {
                                                               var selectedFields = GetSelectedFields();
                                                               var dataSources = GetSelectedDataSources();

                                                               var dataSourcesToDelete = new List<string>();
                                                               foreach (DataSource dataSource in dataSources)
                                                               {
                                                                   // Every data source appends to the same list, so the
                                                                   // keys to drop can come from any of them.
                                                                   dataSource.CleanDataSource(dataSourcesToDelete);
                                                               }

                                                               var removeDataSources = dataSources.Where(ds => dataSourcesToDelete.Contains(ds.Key)).ToList();
                                                               foreach (var removeDataSource in removeDataSources)
                                                               {
                                                                   dataSources.Remove(removeDataSource);
                                                               }

                                                               var removeDataSourceViewModels = DataSources.Where(ds => dataSourcesToDelete.Contains(ds.DataSourceKey)).ToList();
                                                               foreach (var removeDataSourceViewModel in removeDataSourceViewModels)
                                                               {
                                                                   DataSources.Remove(removeDataSourceViewModel);
                                                               }
                                                               BuildBindingSources(true);

                                                               if (ApplyCallbackAction != null)
                                                               {
                                                                   ApplyCallbackAction(selectedFields, dataSources);
                                                               }
                                                           }
                                                           catch (Exception exc)
                                                           {
                                                               AtlasEventLog.Write(
                                                                   string.Format(
                                                                       "Field selector: Apply changes failed: {0}",
                                                                       exc.Message), exc);
                                                           }

                                                       }, () => IsBusy == false);

            // Can execute only when the join form has a parent data source, a parent field name, a
            // table name and a related field name. The table is looked up by name on this
            // connection, and the parent field by name among the parent's fields. If no field
            // matches, e.Result stays unset, so the completion handler neither shows an error nor
            // rebuilds.
            AddTableJoinCommand = new RelayCommand(() =>
            {
                CommonHelper.RunAsync(
                    (sender, e) =>
                    {

                        DataSourceViewModel parentDataSource = TableJoinViewModel.ParentDataSource;
                        string name = TableJoinViewModel.DataSourceName;
                        string relation = TableJoinViewModel.RelatedFieldName;

                        var aot = CommonHelper.GetAot(_connectionName, name);

                        // Takes the first field whose Name equals the join form's parent field
                        // name; the comparison is case-sensitive string equality.
                        FieldViewModel field =
                            parentDataSource.Fields.Where(
                                f => f.Name.Equals(TableJoinViewModel.ParentFieldName)).FirstOrDefault();

                        if (field != null)
                        {
                            string fieldKey = field.FieldKey;
                            e.Result = CreateDataSourceViewModel(aot,
                                                                 parentDataSource,
                                                                 fieldKey,
                                                                 relation);
                        }
                    },
                    (sender, e) =>
                    {
                        IsBusy = false;

                        if (e.Result is Exception)
                        {
                            _fieldSelectorBuilder.BuildErrorNode((Exception)e.Result);
                        }
                        else if (e.Result is DataSourceViewModel)
                        {
                            var dataSourceViewModel = (DataSourceViewModel)e.Result;

                            BuildBindingSources();

                            dataSourceViewModel.IsSelected = true;
                        }
                    });
            }, () => TableJoinViewModel.ParentDataSource != null &&
                     TableJoinViewModel.ParentFieldName != null &&
                     TableJoinViewModel.DataSourceName != null &&
                     TableJoinViewModel.RelatedFieldName != null);
        }

        /// <summary>
        /// Builds a DataSource from the AOT's type, name and label, plus the parent field key and
        /// related field name. When a wrapper with the same Key is already in DataSources, that
        /// wrapper is returned and nothing is added; otherwise a new wrapper is created and
        /// appended.
        /// </summary>
        private DataSourceViewModel CreateDataSourceViewModel(
            AtlasCommon.AxType.Aot aot, DataSourceViewModel parentDataSource, string parentFieldKey, string relatedFieldName)
        {
            string label = CommonHelper.GetAotLabel(aot);
            string name = CommonHelper.GetAotName(aot);
            DataSourceType type = aot.DsType;

            DataSource newDataSource = new DataSource(type,
                                                      name,
                                                      parentFieldKey,
                                                      relatedFieldName,
                                                      label);

            DataSourceViewModel dataSourceViewModel =
                DataSources.
                    Find(ds => ds.DataSourceKey.Equals(newDataSource.Key));

            if (dataSourceViewModel == null)
            {
                dataSourceViewModel = CreateDataSourceViewModel(newDataSource,
                                                                parentDataSource);
                DataSources.Add(dataSourceViewModel);
            }
            return dataSourceViewModel;
        }

        /// <summary>
        /// Returns the underlying DataSource objects in DataSources order and changes them in
        /// place. JoinMode and FetchMode are copied from each wrapper, and each source is added to
        /// its parent's ChildDataSources under its Key. Unlike LoadDataSources, the parent search
        /// covers the whole list, so order does not matter. The ContainsKey check keeps repeated
        /// Apply calls from adding duplicate children.
        /// </summary>
        private List<DataSource> GetSelectedDataSources()
        {
            var selectedDataSources = new List<DataSource>();
            selectedDataSources.AddRange(DataSources.Select(ds => ds.DataSource));

            foreach (DataSourceViewModel viewModel in DataSources)
            {
                viewModel.DataSource.JoinMode = viewModel.JoinMode;
                viewModel.DataSource.FetchMode = viewModel.FetchMode;

                DataSource dataSource = viewModel.DataSource;

                DataSource parent =
                    selectedDataSources.Where(item => item.Key.Equals(dataSource.ParentFieldDataSourceKey)).
                        FirstOrDefault();

                // A source whose parent key matches no entry in the list stays unlinked; it is
                // still in the returned list.
                if (parent != null && parent.ChildDataSources.ContainsKey(dataSource.Key) == false)
                {
                    parent.ChildDataSources.Add(dataSource.Key, dataSource);
                }
            }

            return selectedDataSources;
        }

        /// <summary>
        /// Three passes run per wrapper. Newly checked fields are added to SelectedFields, matched
        /// by FieldKey. Every checked field goes into the result and through OnAddSelectedField.
        /// Unchecked entries leave SelectedFields through OnRemoveSelectedField. For example, with
        /// {A, B} already selected and {B, C} now checked, C is added, the add hook runs for B and
        /// C, and A is removed with one remove hook call.
        /// </summary>
        private List<FieldViewModel> GetSelectedFields()
        {
            var selectedFields = new List<FieldViewModel>();

            foreach (DataSourceViewModel dataSourceViewModel in DataSources)
            {

                foreach (FieldViewModel field in dataSourceViewModel.Fields)
                {
                    // Local copy of the loop variable, used by the Exists lambda on the next line.
                    var currentField = field;
                    if (currentField.IsChecked && 
                        dataSourceViewModel.SelectedFields.Exists(item => item.FieldKey.Equals(currentField.FieldKey)) == false)
                    {
                        dataSourceViewModel.SelectedFields.Add(field);
                    }
                }

                // The add hook runs for every checked field on each Apply, not only for new ones,
                // so overrides must tolerate repeats.
                var fields = dataSourceViewModel.Fields.Where(f => f.IsChecked).ToList();
                foreach (FieldViewModel fieldViewModel in fields)
                {
                    selectedFields.Add(fieldViewModel);
                    OnAddSelectedField(dataSourceViewModel, fieldViewModel);
                }

                var notSelectedFields = dataSourceViewModel.SelectedFields.Where(item => item.IsChecked == false).ToList();
                foreach (FieldViewModel fieldViewModel in notSelectedFields)
                {
                    dataSourceViewModel.SelectedFields.Remove(fieldViewModel);
                    OnRemoveSelectedField(dataSourceViewModel, fieldViewModel);
                }
            }

            return selectedFields;
        }

        /// <summary>
        /// Empty in the base class, so the base selector only updates SelectedFields.
        /// </summary>
        protected virtual void OnRemoveSelectedField(DataSourceViewModel dataSource, FieldViewModel field)
        {
        }

        protected virtual void OnAddSelectedField(DataSourceViewModel dataSource, FieldViewModel field)
        {
        }

        #endregion
    }

    /// <summary>
    /// Column selector: checked fields become entries in the data source's OutputFields, keyed by
    /// FieldKey.
    /// </summary>
    public class ColumnSelectorViewModel : FieldSelectorViewModel
    {
        public ColumnSelectorViewModel(string connectionName) :
            base(connectionName)
        {
            IsFilterMode = false;
        }

        protected override void OnRemoveSelectedField(DataSourceViewModel dataSource, FieldViewModel field)
        {
            // An unchecked field's output entry is dropped by its FieldKey.
            dataSource.DataSource.OutputFields.Remove(field.FieldKey);
        }

        protected override void OnAddSelectedField(DataSourceViewModel dataSource, FieldViewModel field)
        {

            // An existing entry is kept as it is, so repeated Apply calls neither replace the
            // output field object nor fail on the Add.
            if (dataSource.DataSource.OutputFields.ContainsKey(field.FieldKey) == false)
            {
                dataSource.DataSource.OutputFields.Add(field.FieldKey, field.GetOutputField());
            }
        }
    }

    /// <summary>
    /// Filter selector: checked fields become entries in the data source's RangeFields, keyed by
    /// FieldKey.
    /// </summary>
    public class FilterSelectorViewModel : FieldSelectorViewModel
    {
        public FilterSelectorViewModel(string connectionName) :
            base(connectionName)
        {
            IsFilterMode = true;
        }

        protected override void OnRemoveSelectedField(DataSourceViewModel dataSource, FieldViewModel field)
        {
            // An unchecked field's range entry is dropped by its FieldKey.
            dataSource.DataSource.RangeFields.Remove(field.FieldKey);
        }

        protected override void OnAddSelectedField(DataSourceViewModel dataSource, FieldViewModel field)
        {

            // Same guard as in the column selector. If GetFilterField returns something that is
            // not a Field, the cast throws, and Apply's catch logs the error.
            if (dataSource.DataSource.RangeFields.ContainsKey(field.FieldKey) == false)
            {
                dataSource.DataSource.RangeFields.Add(field.FieldKey, (Field)field.GetFilterField());
            }
        }
    }
}
