/*
 * Drives the filter step of a report wizard: it lists every field of the query's primary entity as
 * a FilterNode, and keeps the selected list in step with the filters stored on the query's data
 * sources. LoadQuery builds the primary field nodes once per connection and primary data source.
 * LoadSelection rebuilds the selected list from the query each time its data sources or filters
 * change, and then looks up each node's main table on a background task. User actions such as add,
 * remove, search and pick change both the node flags and the query filters. Two dialogs hang off
 * this view model: the "Add Filters" popup, which calls back through IAddMoreFieldsCallback, and
 * the field properties pane, which steps through the selected nodes through
 * IFieldPropertiesEditorNavigation.
 */
using GalaSoft.MvvmLight;
using System;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.FieldEditors;
using CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using IFilterNodeCallback = CyriRen.Atlas6.Controls.MVM.Wizards.Query.IFilterNodeCallback;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using static CyriRen.Atlas6.Controls.MVM.HelpFeatureCodes.ReportWizard;
using static CyriRen.Atlas6.Common.PCL.Constants;
namespace CyriRen.Atlas6.Controls.MVM.Wizards.FilterSelector
{
    /// <summary>
    /// Manages filters selection
    /// </summary>
    public class FilterSelectorViewModel : ViewModelBase,
        IAddMoreFieldsCallback,
        IHelpSource,
        IFilterNodeCallback,
        IFieldPropertiesEditorNavigation
    {
        
        /// <summary>
        /// When callback is null, as in the design samples, Atlas, State and Help stay unset and no
        /// query is loaded. The properties editor and its dialog are still created.
        /// </summary>
        public FilterSelectorViewModel(
            NewQuery query,
            IFilterSelectorCallback callback,
            bool isUploadQuery
            )
        {
            Query = query;
            Callback = callback;
            IsUploadQuery = isUploadQuery;

            AddMoreNavigation = new Navigation();

            AllFields = new List<FilterNode>();
            AutoReportFields = new List<FilterNode>();

            ActiveViewState = CommonViewState.Normal;

            if (Callback != null)
            {
                Atlas = Callback.Atlas;
                State = Atlas.State;
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.ReportWizard.Filters);
                LoadQuery();
                LoadSelection();
            }

            // The Unhide and Hide lambdas read FieldPropertiesDialogParameter when they are
            // invoked, not when they are created, so the assignment just below is in place before
            // either can run.
            FieldPropertiesEditor = new FieldPropertiesEditorViewModel(Atlas)
            {
                BrowseFilterTableAction = OnBrowseFilterTable,
                UnhideAction = () => FieldPropertiesDialogParameter.Unhide(),
                HideAction = () => FieldPropertiesDialogParameter.Hide(),
                Navigation = this
            };

            // Closing the pane clears every IsEditing flag, so Next and Back find no node to move
            // from until OnEditProperties runs again.
            FieldPropertiesDialogParameter
                = ShowDialogParameter
                .CreatePaneModal(FieldPropertiesEditor)
                .SetTitle(@"Field Properties")
                .OnClose(ClearEditingFlags);
        }

        /// <summary>
        /// Navigation stack for the Add Filters popup; ShowAddMoreFields resets it to a single root
        /// view model each time the popup opens.
        /// </summary>
        private Navigation AddMoreNavigation { get; }
        Navigation IAddMoreFieldsCallback.RootNavigation => AddMoreNavigation;

