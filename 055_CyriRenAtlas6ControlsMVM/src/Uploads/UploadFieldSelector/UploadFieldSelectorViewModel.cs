/*
 * Lets the user choose and order the fields of an upload query and edit each field's properties.
 * The constructor loads the primary entity's fields into AllFields through LoadQuery, then mirrors
 * Query.SelectedFields into SelectedFields through LoadSelection. After that, a weak
 * collection-changed handler on Query.SelectedFields reruns LoadSelection whenever the query's
 * field list changes. Add, remove, move and search commands change SelectedFields and the query.
 * Popups for adding fields from related tables and for the field-properties pane go through the
 * callback, which also supplies the Atlas controller that most members need.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.FieldEditors;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.UploadFieldSelector
{
    public class UploadFieldSelectorViewModel : GalaSoft.MvvmLight.ViewModelBase, IAddMoreFieldsCallback, IUploadFieldNodeCallback, IFieldPropertiesEditorNavigation
    {
        /// <summary>
        /// Backing field for FilterText; the getter turns null into an empty string.
        /// </summary>
        private string _filterText;
        private bool _isSnippetTabActive;
        /// <summary>
        /// Backing field for Callback; Atlas is read through it, so a null callback leaves Atlas
        /// null.
        /// </summary>
        private IUploadFieldSelectorCallback _callback;
        /// <summary>
        /// Backing field for ActiveViewState, which switches the view between Normal and Search.
        /// </summary>
        private CommonViewState _activeViewState;

        /// <summary>
        /// One navigation stack reused by every ShowAddMoreFields call; it is cleared before each
        /// push, so it holds at most one add-fields view model.
        /// </summary>
        Navigation AddMoreNavigation { get; set; }

        Navigation IAddMoreFieldsCallback.RootNavigation { get { return AddMoreNavigation; } }


        /// <summary>
        /// Finds the selected node matching the table key and field name; First throws if none
        /// matches, which the add-fields dialog is expected to avoid.
        /// </summary>
        void IAddMoreFieldsCallback.OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
           
            var dsKey = table.Key;
            var fieldName = fieldInfo.Name;
            UploadFieldNode node = SelectedFields.First(x => x.Info.IsEqual(dsKey, fieldName));
            OnRemoveField(node);
        }


        /// <summary>
        /// A field from the primary table reuses its shared node from AllFields so its row in the
        /// full list reflects the selection. A field from any other table gets a new node bound to
        /// that table's data source in the query.
        /// </summary>
        void IAddMoreFieldsCallback.OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            var tableKey = table.Key;

            var selectedDataSource = Query.GetDataSource(tableKey);
            var fieldName = fieldInfo.Name;
            
            UploadFieldNode fieldNode;
            if (tableKey.Equals(PrimaryDataSource.Key))
            {
              // Matches by name only, because every node in AllFields belongs to the primary data
              // source; First throws if the name is absent.
              fieldNode = AllFields.First(n => n.Info.Name.Equals(fieldName));
            }
            else
            {
                fieldNode = CreateFieldNode(fieldInfo.EntityField, new NewField(selectedDataSource, fieldInfo.EntityField));
            }
            OnAddField(fieldNode);
        }


        /// <summary>
        /// Set from the constructor argument only when a template is supplied.
        /// </summary>
        public bool IsNumericOnly { get; set; }

        /// <summary>
        /// Delegates to the add-fields view model's rule for the current template's query.
        /// </summary>
        bool IAddMoreFieldsCallback.IsManualJoinEnabled
        {
            get
            {
                return AddMoreFieldsViewModel.CanManualJoinUpload(Atlas, Template.Query);
            }
        }

        /// <summary>
        /// Created once in the constructor and reused for every field; OnEditProperties swaps its
        /// active editor.
        /// </summary>
        FieldPropertiesEditorViewModel FieldPropertiesEditor { get; set; }

        Navigation FieldPropertiesNavigation { get; set; }

        /// <summary>
        /// Pane-modal dialog wrapping FieldPropertiesNavigation; closing it clears every IsEditing
        /// flag.
        /// </summary>
        ShowDialogParameter FieldPropertiesDialogParameter { get; set; }

        public ObservableCollection<UploadFieldNode> SelectedFields { get; } = new ObservableCollection<UploadFieldNode>();

        public ObservableCollection<UploadFieldNode> SearchResult { get; } = new ObservableCollection<UploadFieldNode>();

        /// <summary>
        /// With a null template, as in the design-time samples, no query is loaded and Query and
        /// NextCallback stay null. The query is loaded only when both a callback and a query exist,
        /// because LoadQuery and LoadSelection read entity metadata through Atlas.
        /// </summary>
        public UploadFieldSelectorViewModel(IUploadFieldSelectorCallback callback, NewUploadQuery uploadQuery, UploadQueryTemplate template, bool numericFieldsOnly, Action nextCallback)
        {
            // Must be set first, since Atlas, State and the field editor below are all read
            // through the callback.
            Callback = callback;
            UploadQuery = uploadQuery;

            AddMoreNavigation = new Navigation();
                
            AllFields = new List<UploadFieldNode>();
            AutoReportFields = new List<UploadFieldNode>();
            ActiveViewState = CommonViewState.Normal;

            Template = template;
            if (Template != null)
            {
                Query = Template.Query;
                NextCallback = nextCallback;
                IsNumericOnly = numericFieldsOnly;

                if (Callback != null && Query != null)
                {
                    State = Atlas.State;
                    // LoadQuery must run before LoadSelection, which depends on PrimaryDataSource,
                    // Connection and PrimaryFieldsLookup set there.
                    LoadQuery();
                    LoadSelection();
                }
            }

            // The Hide and Unhide lambdas read FieldPropertiesDialogParameter when they run, so
            // assigning that property a few lines later is enough.
            FieldPropertiesEditor = new FieldPropertiesEditorViewModel(Atlas)
            {
                BrowseFieldTableAction = OnBrowseFieldTable,
                UnhideAction = () => FieldPropertiesDialogParameter.Unhide(),
                HideAction = () => FieldPropertiesDialogParameter.Hide(),
                Navigation = this
            };

            FieldPropertiesNavigation = new Navigation();
            FieldPropertiesNavigation.Push(FieldPropertiesEditor);
            FieldPropertiesNavigation.SetActive(FieldPropertiesEditor, true);

            FieldPropertiesDialogParameter = ShowDialogParameter.CreatePaneModal(FieldPropertiesNavigation).OnClose(ClearEditingFlags);

        }



        /// <summary>
        /// Rebuilds SelectedFields from Query.SelectedFields in query order. It is also the handler
        /// for every change of that list and runs after a table is deleted. Clearing every
        /// IsSelected flag first leaves only the fields still in the query marked.
        /// </summary>
        private void LoadSelection()
        {
            var selectedFieldNodes = new List<UploadFieldNode>();
            foreach (var node in AllFields)
            {
                node.IsSelected = false;
            }

            foreach (var fieldInfo in Query.SelectedFields)
            {
                UploadFieldNode fieldNode;
                // Primary fields are matched by data source key and reuse the shared node from
                // AllFields, so selecting one here also updates its row in the full list. Fields
                // from joined tables get a fresh node on every reload.
                if (fieldInfo.DataSource.Key.Equals(PrimaryDataSource.Key))
                {
                    if (PrimaryFieldsLookup.ContainsKey(fieldInfo.Name))
                    {
                        fieldNode = PrimaryFieldsLookup[fieldInfo.Name];
                    }
                    else
                    {
                        // A selected primary field that is missing from the entity metadata stops
                        // the reload rather than showing a node without metadata.
                        throw new Exception(string.Format("Selected field {0} not found", fieldInfo.Name));
                    }
                }
                else
                {
                    // Field metadata for a joined table is looked up by the data source name on
                    // the current connection.
                    var fieldMeta = Atlas.EntityByName(Connection.Name, fieldInfo.DataSource.Name).Fields[fieldInfo.Name];
                    fieldNode = CreateFieldNode(fieldMeta, fieldInfo);
                }
                
                fieldNode.IsSelected = true;
                // Copies the query's field settings into the node, so a shared primary node shows
                // the current properties.
                fieldNode.LoadInfo(fieldInfo);
                selectedFieldNodes.Add(fieldNode);
            }

            // The new list is built in full before SelectedFields is replaced, so a throw above
            // leaves the previous selection in place.
            SelectedFields.Clear();
            SelectedFields.AddRange(selectedFieldNodes);

            // Primary nodes that are selected appear in both sequences and get MainTable assigned
            // twice with the same arguments. OnBrowseMainTable reads this value.
            var enabled = SelectedFields.Concat(AllFields);
            foreach (var n in enabled)
            {
                n.MainTable = Atlas.MainTable(Connection.Name, n.Info.DataSource.Name, n.Info.Name);
            }
        }

        /// <summary>
        /// Rebuilds AllFields and the AutoReport list only when the connection name or the primary
        /// data source key differs from the values already loaded. On the first call both are null,
        /// so the check always passes.
        /// </summary>
        private void LoadQuery()
        {
            // The handler is refreshed on every load, before the early return for an unchanged
            // query.
            RegisterQueryChangedHandler();

            var isPrimaryDataSourceChanged = !string.Equals(PrimaryDataSource?.Key, Query.PrimaryDataSource.Key);
            if (!string.Equals(Connection?.Name, Query.Connection.Name) || isPrimaryDataSourceChanged)
            {
                Connection = Query.Connection.Service;
                PrimaryDataSource = Query.PrimaryDataSource;
                PrimaryEntity = Atlas.EntityByName(Connection.Name, PrimaryDataSource.Name);

                foreach (var entityField in PrimaryEntity.Fields.Values)
                {
                    var info = new NewField(PrimaryDataSource, entityField);
                    var node = CreateFieldNode(entityField, info);
                    AllFields.Add(node);
                }

                // ToDictionary throws if the entity has two fields with the same name. This lookup
                // lets LoadSelection and the AutoReport step find nodes by field name.
                PrimaryFieldsLookup = AllFields.ToDictionary(node => node.Info.Name, node => node);
                // Fields in the entity's AutoReport default group are flagged on their shared
                // nodes; names not found among the entity fields are skipped.
                var autoReportFields = PrimaryEntity.GroupFieldsDefault("AutoReport");
                foreach (var autoReportField in autoReportFields)
                {
                    if (PrimaryFieldsLookup.ContainsKey(autoReportField.GetName()))
                    {
                        UploadFieldNode node = PrimaryFieldsLookup[autoReportField.GetName()];
                        AutoReportFields.Add(node);
                        node.IsAutoReport = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes the handler before adding it, so repeated loads never subscribe twice.
        /// CollectionChangedEventManager is a weak event manager, so the query's list does not keep
        /// this view model alive.
        /// </summary>
        private void RegisterQueryChangedHandler()
        {    
            if (Query != null)
            {
                System.Collections.Specialized.CollectionChangedEventManager.RemoveHandler(Query.SelectedFields, OnQueryFieldsChanged);
                System.Collections.Specialized.CollectionChangedEventManager.AddHandler(Query.SelectedFields, OnQueryFieldsChanged);
            }
        }

        private void OnQueryFieldsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            LoadSelection();
        }
        
        /// <summary>
        /// Detaches the query handler so a cleaned-up selector no longer reloads when the query
        /// changes.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (Query != null)
            {
                System.Collections.Specialized.CollectionChangedEventManager.RemoveHandler(Query.SelectedFields, OnQueryFieldsChanged);
            }
        }
        
        public override string ToString()
        {
            // Example output: "FieldSelector (12345): Has callback".
            return $"FieldSelector ({GetHashCode()}): {((Callback != null) ? "Has callback" : "No callback")}";
        }
        
        private Dictionary<string, UploadFieldNode> PrimaryFieldsLookup { get; set; }

        private NewDataSource PrimaryDataSource { get; set; }
        private Entity PrimaryEntity { get; set; }

        public SnippetsLibrarySelectorViewModel SnippetsLibrary { get; set; }

        public List<UploadFieldNode> AutoReportFields { get; set; }
        public List<UploadFieldNode> AllFields { get; set; }
        public ServiceViewModel Connection { get; set; }

        public IUploadFieldSelectorCallback Callback
        {
            get { return _callback; }
            set { Set(() => Callback, ref _callback, value); }
        }

        public NewUploadQuery UploadQuery { get; set; }

        /// <summary>
        /// Each read returns a new command. It can run on the fields tab, or on the snippet tab
        /// once a snippet is chosen. On the snippet tab it imports the snippet instead of moving to
        /// the next step.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        if (IsSnippetTabActive && (SnippetsLibrary.SelectedSnippet != null))
                        {
                            Atlas.ImportSnippet(SnippetsLibrary.SelectedSnippet.SnippetNode.Snippet);
                        }
                        else
                        {
                            NextCallback();
                        }
                    },
                    () => !IsSnippetTabActive || (SnippetsLibrary.SelectedSnippet != null));
            }
        }

        public NewQuery Query { get; set; }
        
        private UploadQueryTemplate Template { get; set; }

        public Action NextCallback { get; set; }

        /// <summary>
        /// Design-time data; any failure is rethrown as a plain Exception whose message holds the
        /// full text of the original, stack trace included.
        /// </summary>
        public static UploadFieldSelectorViewModel SampleNormal
        {
            get
            {
                try
                {
                    return CreateSample();
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        /// <summary>
        /// Same as SampleNormal, but in Search state with the first two sample fields as results.
        /// </summary>
        public static UploadFieldSelectorViewModel SampleSearch
        {
            get
            {
                try
                {
                    var vm = CreateSample();
                    vm.SearchResult.AddRange(vm.AllFields.Take(2));
                    vm.ActiveViewState = CommonViewState.Search;
                    return vm;
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }



        
        /// <summary>
        /// Setting the text runs the search straight away; CancelSearchCommand calls SetFilterText
        /// directly to clear the text without searching.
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
        /// Opens the add-fields dialog on the primary data source with its relations tab shown.
        /// Errors are reported through Atlas instead of escaping the command.
        /// </summary>
        public RelayCommand AddMoreCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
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

        /// <summary>
        /// Used when browsing one table's fields, so the relations tab is not forced open.
        /// </summary>
        private void AddMoreForDataSource(string dataSourceKey)
        {
            ShowAddMoreFields(dataSourceKey, false);
        }

        /// <summary>
        /// Does nothing when the client is not logged on. The dialog gets the tables built from
        /// every data source in the query, and this object serves as its callback for join, add and
        /// remove events.
        /// </summary>
        private void ShowAddMoreFields(string dataSourceKey, bool isShowRelations)
        {
            if (!Atlas.Client.IsLoggedOn()) return;
            var addMoreVm = new AddMoreFieldsViewModel(Connection.Name, Connection.Service.DataPlatform, this, BuildAddMoreFields(Query.DataSources).ToList());
            // A null or empty key leaves the dialog on its default data source.
            if (!string.IsNullOrEmpty(dataSourceKey))
            {
                addMoreVm.NavigateTo(dataSourceKey);
            }
            if (isShowRelations)
            {
                addMoreVm.ActiveDataSourceFieldSelector.ActivateRelationsTab();
            }
            AddMoreNavigation.Clear();
            AddMoreNavigation.Push(addMoreVm);
            AddMoreNavigation.Active = addMoreVm;

            Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(AddMoreNavigation).SetTitle("Add Fields"));
        }

        
        /*
         * When a field is dragged, this gets called.
         * Need to move the row in the UI and also in the query.
         * There's an observer for the selected fields that reloads everything.
         */
        public RelayCommand<DragMoveParameter> MoveCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter>(
                    (move) =>
                    {
                        // The visible list is moved before the query list, because moving the
                        // query list triggers the reload.
                        SelectedFields.Move(move.From, move.To);
                        Query.SelectedFields.Move(move.From, move.To);
                    });
            }
        }

        public bool IsSnippetTabActive
        {
            get { return _isSnippetTabActive; }
            set { Set(() => IsSnippetTabActive, ref _isSnippetTabActive, value); }
        }

        #region IAddMoreFieldsCallback

        /// <summary>
        /// Looks up the parent in the query before adding the table's data source to the query and
        /// to the parent's children. Relation joins below follow the same steps.
        /// </summary>
        void IAddMoreFieldsCallback.OnJoinMainTable(TableInfo mainTable)
        {
            //get parent
            var parentDataSourceKey = mainTable.ParentDataSource.Key;
            var parentDataSource = Query.GetDataSource(parentDataSourceKey);
            
            //create new data source
            var newDataSource = mainTable.Info;

            //add to query
            Query.AddDataSource(newDataSource);

            //link to parent
            parentDataSource.ChildDataSources.Add(newDataSource);
        }

        void IAddMoreFieldsCallback.OnJoinRelation(TableInfo table)
        {
            //get parent
            var parentDataSourceKey = table.ParentDataSource.Key;
            var parentDataSource = Query.GetDataSource(parentDataSourceKey);

            //create new data source
            var newDataSource = table.Info;

            //add to query
            Query.AddDataSource(newDataSource);

            //link to parent
            parentDataSource.ChildDataSources.Add(newDataSource);
        }

        #endregion

        public ApplicationState State { get; set; }

        public IAtlasController Atlas
        {
            get
            {
                if (Callback == null) return null;
                return Callback.Atlas;
            }
        }

        /// <summary>
        /// When a UI field node is added, we need to do three things:
        /// 
        /// 1) Set the IsSelected flag to True on the UI field node.
        /// 2) Add the UI field node to the SelectedFields (which will add to the UI).
        /// 3) Add the data model NewField to the query ie. UploadQuery.AddField().
        /// </summary>
        
        public void OnAddField(UploadFieldNode fieldNode)
        {
            // Nodes already selected are skipped, so adding the same node twice, as
            // AddAllFieldsCommand can do, leaves it listed once.
            if (fieldNode.IsSelected == false)
            {
                fieldNode.IsSelected = true;
                SelectedFields.Add(fieldNode);

                NewField field = fieldNode.Info;
                UploadQuery.AddField(Atlas, Template, field);
            }
        }

        /// <summary>
        /// Does nothing for a node that is not selected. Otherwise it detaches the field from both
        /// the query's selected list and its data source's field list. Removing it from
        /// Query.SelectedFields also reaches LoadSelection through the collection handler.
        /// </summary>
        public void OnRemoveField(UploadFieldNode fieldNode)
        {
            if (fieldNode.IsSelected)
            {
                fieldNode.IsSelected = false;
                SelectedFields.Remove(fieldNode);

                NewField fieldToRemove = fieldNode.Info;
                Query.SelectedFields.Remove(fieldToRemove);
                fieldToRemove.DataSource.Fields.Remove(fieldToRemove);
            }
        }
        
        /// <summary>
        /// Opens the add-fields dialog on the table linked to the node's field. The child data
        /// source key is built from the field's key plus the table's type and name. A matching data
        /// source already in the query is reused, so browsing the same field twice adds no second
        /// join.
        /// </summary>
        void IUploadFieldNodeCallback.OnBrowseMainTable(UploadFieldNode fieldNode)
        {
            try
            {
                var table = fieldNode.MainTable;
                var label = table.GetLabel();
                var name = table.GetName();
                var type = table.DsType;
                var fieldName = fieldNode.Info.Name;
                // The RelatedField attribute of the linked table is passed on as the alias
                // relation of the new main-table data source.
                var aliasRelation = table.Attributes["RelatedField"];

                var fieldDataSource = fieldNode.Info.DataSource;
                var newDataSourceKey = Constants.CreateChildDataSourceKey(Constants.CreateFieldKey(fieldDataSource.Key, fieldNode.Info.Name), type, name);

                var newDataSource = Query.GetDataSource(newDataSourceKey);
                if (newDataSource == null)
                {
                    newDataSource = Query.AddMainTable(fieldDataSource, name, label, type, fieldName, aliasRelation);
                }
                string dataSourceKey = newDataSource.Key;
                AddMoreForDataSource(dataSourceKey);
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Unexpected error when browsing main table fields", e);
            }
        }

        /// <summary>
        /// Keeps IsEditing true on only one node, which the Next and Back navigation below depend
        /// on. A new editor is built for the node's field, and the navigation stack is reset to the
        /// shared editor pane. The popup is shown only if it is not already open, so Next and Back
        /// switch fields inside the open pane.
        /// </summary>
        public void OnEditProperties(UploadFieldNode fieldNode)
        {
            ClearEditingFlags();
            fieldNode.IsEditing = true;

            var editorBuilder = new FieldEditorsBuilder(Atlas);
            var editor = editorBuilder.BuildForUploadWizardField(UploadQuery, Template, fieldNode.Info, 
                FieldPropertiesEditor.OnPick, Callback.ShowPopup, FieldPropertiesNavigation);

            FieldPropertiesEditor.SetActiveEditor(editor, true);

            FieldPropertiesNavigation.Clear();
            FieldPropertiesNavigation.Push(FieldPropertiesEditor);
            FieldPropertiesNavigation.SetActive(FieldPropertiesEditor, true);

            if (FieldPropertiesDialogParameter.IsOpen == false)
            {
                Callback.ShowPopup(FieldPropertiesDialogParameter);
            }
        }

        /// <summary>
        /// The selection is reloaded after the delete so nodes from the removed table disappear;
        /// failures are reported instead of thrown.
        /// </summary>
        public void OnDeleteTable(TableInfo table)
        {
            try
            {
                UploadQuery.DeleteDataSource(Template, table.Info);
                LoadSelection();
            }
            catch (Exception ex)
            {
                Callback.Atlas.ShowErrorMessage("Failed to delete data source", ex);
            }
        }

        private void ClearEditingFlags()
        {
            foreach (var field in SelectedFields)
            {
                field.IsEditing = false;
            }
        }
        
        /// <summary>
        /// Every node gets this object as its callback, which routes browse and edit actions from a
        /// node back here.
        /// </summary>
        private UploadFieldNode CreateFieldNode(EntityField field, NewField fieldInfo)
        {
            return new UploadFieldNode(field, this, fieldInfo);
        }
        
        /// <summary>
        /// Static stuff is all UI sample stuff.
        /// </summary>
        
        private static UploadFieldSelectorViewModel CreateSample()
        {
            var vm = new UploadFieldSelectorViewModel(null, null, null, false, null);

            NewDataSource primaryDs;
            List<NewField> fields;
            NewField.CreateSamples(out primaryDs, out fields);

            vm.PrimaryDataSource = primaryDs;
            vm.Connection = ServiceViewModel.CreateSample(DataPlatform.Ax2012, "AX2012");
            vm.State = new ApplicationState();

            // Select is lazy; AddRange below enumerates it once, so each sample field yields
            // exactly one node.
            var sampleNodes = fields.Select(info =>
                {
                    var node = new UploadFieldNode(vm) { Name = info.Name };
                    info.DataProperties.Aggregation = Aggregation.None;
                    info.DataProperties.SortOrder = SortOrder.None;
                    info.StyleProperties.IsVisible = false;
                    info.DataProperties.DateRounding = DataRoundingType.None;
                    node.LoadInfo(info);
                    return node;
                });
            

            vm.AllFields.AddRange(sampleNodes);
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
        /// Matching is a case-insensitive substring test on the field name or display label. For
        /// example, filter "cust" becomes "CUST" and matches a field named "CustomerId". A null or
        /// whitespace filter gives an empty result rather than all fields.
        /// </summary>
        private void Search()
        {
            IEnumerable<UploadFieldNode> resultNodes = new UploadFieldNode[] {};
            if (!String.IsNullOrWhiteSpace(FilterText))
            {
                resultNodes = AllFields.Where(node => node.Info.Name.ToUpper().Contains(FilterText.ToUpper()) || node.Info.DisplayLabel.ToUpper().Contains(FilterText.ToUpper()));
            }
            SearchResult.Clear();
            SearchResult.AddRange(resultNodes);
        }
        
        private void SetFilterText(string value)
        {
            Set<string>(() => FilterText, ref _filterText, value);
        }

        /// <summary>
        /// Converts the query's data sources into the table list the add-fields dialog shows, using
        /// the current connection.
        /// </summary>
        private IEnumerable<TableInfo> BuildAddMoreFields(IList<NewDataSource> dataSources)
        {
            return AddMoreFieldsViewModel.BuildOutputFields(Atlas, Connection.Name, dataSources);
        }

        /// <summary>
        /// Passed to the field-properties editor so it can open the add-fields dialog on a field's
        /// own table.
        /// </summary>
        private void OnBrowseFieldTable(NewField field)
        {
            try
            {
                AddMoreForDataSource(field.DataSource.Key); 
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Unexpected error when browsing table fields", e);
            }
        }

        /// <summary>
        /// Pane navigation stuff.
        /// </summary>
        
        void IFieldPropertiesEditorNavigation.Next()
        {
            var fields = SelectedFields;
            var activeField = fields.FirstOrDefault(f => f.IsEditing);

            if (activeField != null && fields.Last() != activeField)
            {
                OnEditProperties(fields[fields.IndexOf(activeField) + 1]);
            }
        }

        /// <summary>
        /// Works on a copied list; stays put when the first field is being edited.
        /// </summary>
        void IFieldPropertiesEditorNavigation.Back()
        {
            var fields = SelectedFields.ToList();
            var activeField = fields.FirstOrDefault(f => f.IsEditing);

            if (activeField != null && activeField != fields.First())
            {
                OnEditProperties(fields[fields.IndexOf(activeField) - 1]);
            }
        }

        public CommonViewState ActiveViewState
        {
            get { return _activeViewState; }
            set
            {
                Set(() => ActiveViewState, ref _activeViewState, value);
            }
        }

        /// <summary>
        /// Only switches the view to search mode; results appear once FilterText is set.
        /// </summary>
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
        /// Clears the text, empties the results and returns to the normal view in one step.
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
        /// Opens a new properties pane for the upload query each time, with an editable title.
        /// </summary>
        public RelayCommand ShowPropertiesCommand
        {
            get
            {
                return new RelayCommand(() =>
                     {
                         var vm = new UploadQueryPropertiesViewModel(Atlas, UploadQuery)
                         {
                             IsTitleEditable = true
                         };
                         Callback.ShowPopup(ShowDialogParameter.CreatePaneModal(vm).SetTitle("PROPERTIES"));
                     });
            }
        }

        public RelayCommand RemoveAllCommand
        {
            get { return new RelayCommand(() =>
                {
                    try
                    {
                        // This loop walks the selected fields, so fields from joined tables are
                        // removed too.
                        foreach (var field in SelectedFields.ToList())
                        {
                            OnRemoveField(field);
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when removing all fields", ex);
                    }                                               
                }); }
        }

        /// <summary>
        /// Adds the primary entity's AutoReport fields, skipping any already selected.
        /// </summary>
        public RelayCommand AddAutoReportFieldsCommand
        {
            get
            {
                return new RelayCommand(() => AddFields(AutoReportFields));
            }
        }

        public RelayCommand AddAllFieldsCommand
        {
            get { return new RelayCommand(() => AddFields(AllFields)); }
        }

        public RelayCommand AddSearchFieldsCommand
        {
            get { return new RelayCommand(() => AddFields(SearchResult)); }
        }

        /// <summary>
        /// Fields are added one by one in list order. If one add throws, the rest of the list is
        /// skipped, fields added before it stay selected, and the error is shown through Atlas.
        /// </summary>
        private void AddFields(IList<UploadFieldNode> fields)
        {
            try
            {
                foreach (var node in fields)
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
