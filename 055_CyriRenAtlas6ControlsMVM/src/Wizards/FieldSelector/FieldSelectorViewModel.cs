/*
 * Backs the field-selection step of a report wizard, keeping a list of selected field nodes in
 * step with the selected fields of a query. Loading builds one node per field of the query's
 * primary data source, optionally keeping only numeric fields, and marks the nodes in the entity's
 * "AutoReport" group. A handler registered through CollectionChangedEventManager rebuilds the
 * selection each time the query's field list changes. Add, remove and move actions update both the
 * node flags and the query, and the add-fields, field-properties and query-properties dialogs are
 * opened through the callback's ShowPopup. Atlas comes from the callback, so instances built
 * without one skip all loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.FieldEditors;
using CyriRen.Atlas6.Controls.MVM.QueryPropertiesEditor;
using CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using FieldNode = CyriRen.Atlas6.Controls.MVM.Wizards.Common.FieldNode;
using IFieldNodeCallback = CyriRen.Atlas6.Controls.MVM.Wizards.Common.IFieldNodeCallback;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.CompositeField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using AtlasExtensions = CyriRen.Atlas6.Common.Extensions.AtlasExtensions;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector
{
    /// <summary>
    /// The interfaces let three other parts call back into this view model: the add-fields dialog
    /// (adding, removing and joining tables), each FieldNode (add, remove, edit, browse), and the
    /// field properties editor (Next and Back between selected fields).
    /// </summary>
    public class FieldSelectorViewModel : 
        ViewModelBase,
        IAddMoreFieldsCallback,
        IHelpSource,
        IFieldNodeCallback,
        IFieldPropertiesEditorNavigation
    {
        private string _filterText;
        private bool _isSnippetTabActive;
        private bool _isSnippetsSupported;
        private string _nextLabel;
        private IFieldSelectorCallback _callback;
        private CommonViewState _activeViewState;

        /// <summary>
        /// Holds the selected nodes in the same order as Query.SelectedFields, because MoveCommand
        /// moves both lists by index and LoadSelection rebuilds this list in query order.
        /// </summary>
        public ObservableCollection<FieldNode> SelectedFields { get; } = new ObservableCollection<FieldNode>();
        /// <summary>
        /// Filled by Search with the AllFields nodes that match FilterText, and emptied by
        /// CancelSearchCommand.
        /// </summary>
        public ObservableCollection<FieldNode> SearchResult { get; } = new ObservableCollection<FieldNode>();

        /// <summary>
        /// The order of steps matters here: Callback must be set before loading because Atlas is
        /// read from it, and LoadQuery must run before LoadSelection because it builds
        /// PrimaryFieldsLookup.
        /// </summary>
        public FieldSelectorViewModel(
            IFieldSelectorCallback callback,
            NewQuery query,
            bool numericFieldsOnly,
            IList<IQueryProperties> additionalProperties)
        {
            AdditionalProperties = additionalProperties;
            Callback = callback;
            AddMoreNavigation = new Navigation();
            AllFields = new List<FieldNode>();
            AutoReportFields = new List<FieldNode>();
            ActiveViewState = CommonViewState.Normal;
            NextLabel = FieldsNextLabel;
            Query = query;
            IsNumericOnly = numericFieldsOnly;
            // A null callback, as in CreateSample, leaves State, Help, the query handler and all
            // fields unloaded, and the editor below then receives a null Atlas.
            if (Callback != null)
            {
                State = Atlas.State;
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.ReportWizard.Fields);

                LoadQuery();
                LoadSelection();
            }
            // The Hide and Unhide lambdas read FieldPropertiesDialogParameter only when they are
            // invoked, so they still work even though that property is assigned in the next
            // statement.
            FieldPropertiesEditor = new FieldPropertiesEditorViewModel(Atlas)
            {
                BrowseFieldTableAction = OnBrowseFieldTable,
                UnhideAction = () => FieldPropertiesDialogParameter.Unhide(),
                HideAction = () => FieldPropertiesDialogParameter.Hide(),
                Navigation = this
            };
            // Closing the pane clears IsEditing on every selected node, so the editor's Next and
            // Back find no current field until OnEditProperties sets one again.
            FieldPropertiesDialogParameter = ShowDialogParameter.CreatePaneModal(FieldPropertiesEditor)
                .SetTitle("Field Properties").OnClose(ClearEditingFlags);
        }

        private IList<IQueryProperties> AdditionalProperties { get; }
        private Navigation AddMoreNavigation { get; }

        Navigation IAddMoreFieldsCallback.RootNavigation => AddMoreNavigation;

        /// <summary>
        /// The node is matched on data source key and field name; First throws
        /// InvalidOperationException if no selected node matches.
        /// </summary>
        void IAddMoreFieldsCallback.OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
            string dsKey = table.Key;
            string fieldName = fieldInfo.Name;
            FieldNode node = SelectedFields.First(retNode
                => retNode.Info.IsEqual(dsKey, fieldName));
            OnRemoveField(node);
        }

        /// <summary>
        /// A primary-source field reuses its existing AllFields node so its IsSelected flag stays
        /// shared with the list, while a field from any other data source gets a fresh node, which
        /// OnAddField always adds because it starts unselected.
        /// </summary>
        void IAddMoreFieldsCallback.OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            string dsKey = table.Key;
            NewDataSource dataSource = Query.GetDataSource(dsKey);
            string fieldName = fieldInfo.Name;
            FieldNode node;
            if (dsKey.Equals(PrimaryDataSource.Key))
            {
                // Throws if the field was left out of AllFields, for example a non-numeric field
                // when IsNumericOnly is set.
                node = AllFields.First(n => n.Name.Equals(fieldName));
            }
            else
            {
                node = CreateFieldNode(fieldInfo.EntityField, new NewField(dataSource, fieldInfo.EntityField));
            }
            OnAddField(node);
        }

        public bool IsNumericOnly { get; }

        public HelpViewModel Help { get; }

        bool IAddMoreFieldsCallback.IsManualJoinEnabled
        {
            get
            {
                return AddMoreFieldsViewModel.CanManualJoinForQuery(Atlas, Query);
            }
        }

        private FieldPropertiesEditorViewModel FieldPropertiesEditor { get; set; }

        private ShowDialogParameter FieldPropertiesDialogParameter { get; set; }

        /// <summary>
        /// Rebuilds SelectedFields from Query.SelectedFields. Every primary node is cleared first,
        /// then each query field is mapped to a node in query order: the shared lookup node for the
        /// primary source, or a new node built from entity metadata for any other source.
        /// </summary>
        private void LoadSelection ()
        {
            var selection = new List<FieldNode>();
            foreach (var node in AllFields)
            {
                node.IsSelected = false;
            }
            foreach (var fieldInfo in Query.SelectedFields)
            {
                FieldNode node;
                if (fieldInfo.DataSource.Key.Equals(PrimaryDataSource.Key))
                {
                    if (PrimaryFieldsLookup.ContainsKey(fieldInfo.Name))
                    {
                        node = PrimaryFieldsLookup[fieldInfo.Name];
                    }
                    else
                    {
                        // A primary-source field that is missing from the lookup, such as a
                        // non-numeric one when only numeric fields were loaded, aborts the whole
                        // rebuild.
                        throw new Exception(string.Format("Selected field {0} not found", fieldInfo.Name));
                    }
                }
                else
                {
                    EntityField field = Atlas.EntityByName(Connection.Name, fieldInfo.DataSource.Name).Fields[fieldInfo.Name];
                    // Nodes for joined sources are recreated on every rebuild, so flags set on
                    // earlier instances of them are not carried over.
                    node = CreateFieldNode(field, fieldInfo);
                }
                node.IsSelected = true;
                node.LoadInfo(fieldInfo);
                selection.Add(node);
            }
            // Clearing and then refilling raises a reset followed by adds on the observable
            // collection.
            SelectedFields.Clear();
            SelectedFields.AddRange(selection);

            // Selected primary nodes are also in AllFields, so they appear twice here and have
            // their main table resolved twice.
            var nodes = SelectedFields.Concat(AllFields).ToList();
            // Main tables are resolved on a background task, so MainTable may still be unset when
            // the view first shows a node; the first failure ends the loop and leaves the
            // remaining nodes unresolved.
            Task.Run(() =>
            {
                try
                {
                    foreach (FieldNode node in nodes)
                    {
                        node.MainTable = Atlas.MainTable(Connection.Name, node.Info.DataSource.Name, node.Name);
                    }
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage(string.Format("Failed to retrieve main table for '{0}'", ex));
                }
            });
        }

        /// <summary>
        /// Loads the primary entity's fields only when the connection or the primary data source
        /// key differs from what was loaded before. On the first call Connection and
        /// PrimaryDataSource are null, so both tests succeed and loading runs.
        /// </summary>
        private void LoadQuery ()
        {
            // The handler is registered before the fields are loaded, so changes to the query's
            // field list trigger LoadSelection from then on.
            RegisterQueryChangedHandler();
            var isConnectionChanged = !string.Equals(PrimaryDataSource?.Key, Query.PrimaryDataSource.Key);
            if (Connection?.EqualsConnection(Query.Connection.Name) != true | isConnectionChanged)
            {
                Connection = Query.Connection.Service;
                PrimaryDataSource = Query.PrimaryDataSource;
                PrimaryEntity = Atlas.EntityByName(Connection.Name, PrimaryDataSource.Name);
                if (PrimaryEntity != null)
                {
                    foreach (EntityField entityField in PrimaryEntity.Fields.Values)
                    {
                        if (IsNumericOnly)
                        {
                            var fieldType = AtlasExtensions.GetFieldType(entityField);
                            if (!TypeUtil.IsNumeric(fieldType))
                            {
                                continue;
                            }
                        }
                        var fieldInfo = new NewField(PrimaryDataSource, entityField);
                        var node = CreateFieldNode(entityField, fieldInfo);
                        AllFields.Add(node);
                    }
                    // ToDictionary throws ArgumentException if two loaded fields share a name; the
                    // lookup holds only the nodes that passed the numeric filter.
                    PrimaryFieldsLookup = AllFields.ToDictionary(node => node.Name);
                    
                    foreach (EntityField entityField in PrimaryEntity.GroupFieldsDefault("AutoReport"))
                    {
                        // AutoReport fields that the numeric filter dropped are skipped, so
                        // AutoReportFields is always a subset of AllFields.
                        if (!PrimaryFieldsLookup.ContainsKey(entityField.GetName()))
                        {
                            continue;
                        }
                        FieldNode node = PrimaryFieldsLookup[entityField.GetName()];
                        AutoReportFields.Add(node);
                        node.IsAutoReport = true;
                    }
                }
            }
        }

        /// <summary>
        /// Removing before adding keeps the handler from being attached twice if this runs again on
        /// the same query.
        /// </summary>
        private void RegisterQueryChangedHandler()
        {
            if (Query != null)
            {
                CollectionChangedEventManager.RemoveHandler(Query.SelectedFields, OnQueryFieldsChanged);
                CollectionChangedEventManager.AddHandler(Query.SelectedFields, OnQueryFieldsChanged);
            }
        }

        /// <summary>
        /// Every kind of change, whether add, remove, move or reset, rebuilds the whole selection
        /// rather than applying the single change.
        /// </summary>
        private void OnQueryFieldsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            LoadSelection();
        }

        /// <summary>
        /// Detaches the query handler so the query's field list no longer drives this view model.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (Query != null)
            {
                CollectionChangedEventManager.RemoveHandler(Query.SelectedFields, OnQueryFieldsChanged);
            }
        }

        public override string ToString()
        {
            return string.Format("FieldSelector ({0}): {1}", GetHashCode(),
                Callback != null ? "Has callback" : "No callback");
        }

        private string FieldsNextLabel => AtlasLabel.Instance.Next;
        /// <summary>
        /// Maps a field name to its primary-source node; it is null until LoadQuery finds a primary
        /// entity.
        /// </summary>
        private Dictionary<string, FieldNode> PrimaryFieldsLookup { get; set; }
        private NewDataSource PrimaryDataSource { get; set; }
        private Entity PrimaryEntity { get; set; }
        public SnippetsLibrarySelectorViewModel SnippetsLibrary { get; set; }
        public List<FieldNode> AutoReportFields { get; set; }
        public List<FieldNode> AllFields { get; set; }

        public ServiceViewModel Connection { get; set; }

        public IFieldSelectorCallback Callback
        {
            get { return _callback; }
            set { Set(() => Callback, ref _callback, value); }
        }

        /// <summary>
        /// A new command is built on every read, so each binding gets its own instance over the
        /// same Execute and CanExecute methods.
        /// </summary>
        public RelayCommand NextCommand
        {
            get { return new RelayCommand(NextExecute, NextCanExecute); }
        }

        /// <summary>
        /// Used as NextLabel while the snippets tab is active.
        /// </summary>
        public string SnippetsTabNextLabel { get; set; }

        public string NextLabel
        {
            get { return _nextLabel; }
            set { Set(() => NextLabel, ref _nextLabel, value); }
        }

        /// <summary>
        /// Next loads the chosen snippet when snippets are supported and their tab is active; in
        /// every other case it moves the wizard on through the callback. Any failure is shown as an
        /// error message instead of being thrown.
        /// </summary>
        private void NextExecute()
        {
            try
            {
                if (IsSnippetsSupported)
                {
                    if (IsSnippetTabActive)
                    {
                        if (SnippetsLibrary.LoadSnippetCommand.CanExecute(null))
                        {
                            SnippetsLibrary.LoadSnippetCommand.Execute(null);
                        }
                    }
                    else
                    {
                        FieldsNextExecute();
                    }
                }
                else
                {
                    FieldsNextExecute();
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Unexpected error when going Next", ex);
            }
        }

        /// <summary>
        /// Mirrors the routing in NextExecute, and falls back to the fields step when there is no
        /// snippets library.
        /// </summary>
        private bool NextCanExecute()
        {
            if (IsSnippetsSupported)
            {
                if (IsSnippetTabActive && SnippetsLibrary != null)
                {
                    return SnippetsLibrary.LoadSnippetCommand.CanExecute(null);
                }
                return FieldsNextCanExecute();
            }
            return FieldsNextCanExecute();
        }

        /// <summary>
        /// The fields step never blocks Next, even when no field is selected.
        /// </summary>
        bool FieldsNextCanExecute()
        {
            return true;
        }

        private void FieldsNextExecute()
        {
            Callback.OnNext();
        }

        private NewQuery Query { get; set; }

        /// <summary>
        /// Sample instance with no callback or query; any failure is rethrown as a new Exception
        /// whose message is the full text of the original, including its stack trace.
        /// </summary>
        public static FieldSelectorViewModel SampleNormal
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

        /// <summary>
        /// Same sample with its first two fields shown as search results in the Search view state.
        /// </summary>
        public static FieldSelectorViewModel SampleSearch
        {
            get
            {
                try
                {
                    FieldSelectorViewModel vm = CreateSample();
                    vm.SearchResult.AddRange(vm.AllFields.Take(2));
                    vm.ActiveViewState = CommonViewState.Search;
                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// The getter turns null into an empty string, and each set reruns Search synchronously.
        /// </summary>
        public string FilterText
        {
            get { return _filterText ?? ""; }
            set
            {
                SetFilterText(value);
                Search();
            }
        }

        /// <summary>
        /// Opens the add-fields dialog on the primary data source with its relations tab active.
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
                        Atlas.ShowErrorMessage("Unexpected error when adding more fields", ex);
                    }
                });
            }
        }

        private void AddMoreForDataSource(string dataSourceKey)
        {
            ShowAddMoreFields(dataSourceKey, false);
        }

        /// <summary>
        /// Does nothing unless the client is logged on. It resets the dialog's navigation stack to
        /// a single new view model built from all the query's data sources, moves to the given data
        /// source unless the key is null or empty, and shows the dialog through the callback.
        /// </summary>
        private void ShowAddMoreFields(string dataSourceKey, bool isShowRelationsTab)
        {
            if (Atlas.Client.IsLoggedOn())
            {
                var addMoreVm = new AddMoreFieldsViewModel(
                    Connection.Name,
                    Connection.Service.DataPlatform,
                    this,
                    BuildAddMoreFields(Query.DataSources).ToList());
                if (isShowRelationsTab)
                {
                    addMoreVm.ActiveDataSourceFieldSelector.ActivateRelationsTab();
                }
                AddMoreNavigation.Clear();
                AddMoreNavigation.Push(addMoreVm);
                AddMoreNavigation.Active = addMoreVm;
                if (!string.IsNullOrEmpty(dataSourceKey))
                {
                    addMoreVm.NavigateTo(dataSourceKey);
                }
                Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(AddMoreNavigation).SetTitle("Add Fields"));
            }
        }

        /// <summary>
        /// Applies the same From and To indices to both lists, which relies on them lining up one
        /// to one; moving From 0 To 2 puts the first field third in both. Moving the query's list
        /// also fires the query handler, which rebuilds SelectedFields from the query order.
        /// </summary>
        public RelayCommand<DragMoveParameter> MoveCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter>(move =>
                {
                    SelectedFields.Move(move.From, move.To);
                    Query.SelectedFields.Move(move.From, move.To);
                });
            }
        }

        public bool IsSnippetTabActive
        {
            get { return _isSnippetTabActive; }
            // NextLabel is reset on every set, even when the value does not change.
            set
            {
                Set(() => IsSnippetTabActive, ref _isSnippetTabActive, value);
                if (value)
                {
                    NextLabel = SnippetsTabNextLabel;
                }
                else
                {
                    NextLabel = AtlasLabel.Instance.Next;
                }
            }
        }

        public bool IsSnippetsSupported
        {
            get { return _isSnippetsSupported; }
            set
            {
                Set(() => IsSnippetsSupported, ref _isSnippetsSupported, value);
            }
        }

        /// <summary>
        /// Adds the joined main table to the query and hangs it under its parent data source, found
        /// by the parent's key.
        /// </summary>
        void IAddMoreFieldsCallback.OnJoinMainTable(TableInfo mainTable)
        {
            string parentKey = mainTable.ParentDataSource.Key;
            NewDataSource parentDataSource = Query.GetDataSource(parentKey);
            NewDataSource childDataSource = mainTable.Info;
            Query.AddDataSource(childDataSource);
            parentDataSource.ChildDataSources.Add(childDataSource);
        }

        /// <summary>
        /// Same steps as OnJoinMainTable, applied to a related table chosen in the dialog.
        /// </summary>
        void IAddMoreFieldsCallback.OnJoinRelation(TableInfo table)
        {
            string parentKey = table.ParentDataSource.Key;
            NewDataSource parentDataSource = Query.GetDataSource(parentKey);
            NewDataSource childDataSource = table.Info;
            Query.AddDataSource(childDataSource);
            parentDataSource.ChildDataSources.Add(childDataSource);
        }

        /// <summary>
        /// After the data source is deleted, LoadSelection rebuilds SelectedFields from whatever
        /// fields the query still holds.
        /// </summary>
        void IAddMoreFieldsCallback.OnDeleteTable(TableInfo table)
        {
            Query.DeleteDataSource(table.Info);
            LoadSelection();
        }

        public ApplicationState State { get; set; }

        /// <summary>
        /// Null whenever there is no callback; callers that use it assume that a callback was
        /// supplied.
        /// </summary>
        public IAtlasController Atlas
        {
            get
            {
                if (Callback == null)
                {
                    return null;
                }
                return Callback.Atlas;
            }
        }

        /// <summary>
        /// IsSelected guards against duplicates: a node that is already selected is ignored, so it
        /// is never added twice to SelectedFields or to the query.
        /// </summary>
        public void OnAddField(FieldNode fieldNode)
        {
            if (fieldNode.IsSelected)
            {
                return;
            }
            fieldNode.IsSelected = true;
            SelectedFields.Add(fieldNode);
            NewField field = fieldNode.Info;
            Query.AddField(field);
        }

        /// <summary>
        /// Ignores nodes that are not selected; otherwise it clears the flag and removes the node
        /// from the local list and the field from the query.
        /// </summary>
        public void OnRemoveField(FieldNode fieldNode)
        {
            if (!fieldNode.IsSelected)
            {
                return;
            }
            fieldNode.IsSelected = false;
            SelectedFields.Remove(fieldNode);
            NewField field = fieldNode.Info;
            Query.RemoveField(field);
        }

        /// <summary>
        /// Finds the child data source for this foreign-key field by key, built from the field key,
        /// entity type and entity name, and adds a main-table join only if the query does not
        /// already have one. It then opens the add-fields dialog on that source. If MainTable has
        /// not been resolved yet, the resulting exception is caught and shown.
        /// </summary>
        public void OnBrowseMainTable(FieldNode fieldNode)
        {
            try
            {
                Entity entity = fieldNode.MainTable;
                string entityName = entity.GetName();
                string childEntityLabel = entity.GetLabel();
                DataSourceType childEntityType = entity.DsType;
                string foreignKeyField = fieldNode.Name;
                string relatedField = entity.Attributes["RelatedField"];
                NewDataSource referenceInfo = fieldNode.Info.DataSource;

                string childKey = Constants.CreateChildDataSourceKey(
                    Constants.CreateFieldKey(referenceInfo.Key, fieldNode.Info.Name),
                    childEntityType, entityName);
                NewDataSource dataSource = Query.GetDataSource(childKey);
                if (dataSource == null)
                {
                    dataSource = Query.AddMainTable(
                        referenceInfo,
                        entityName,
                        childEntityLabel,
                        childEntityType,
                        foreignKeyField,
                        relatedField);
                }

                string dataSourceKey = dataSource.Key;
                AddMoreForDataSource(dataSourceKey);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Unexpected error when browsing mail table fields", ex);
            }
        }

        /// <summary>
        /// Marks this node as the only one being edited and builds a composite editor for it. The
        /// editor's callbacks add and remove fields on the query, and add and remove filters on
        /// each filter's own data source.
        /// </summary>
        public void OnEditProperties(FieldNode fieldNode)
        {
            ClearEditingFlags();
            fieldNode.IsEditing = true;
            var builder = new FieldEditorsBuilder(Atlas);

            var fieldCallbacks = new FieldEditorCallbacks(
                field => Query.AddField(field),
                field => Query.RemoveField(field));

            var dataFieldEditorBuilder = new EditFieldEditorBuilder(builder.Atlas, FieldPropertiesEditor, fieldCallbacks);

            var filterCallbacks = new FilterEditorCallbacks(filter => filter.DataSource.AddFilter(filter),
                filter => filter.DataSource.RemoveFilter(filter));

            var filterEditorBuilder = new EditFilterEditorBuilder(builder.Atlas, FieldPropertiesEditor, filterCallbacks);

            CompositeFieldNode fieldEditorNode = builder.BuildForWizardField(
                fieldNode.Info, 
                dataFieldEditorBuilder,
                filterEditorBuilder);

            FieldPropertiesEditor.HideAction = () => FieldPropertiesDialogParameter.Hide();
            FieldPropertiesEditor.UnhideAction = () => FieldPropertiesDialogParameter.Unhide();
            FieldPropertiesEditor.SetActiveEditor(fieldEditorNode, false);

            // If the pane is already open, only the active editor changes, which is how Next and
            // Back move between fields inside one open dialog.
            if (!FieldPropertiesDialogParameter.IsOpen)
            {
                Callback.ShowPopup(FieldPropertiesDialogParameter);
            }
        }

        /// <summary>
        /// Only selected nodes are reset; editing is only started on selected nodes through the
        /// navigation methods.
        /// </summary>
        private void ClearEditingFlags()
        {
            foreach (var node in SelectedFields)
            {
                node.IsEditing = false;
            }
        }

        private FieldNode CreateFieldNode(EntityField field, NewField fieldInfo)
        {
            return new FieldNode(field, this, fieldInfo);
        }

        /// <summary>
        /// Builds a design-time instance: the null callback skips loading, field 1 gets an empty
        /// Entity as its main table, fields 2 and 3 are selected, and fields 1 to 3 are marked
        /// AutoReport.
        /// </summary>
        private static FieldSelectorViewModel CreateSample()
        {
            var vm = new FieldSelectorViewModel(null, null, true, new IQueryProperties[0]);
            NewDataSource primaryDataSource;
            List<NewField> fields;
            NewField.CreateSamples(out primaryDataSource, out fields);
            vm.PrimaryDataSource = primaryDataSource;
            vm.Connection = ServiceViewModel.CreateSample(DataPlatform.Ax2012, "AX2012");
            vm.State = new ApplicationState();
            var nodes = fields.Select(info =>
            {
                var node = new FieldNode(vm)
                {
                    Name = info.Name
                };
                info.DataProperties.Aggregation = Aggregation.Count;
                info.DataProperties.SortOrder = SortOrder.Ascending;
                info.StyleProperties.IsVisible = false;
                info.DataProperties.DateRounding = DataRoundingType.Year;
                node.LoadInfo(info);
                return node;
            });
            vm.AllFields.AddRange(nodes);
            vm.AllFields[0].MainTable = new Entity();
            foreach (var node in vm.AllFields.Skip(1).Take(2))
            {
                node.IsSelected = true;
                vm.SelectedFields.Add(node);
            }
            foreach (var node in vm.AllFields.Take(3))
            {
                node.IsAutoReport = true;
                vm.AutoReportFields.Add(node);
            }
            vm.SnippetsLibrary = SnippetsLibrarySelectorViewModel.SampleNormal;
            return vm;
        }

        /// <summary>
        /// Searches only AllFields, which are primary-source fields, for a case-insensitive
        /// substring of the field name or display label; "cust" matches a name like "CustAccount".
        /// A filter that is empty or only whitespace leaves no results.
        /// </summary>
        private void Search()
        {
            IEnumerable<FieldNode> nodeResult = new FieldNode[0];
            if (!string.IsNullOrWhiteSpace(FilterText))
            {
                nodeResult = AllFields.Where(node
                    => node.Info.Name.ToUpper().Contains(FilterText.ToUpper())
                    || node.Info.DisplayLabel.ToUpper().Contains(FilterText.ToUpper()));
            }
            SearchResult.Clear();
            SearchResult.AddRange(nodeResult);
        }

        /// <summary>
        /// Raises the property change without running Search, which lets CancelSearchCommand clear
        /// the text without searching again.
        /// </summary>
        private void SetFilterText(string value)
        {
            Set(() => FilterText, ref _filterText, value);
        }

        private IEnumerable<TableInfo> BuildAddMoreFields(IList<NewDataSource> dataSources)
        {
            return AddMoreFieldsViewModel.BuildOutputFields(Atlas, Connection.Name, dataSources);
        }

        /// <summary>
        /// Handles the editor's browse action by opening the add-fields dialog on the field's own
        /// data source, and shows any failure as an error message.
        /// </summary>
        private void OnBrowseFieldTable(NewField field)
        {
            try
            {
                AddMoreForDataSource(field.DataSource.Key);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Unexpected error when browsing table fields", ex);
            }
        }

        /// <summary>
        /// Moves editing to the selected field after the one being edited; with three fields and
        /// index 1 being edited, index 2 opens. It does nothing when no field is being edited or
        /// the last one is.
        /// </summary>
        void IFieldPropertiesEditorNavigation.Next()
        {
            var list = SelectedFields;
            var current = SelectedFields.FirstOrDefault(f => f.IsEditing);
            if (current != null && list.Last() != current)
            {
                OnEditProperties(list[list.IndexOf(current) + 1]);
            }
        }

        /// <summary>
        /// Mirror of Next working on a copy of the list: it opens the previous field, and does
        /// nothing on the first field or when no field is being edited.
        /// </summary>
        void IFieldPropertiesEditorNavigation.Back()
        {
            var list = SelectedFields.ToList();
            var current = list.FirstOrDefault(f => f.IsEditing);
            if (current != null && current != list.First())
            {
                OnEditProperties(list[list.IndexOf(current) - 1]);
            }
        }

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
        /// Clears the filter without searching again, empties the results directly and returns to
        /// the normal view.
        /// </summary>
        public RelayCommand CancelSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SetFilterText(string.Empty);
                    SearchResult.Clear();
                    ActiveViewState = CommonViewState.Normal;
                });
            }
        }

        /// <summary>
        /// Opens a query properties pane built for this query together with the extra properties
        /// passed to the constructor.
        /// </summary>
        public RelayCommand ShowQueryPropertiesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        QueryPropertiesEditorContainerViewModel queryPropertiesEditor =
                            QueryPropertiesEditorContainerViewModel.CreateForQuery(Atlas, Query, AdditionalProperties);
                        Callback.ShowPopup(ShowDialogParameter.CreatePaneModal(queryPropertiesEditor).SetTitle("Query Properties"));
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to show query properties", ex);
                    }
                });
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
                        // Iterates over a copy because OnRemoveField removes nodes from
                        // SelectedFields, and changing a collection while enumerating it directly
                        // would throw.
                        foreach (FieldNode node in SelectedFields.ToList())
                        {
                            OnRemoveField(node);
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when removing all fields", ex);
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
        /// Nodes that are already selected are skipped by OnAddField. The first failure stops the
        /// loop and shows an error message, while the fields added before it stay in the query.
        /// </summary>
        private void AddFields(IList<FieldNode> fields)
        {
            try
            {
                foreach (FieldNode node in fields)
                {
                    OnAddField(node);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Unexpected error when adding fields", ex);
            }
        }
    }
}