        /// <summary>
        /// Finds the selected node by data source key and field name and routes it through
        /// OnRemoveField; First throws if no selected node matches.
        /// </summary>
        void IAddMoreFieldsCallback.OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
            var dsKey = table.Key;
            var fieldName = fieldInfo.Name;
            FilterNode filterNode = SelectedFields.First((node => node.Info.IsEqual(dsKey, fieldName)));
            OnRemoveField(filterNode);
        }

        /// <summary>
        /// Primary data source fields reuse the existing node from AllFields, so its selection flag
        /// stays shared with the main list. Fields from joined tables get a new node wrapping a new
        /// NewFilter. OnAddField ignores a node that is already selected.
        /// </summary>
        void IAddMoreFieldsCallback.OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            var dsKey = table.Key;
            var dataSource = Query.GetDataSource(dsKey);

            var fieldName = fieldInfo.Name;

            FilterNode filterNode;

            if (dsKey.Equals(PrimaryDataSource.Key))
            {
                filterNode = AllFields.First(n => n.Name.Equals(fieldName));
            }
            else
            {
                var info = new NewFilter(dataSource, fieldInfo.EntityField);
                filterNode = CreateFilterNode(fieldInfo.EntityField, info);
            }

            OnAddField(filterNode);
        }

        bool IAddMoreFieldsCallback.IsNumericOnly => false;

        public HelpViewModel Help { get; }

        bool IAddMoreFieldsCallback.IsManualJoinEnabled
            => AddMoreFieldsViewModel.CanManualJoinForQuery(Atlas, Query);

        /// <summary>
        /// Nodes whose filters currently exist on any query data source. This includes joined-table
        /// nodes that are not in AllFields.
        /// </summary>
        public ObservableCollection<FilterNode> SelectedFields { get; } = new ObservableCollection<FilterNode>();

        /// <summary>
        /// Subset of AllFields whose name or label contains FilterText; filled by Search.
        /// </summary>
        public ObservableCollection<FilterNode> SearchResult { get; } = new ObservableCollection<FilterNode>();

        /// <summary>
        /// Rebuilds the primary field nodes only when the connection or the primary data source key
        /// differs from the cached one. On the first call both are unset, so the build always runs.
        /// Filter handlers are re-registered either way.
        /// </summary>
        private void LoadQuery()
        {
            RegisterQueryChangedHandler();

            var isPrimaryChanged = !string.Equals(PrimaryDataSource?.Key, Query.PrimaryDataSource.Key);

            // A null Connection makes the left side null, which is not true, so the branch is
            // taken.
            if (Connection?.EqualsConnection(Query.ConnectionName) != true || isPrimaryChanged)
            {
                Connection = Query.Connection.Service;
                PrimaryDataSource = Query.PrimaryDataSource;
                PrimaryEntity = Atlas.EntityByName(Connection.Name, PrimaryDataSource.Name);

                if (PrimaryEntity != null)
                {
                    foreach (var field in PrimaryEntity.Fields.Values)
                    {
                        var filterNode = CreateFilterNode(field, new NewFilter(PrimaryDataSource, field));
                        AllFields.Add(filterNode);
                    }

                    // ToDictionary throws if two primary entity fields share a name. LoadSelection
                    // depends on this lookup for every primary filter.
                    PrimaryFieldsLookup = AllFields.ToDictionary(node => node.Name);

                    // Fields in the entity's default "AutoReport" group must already exist in the
                    // lookup; a missing name throws KeyNotFoundException.
                    foreach (var field in PrimaryEntity.GroupFieldsDefault(@"AutoReport"))
                    {
                        var filterNode = PrimaryFieldsLookup[field.GetName()];
                        AutoReportFields.Add(filterNode);
                        filterNode.IsAutoReport = true;
                    }
                }
            }
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls leave exactly one
        /// subscription per collection.
        /// </summary>
        private void RegisterQueryChangedHandler()
        {
            CollectionChangedEventManager.RemoveHandler(Query.DataSources, OnQueryDataSourcesChanged);
            UnregisterQueryFiltersChangedEventHandler(Query.DataSources);
            CollectionChangedEventManager.AddHandler(Query.DataSources, OnQueryDataSourcesChanged);
            RegisterQueryFiltersChangedEventHandler();
        }

        /// <summary>
        /// Drops the filter handlers of removed data sources and registers on every current one, so
        /// newly joined tables are watched too. Then it refreshes the selection.
        /// </summary>
        private void OnQueryDataSourcesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                UnregisterQueryFiltersChangedEventHandler(e.OldItems.OfType<NewDataSource>());
            }

            RegisterQueryFiltersChangedEventHandler();
            LoadSelection();
        }

        private void OnQueryFiltersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LoadSelection();
        }

        private void UnregisterQueryFiltersChangedEventHandler(IEnumerable<NewDataSource> dataSources)
        {
            foreach (var dataSource in dataSources)
            {
                CollectionChangedEventManager.RemoveHandler(dataSource.Filters, OnQueryFiltersChanged);
            }
        }

        /// <summary>
        /// The remove-then-add pair lets this run on every data source change without stacking
        /// duplicate handlers on sources that were already watched.
        /// </summary>
        private void RegisterQueryFiltersChangedEventHandler()
        {
            if (Query != null)
            {
                foreach (var dataSource in Query.DataSources)
                {
                    CollectionChangedEventManager.RemoveHandler(dataSource.Filters, OnQueryFiltersChanged);
                    CollectionChangedEventManager.AddHandler(dataSource.Filters, OnQueryFiltersChanged);
                }
            }
        }

        /// <summary>
        /// Detaches from the query's data source and filter collections so that later query edits
        /// no longer reach this view model.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (Query != null)
            {
                CollectionChangedEventManager.RemoveHandler(Query.DataSources, OnQueryDataSourcesChanged);
                UnregisterQueryFiltersChangedEventHandler(Query.DataSources);
            }
        }

        /// <summary>
        /// Recomputes the selection from the query rather than from the node flags. Every primary
        /// node is first marked unselected, then each stored filter marks its node as selected.
        /// </summary>
        private void LoadSelection()
        {
            var selectedNodes = new List<FilterNode>();

            foreach (var node in AllFields)
            {
                node.IsSelected = false;
            }

            foreach (var dataSource in Query.DataSources)
            {
                foreach (var filter in dataSource.Filters)
                {
                    FilterNode filterNode;

                    // Primary filters map to the shared nodes from PrimaryFieldsLookup. Filters of
                    // other data sources get a fresh node on every reload.
                    if (filter.DataSource.Key.Equals(PrimaryDataSource.Key))
                    {
                        filterNode = PrimaryFieldsLookup[filter.Name];
                    }
                    else
                    {
                        var field = Atlas.EntityByName(Connection.Name, filter.DataSource.Name).Fields[filter.Name];
                        filterNode = CreateFilterNode(field, filter);
                    }

                    filterNode.IsSelected = true;
                    // Copies the stored filter's settings into the node, so the node reflects the
                    // query after an external change.
                    filterNode.LoadInfo(filter);
                    selectedNodes.Add(filterNode);
                }
            }

            SelectedFields.Clear();
            SelectedFields.AddRange(selectedNodes);

            // A node that is both selected and primary appears twice in this list, so its main
            // table is looked up twice.
            var filterNodes = SelectedFields.Concat(AllFields).ToList();

            // Main table lookups run off the calling thread. Until they finish, MainTable stays
            // unset, and OnBrowseMainTable then fails with a reported error. The first failure
            // stops the loop for all remaining nodes.
            Task.Run(() =>
            {
                try
                {
                    foreach (var node in filterNodes)
                    {
                        node.MainTable = Atlas.MainTable(Connection.Name, node.Info.DataSource.Name, node.Name);
                    }
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage(string.Format(@"Failed to retrieve main table for '{0}'", ex));
                }
            });
        }

        private FieldPropertiesEditorViewModel FieldPropertiesEditor { get; set; }
        private ShowDialogParameter FieldPropertiesDialogParameter { get; set; }

        /// <summary>
        /// Maps a field name to its primary FilterNode; built in LoadQuery and used by
        /// LoadSelection for primary filters.
        /// </summary>
        private Dictionary<string, FilterNode> PrimaryFieldsLookup { get; set; }
        private NewDataSource PrimaryDataSource { get; set; }
        private Entity PrimaryEntity { get; set; }
        /// <summary>
        /// Primary nodes in the entity's default AutoReport group, each also flagged with
        /// IsAutoReport.
        /// </summary>
        public List<FilterNode> AutoReportFields { get; set; }
        /// <summary>
        /// Holds only nodes for fields of the primary entity; joined-table fields are never added
        /// here.
        /// </summary>
        public List<FilterNode> AllFields { get; set; }

        public ServiceViewModel Connection { get; set; }
        public NewQuery Query { get; set; }
        private IFilterSelectorCallback Callback { get; set; }
        public RelayCommand NextCommand { get; set; }

        /// <summary>
        /// Design view model
        /// </summary>
        public static FilterSelectorViewModel Sample
        {
            get
            {
                try
                {
                    return CreateSample();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        private string _filterText;
        /// <summary>
        /// The getter returns an empty string instead of null, so Search and the bindings never see
        /// null.
        /// </summary>
        public string FilterText
        {
            get { return _filterText ?? ""; }
            // Non-empty text switches to the search view. Empty text leaves the view state as it
            // is but still reruns Search, which then clears the results.
            set
            {
                SetFilterText(value);

                if (!string.IsNullOrEmpty(value))
                {
                    ActiveViewState = CommonViewState.Search;
                }

                Search();
            }
        }

        /// <summary>
        /// Opens Add Filters on the primary data source with the relations tab active. Each get
        /// returns a new command instance.
        /// </summary>
        public RelayCommand AddMoreCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        ShowAddMoreFields(Query.PrimaryDataSource.Key, true);
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage(@"Failed to add more filters", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Design VM with Search filled
        /// </summary>
        public static FilterSelectorViewModel SampleSearch
        {
            get
            {
                try
                {
                    var sample = CreateSample();
                    // Shows the second through fifth sample fields as search hits.
                    sample.SearchResult.AddRange(sample.AllFields.Skip(1).Take(4));
                    sample.ActiveViewState = CommonViewState.Search;
                    return sample;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Adds the main table's data source to the query and links it as a child of its parent
        /// data source. OnJoinRelation does the same for a relation.
        /// </summary>
        void IAddMoreFieldsCallback.OnJoinMainTable(TableInfo mainTable)
        {
            var parentKey = mainTable.ParentDataSource.Key;
            var parentDataSource = Query.GetDataSource(parentKey);
            var dataSource = mainTable.Info;
            Query.AddDataSource(dataSource);
            parentDataSource.ChildDataSources.Add(dataSource);
        }

        void IAddMoreFieldsCallback.OnJoinRelation(TableInfo table)
        {
            var parentKey = table.ParentDataSource.Key;
            var parentDataSource = Query.GetDataSource(parentKey);
            var dataSource = table.Info;
            Query.AddDataSource(dataSource);
            parentDataSource.ChildDataSources.Add(dataSource);
        }

        /// <summary>
        /// Reloads the selection explicitly after deleting, so filters from the removed table
        /// disappear from SelectedFields.
        /// </summary>
        void IAddMoreFieldsCallback.OnDeleteTable(TableInfo table)
        {
            Query.DeleteDataSource(table.Info);
            LoadSelection();
        }

        public IAtlasController Atlas { get; set; }
        public ApplicationState State { get; set; }

        FilterCriteriaState IFilterNodeCallback.UnresolvedFilterState => State.UnresolvedFilterState;

        /// <summary>
        /// The IsSelected guard makes repeated adds harmless. The flag, SelectedFields and the data
        /// source's filters change together.
        /// </summary>
        public void OnAddField(FilterNode filterNode)
        {
            if (!filterNode.IsSelected)
            {
                filterNode.IsSelected = true;
                SelectedFields.Add(filterNode);

                var info = filterNode.Info;
                info.DataSource.AddFilter(info);
            }
        }

        /// <summary>
        /// Mirror of OnAddField. Unselected nodes are ignored, so callers can pass any node.
        /// </summary>
        public void OnRemoveField(FilterNode filterNode)
        {
            if (filterNode.IsSelected)
            {
                filterNode.IsSelected = false;
                SelectedFields.Remove(filterNode);

                var info = filterNode.Info;
                info.DataSource.RemoveFilter(info);
            }
        }

        /// <summary>
        /// Opens Add Filters on the table behind a field. The child data source key is built from
        /// the parent key, the field name, the table's source type and the table name. An existing
        /// data source with that key is reused; otherwise the main table is added to the query
        /// under the parent.
        /// </summary>
        public void OnBrowseMainTable(FilterNode filterNode)
        {
            try
            {
                var mainTable = filterNode.MainTable;

                var tableName = mainTable.GetName();
                var tableLabel = mainTable.GetLabel();
                var dataSource = mainTable.DsType;
                var fieldName = filterNode.Name;
                var relatedField = mainTable.Attributes[@"RelatedField"];
                var parentDs = filterNode.Info.DataSource;

                var mainTableKey = CreateChildDataSourceKey(CreateFieldKey(parentDs.Key, filterNode.Info.Name), dataSource, tableName);
                var info = Query.GetDataSource(mainTableKey) ?? Query.AddMainTable(parentDs, tableName, tableLabel, dataSource, fieldName, relatedField);
                var dataSourceKey = info.Key;
                AddMoreForDataSource(dataSourceKey);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage(@"Failed to browse field main table", ex);
            }
        }

        private void AddMoreForDataSource(string dataSourceKey)
        {
            ShowAddMoreFields(dataSourceKey, false);
        }

        /// <summary>
        /// Does nothing when the client is not logged on. The popup is seeded with the tables
        /// already in the query, and then optionally opens at the given data source key.
        /// </summary>
        private void ShowAddMoreFields(string dataSourceKey, bool isShowRelationsTab)
        {
            if (Atlas.Client.IsLoggedOn())
            {
                var existingTables = BuildAddMoreFilters(Query.DataSources);

                var vm = new AddMoreFieldsViewModel(Connection.Name, Connection.Service.DataPlatform, this, existingTables.ToList());

                if (isShowRelationsTab)
                {
                    vm.ActiveDataSourceFieldSelector.ActivateRelationsTab();
                }

                // Clearing the stack before pushing makes the new view model the only root, so
                // nothing is kept from a previous popup.
                AddMoreNavigation.Clear();
                AddMoreNavigation.Push(vm);
                AddMoreNavigation.Active = vm;

                if (!string.IsNullOrEmpty(dataSourceKey))
                {
                    vm.NavigateTo(dataSourceKey);
                }

                Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(AddMoreNavigation).SetTitle(@"Add Filters")); //$CT_GlobalHardcodedLiteral                
            }
        }

        /// <summary>
        /// Only one node carries IsEditing at a time, which is how Next and Back find the current
        /// node. An already open pane is reused, and its editor is replaced.
        /// </summary>
        public void OnEditProperties(FilterNode filterNode)
        {
            ClearEditingFlags();
            filterNode.IsEditing = true;

            var editor = BuildFilterEditor(filterNode.Filter);
            FieldPropertiesEditor.HideAction = FieldPropertiesDialogParameter.Hide;
            FieldPropertiesEditor.UnhideAction = FieldPropertiesDialogParameter.Unhide;
            FieldPropertiesEditor.SetActiveEditor(editor, false);

            if (!FieldPropertiesDialogParameter.IsOpen)
            {
                Callback.ShowPopup(FieldPropertiesDialogParameter);
            }
        }

        private bool IsUploadQuery { get; }

        /// <summary>
        /// Filter edits add or remove the filter on its own data source. Upload queries get a
        /// filter-only editor. Other queries also get field callbacks that add or remove fields on
        /// the query.
        /// </summary>
        private EditFieldNodeBase BuildFilterEditor(NewFilter targetFilter)
        {
            var callbacks = new FilterEditorCallbacks(
                (NewFilter filter) =>
                {
                    filter.DataSource.AddFilter(filter);
                },
                (NewFilter filter) => { filter.DataSource.RemoveFilter(filter); });

            var editorBuilder = new FieldEditorsBuilder(Atlas);

            var editFilterEditorBuilder = new EditFilterEditorBuilder(editorBuilder.Atlas, FieldPropertiesEditor, callbacks);

            if (IsUploadQuery)
            {
                return editorBuilder.BuildForUploadWizardFilter(targetFilter, editFilterEditorBuilder);
            }

            var fieldEditorCallbacks = new FieldEditorCallbacks(
                (NewField field) =>
                {
                    Query.AddField(field);
                },
                (NewField field) => { Query.RemoveField(field); });

            var editFieldEditorBuilder = new EditFieldEditorBuilder(editorBuilder.Atlas, FieldPropertiesEditor, fieldEditorCallbacks);

            return editorBuilder.BuildForWizardFilter(Query, targetFilter, editFieldEditorBuilder, editFilterEditorBuilder);
        }

        private void ClearEditingFlags()
        {
            foreach (var node in SelectedFields)
            {
                node.IsEditing = false;
            }
        }

        private FilterNode CreateFilterNode(EntityField field, NewFilter fieldInfo)
        {
            return new FilterNode(field, this, fieldInfo);
        }

        private static FilterSelectorViewModel CreateSample()
        {
            NewField.CreateSamples(out var primaryDataSource, out var fields, out var filters);

            var vm = new FilterSelectorViewModel(null, null, false);
            vm.PrimaryDataSource = primaryDataSource;
            vm.Connection = ServiceViewModel.CreateSample(DataPlatform.Ax2012, @"AX2012");
            vm.State = new ApplicationState();

            IEnumerable<FilterNode> nodes = filters.Select(info =>
            {
                FilterNode filterNode = new FilterNode(vm)
                {
                    Name = info.Name,
                    Label = info.Label
                };
                return filterNode;
            });

            vm.AllFields.AddRange(nodes);
            vm.AllFields[0].MainTable = new Entity();

            var firstField = vm.AllFields.Last();
            firstField.IsSelected = true;
            vm.SelectedFields.Add(firstField);

            foreach (var node in vm.AllFields.Take(3))
            {
                node.IsAutoReport = true;
                vm.AutoReportFields.Add(node);
            }
            return vm;
        }

        /// <summary>
        /// Case-insensitive substring match on Name or Label over AllFields only. For example,
        /// "cust" matches a field labelled "Customer". Blank or whitespace-only text yields no
        /// results.
        /// </summary>
        private void Search()
        {
            var result = new FilterNode[0] as IEnumerable<FilterNode>;

            if (!String.IsNullOrWhiteSpace(FilterText))
            {
                result = AllFields.Where(node => node.Info.Name.ToUpper().Contains(FilterText.ToUpper())
                                                 || node.Info.Label.ToUpper().Contains(FilterText.ToUpper()));
            }
            SearchResult.Clear();
            SearchResult.AddRange(result);
        }

        /// <summary>
        /// Sets the backing field and raises the change notification without the setter's side
        /// effects, so no search runs and the view state is not changed.
        /// </summary>
        private void SetFilterText(string value)
        {
            Set(() => FilterText, ref _filterText, value);
        }

        private IEnumerable<TableInfo> BuildAddMoreFilters(IList<NewDataSource> dataSources)
        {
            return AddMoreFieldsViewModel.BuildFilters(Atlas, Connection.Name, dataSources);
        }

        /// <summary>
        /// Lets the properties editor open Add Filters focused on the data source of the filter
        /// being edited.
        /// </summary>
        private void OnBrowseFilterTable(NewFilter filter)
        {
            var dataSourceKey = filter.DataSource.Key;
            AddMoreForDataSource(dataSourceKey);
        }

        /// <summary>
        /// Moves editing to the next selected node. For example, while the node at index 2 of 5 is
        /// being edited, Next edits index 3. On the last node it does nothing.
        /// </summary>
        void IFieldPropertiesEditorNavigation.Next()
        {
            var allFields = SelectedFields;
            var node = SelectedFields.FirstOrDefault(f => f.IsEditing);
            if (node != null)
            {
                if (allFields.Last() != node)
                {
                    OnEditProperties(allFields[allFields.IndexOf(node) + 1]);
                }
            }
        }

        /// <summary>
        /// Works on a snapshot list. While index 0 is being edited it does nothing; otherwise it
        /// edits the previous node.
        /// </summary>
        void IFieldPropertiesEditorNavigation.Back()
        {
            var allFields = SelectedFields.ToList();
            var node = allFields.FirstOrDefault(f => f.IsEditing);
            if (node != null)
            {
                if (node != allFields.First())
                {
                    OnEditProperties(allFields[allFields.IndexOf(node) - 1]);
                }
            }
        }

        private CommonViewState _activeViewState;
        public CommonViewState ActiveViewState
        {
            get { return _activeViewState; }
            set { Set(() => ActiveViewState, ref _activeViewState, value); }
        }

        public RelayCommand BeginSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ActiveViewState = CommonViewState.Search;
                });
            }
        }

        /// <summary>
        /// Clears the text through SetFilterText so that Search is not rerun, then empties the
        /// results and returns to the normal view.
        /// </summary>
        public RelayCommand CancelSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SetFilterText(String.Empty);
                    SearchResult.Clear();
                    ActiveViewState = CommonViewState.Normal;
                });
            }
        }

        /// <summary>
        /// The core picker is asked by the node's label. An empty or null pick leaves the existing
        /// criteria unchanged.
        /// </summary>
        public void OnPickFilter(FilterNode filterNode)
        {
            try
            {
                var fieldName = filterNode.Label;
                var pickedRange = Atlas.Core.PickRange(fieldName);
                if (!string.IsNullOrEmpty(pickedRange))
                {
                    filterNode.Info.Criteria = pickedRange;
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage(@"Failed to pick filter value", ex);
            }
        }

        public RelayCommand RemoveAllCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // ToList takes a snapshot because OnRemoveField changes SelectedFields
                        // during the loop. Joined-table nodes exist only in SelectedFields, which
                        // is why both lists are walked.
                        foreach (var node in AllFields.Concat(SelectedFields).ToList())
                        {
                            OnRemoveField(node);
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage(@"Unexpected error when removing all fields", ex);
                    }
                });
            }
        }

        public RelayCommand AddAutoReportFieldsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    AddFields(AutoReportFields);
                });
            }
        }

        public RelayCommand AddAllFieldsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    AddFields(AllFields);
                });
            }
        }

        public RelayCommand AddSearchFieldsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    AddFields(SearchResult);
                });
            }
        }

        /// <summary>
        /// Adds each node through OnAddField, skipping nodes that are already selected. An
        /// exception stops the remaining adds and is shown as a single error.
        /// </summary>
        private void AddFields(IList<FilterNode> fields)
        {
            try
            {
                foreach (var filterNode in fields)
                {
                    OnAddField(filterNode);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage(@"Unexpected error when adding fields", ex);
            }
        }
    }
}
