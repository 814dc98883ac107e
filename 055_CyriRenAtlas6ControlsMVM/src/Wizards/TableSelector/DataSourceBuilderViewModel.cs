/*
 * Drives a wizard pane where the user picks a table or a snippet from one connection to become a
 * query data source. The constructor takes Atlas and the connection from its arguments, reloads
 * the user's last used suggestion group from disk, resolves that group's table list for the
 * connection and can preselect a table by name. ActiveViewState switches the shown content between
 * this view model, the all-tables view, search results and a busy indicator. Every change to a
 * list (add, remove, reorder) is written back at once through OnSaveSuggestion. Finishing hands a
 * NewDataSource built from the resolved entity to CompletedCallback, or imports the selected
 * snippet. The nested SampleBuilder and the static Sample properties build filled instances with
 * no callback.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.DataSourceBrowser;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager;

#endregion

namespace CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector
{
    public class DataSourceBuilderViewModel : ViewModelBase
    {
        private bool _isBusy;
        /// <summary>
        /// Set raises change notification. While true, NextCommand and AddSearchTableCommand cannot
        /// execute. It is set during the background table lookup in OnAddSearchTable.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(() => IsBusy, ref _isBusy, value); }
        }


        #region Members

        #region Help

        private HelpViewModel _Help;

        /// <summary>
        /// Help panel model. The constructor assigns it before Connection, because the Connection
        /// setter loads help into this instance and writes its Title.
        /// </summary>
        public HelpViewModel Help
        {
            get { return _Help; }
            set { Set(() => Help, ref _Help, value); }
        }

        #endregion


        //--- ITableSelectorCallback
        private ITableSelectorCallback Callback { get; set; }
        /// <summary>
        /// Receives the NewDataSource once a table resolves to an entity. It is not called when the
        /// entity lookup returns null.
        /// </summary>
        private DataSourceBuilderCallback CompletedCallback { get; set; }

        /// <summary>
        /// Content shown as ActiveView while ActiveViewState is Busy.
        /// </summary>
        public DataSourceBusyMode BusyMode { get; set; }

        public ApplicationState State { get; set; }

        /// <summary>
        /// Table nodes of the current connection within the active suggestion group. Many commands
        /// do nothing, or cannot execute, while it is null.
        /// </summary>
        private DataSourceListNode _activeList;
        /// <summary>
        /// Nodes for every entity of the connection. Only LoadAllEntities fills it, and
        /// DeselectAllTableNodes clears selection here as well as in the active list.
        /// </summary>
        private readonly List<TableNodeViewModel> _allEntities = new List<TableNodeViewModel>();

        private readonly ObservableCollection<SuggestionGroup> _suggestionGroups =
            new ObservableCollection<SuggestionGroup>();

        private SuggestionGroup _activeSuggestion;
        /// <summary>
        /// Re-entrancy guard for OnSelectedTableChanged. Any call made while a selection change is
        /// being applied returns at once.
        /// </summary>
        private bool _isSettingSelection;

        public List<TableNodeViewModel> AllEntities
        {
            get { return _allEntities; }
        }

        public bool IsEntitiesLoaded { get; set; }

        /// <summary>
        /// Clears the list before adding, so repeated calls replace the nodes instead of
        /// duplicating them. Needs Atlas and Connection to be set.
        /// </summary>
        public void LoadAllEntities()
        {
            AllEntities.Clear();
            AllEntities.AddRange(
                Atlas.EntityList(Connection.Name).Select(e => new TableNodeViewModel(this, e)));
            IsEntitiesLoaded = true;
        }

        #endregion

        private object _activeView;
        private DataSourcePaneState _activeViewState;
        private ViewModelBase _selectedItem;
        private ServiceViewModel _connection;


        #region Main
        /// <summary>
        /// Order matters. SearchResult and AllTablesView exist before any view state is set. Atlas
        /// and Help are assigned before Connection, because its setter reads Atlas and writes into
        /// Help. Suggestions load last, since they use both Atlas and Connection. With a null
        /// callback, connection is never read and ActiveList stays null.
        /// </summary>
        public DataSourceBuilderViewModel(ITableSelectorCallback callback, DataSourceBuilderCallback completedCallback,
            NewDataConnection connection, string tableName)
        {
            SearchResult = new SearchResultViewModel(this);
            AllTablesView = new AllTablesView(this);

            BusyMode = new DataSourceBusyMode();

            Callback = callback;
            CompletedCallback = completedCallback;

            if (Callback != null)
            {
                ActiveViewState = DataSourcePaneState.Normal;
                Atlas = Callback.Atlas;

                Help = HelpViewModel.Empty;
                State = Atlas.State;
                Connection = connection.Service;

                LoadLastUsedSuggestions();
            }

            // Preselection uses a case-sensitive name match. It is skipped when no list was
            // loaded, for example when the callback is null.
            if (!string.IsNullOrEmpty(tableName) && ActiveList != null && ActiveList.TableNodes != null)
            {
                var item = ActiveList.TableNodes.FirstOrDefault(node => node.Name.Equals(tableName));
                if (item != null)
                {
                    SelectedItem = item;
                    item.SetIsSelected(true);
                }
            }
        }


        /// <summary>
        /// A null setting becomes an empty title, which then goes through the same title lookup and
        /// first-group fallback as any other title.
        /// </summary>
        private void LoadLastUsedSuggestions()
        {
            var title = Atlas.UserSettings.LastUsedSuggestionList ?? "";
            LoadSuggestions(title);
        }

        /// <summary>
        /// Rereads the list files on every call and rebuilds SuggestionGroups. The group is matched
        /// by title ignoring case, falling back to the first group; First throws when no files
        /// exist. If the resolved list is empty and belongs to the default suggestion, tables are
        /// imported from saved data source lists.
        /// </summary>
        private void LoadSuggestions(string suggestionTitle)
        {
            LoadSuggestionList(Atlas.IO.GetDataSourceListFiles());
            var group = SuggestionGroups.FirstOrDefault(item => item.Title.Equals(suggestionTitle,
                StringComparison.InvariantCultureIgnoreCase)) ?? SuggestionGroups.First();

            LoadSuggestionTables(group);
            if (ActiveList != null && !ActiveList.TableNodes.Any() && ActiveList.Suggestion.IsDefault)
            {
                ImportDataSourceList();
            }
        }

        /// <summary>
        /// Select is lazy, so files are loaded one at a time until the first one that is non-null
        /// and has sources. A name with no entity still gets a node, disabled by AddEntityToList.
        /// The list is saved after each added source.
        /// </summary>
        private void ImportDataSourceList()
        {
            var importData = Atlas.UserSettings.DataSource.GetDataSourceListFilenames(Connection.Name)
                .Select(f => Atlas.IO.LoadDataSourceList(f))
                .FirstOrDefault(ds => ds != null && ds.DataSources.Any());

            if (importData != null)
            {
                foreach (var source in importData.DataSources)
                {
                    var entity = Atlas.EntityByName(Connection.Name, source.Name);
                    AddEntityToList(entity, ActiveList);
                }
            }
        }

        /// <summary>
        /// A null entity yields a disabled node, which NextCommand will not accept. The list is
        /// saved after every single add.
        /// </summary>
        private TableNodeViewModel AddEntityToList(Entity entity, DataSourceListNode list)
        {
            var node = list.AddEntity(this, entity);
            node.IsEnabled = entity != null;
            OnSaveSuggestion(list);
            return node;
        }
        #endregion

        #region List of DatSource

        public DataSourceListNode ActiveList
        {
            get { return _activeList; }
            set { Set(() => ActiveList, ref _activeList, value); }
        }

        /// <summary>
        /// Records the group title as last used and saves user settings, then fetches or creates
        /// this connection's list and refreshes its nodes. RaisePropertyChanged with an empty name
        /// tells bindings that every property may have changed.
        /// </summary>
        private void LoadSuggestionTables(SuggestionGroup suggestion)
        {
            if (suggestion != null)
            {
                ActiveSuggestion = suggestion;
                Atlas.UserSettings.LastUsedSuggestionList = suggestion.Title;
                Atlas.IO.SaveUserSettings(Atlas.UserSettings);
                ActiveList = ActiveSuggestion.GetConnectionTables(Connection.Name);
                if (ActiveList == null)
                {
                    ActiveList = ActiveSuggestion.AddConnectionTableList(Connection.Name,
                        Connection.Service.DataPlatform);
                }
                ActiveList.UpdateNodes(this, Connection.Name, Atlas);
                RaisePropertyChanged(string.Empty);
            }
        }

        public SuggestionGroup ActiveSuggestion
        {
            get { return _activeSuggestion; }
            // ActiveSuggestionSelection returns this same value, so its binding is notified too.
            set
            {
                Set(() => ActiveSuggestion, ref _activeSuggestion, value);
                RaisePropertyChanged(() => ActiveSuggestionSelection);
            }
        }

        public SuggestionGroup ActiveSuggestionSelection
        {
            get { return ActiveSuggestion; }
            // A different group triggers a full reload by title, so ActiveSuggestion ends up as
            // the freshly loaded group with that title, not the passed instance. A null value
            // reloads nothing but still refreshes all bindings.
            set
            {
                if (ActiveSuggestion != value)
                {
                    if (value != null)
                    {
                        LoadSuggestions(value.Title);
                    }
                    RaisePropertyChanged("");
                }
            }
        }

        /// <summary>
        /// Each entry's key becomes the group title and its value the group's list.
        /// </summary>
        private void LoadSuggestionList(DataSourceListCollection files)
        {
            SuggestionGroups.Clear();

            foreach (var file in files)
            {
                var title = file.Key;
                var group = new SuggestionGroup(file.Value) {Title = title};
                SuggestionGroups.Add(group);
            }
        }

        public ObservableCollection<SuggestionGroup> SuggestionGroups
        {
            get { return _suggestionGroups; }
        }

        #endregion

        #region Atlas & Connection
        public IAtlasController Atlas { get; set; }
        public ServiceViewModel Connection
        {
            get { return _connection; }
            // The value is stored even when null. Help is reloaded only when Atlas is already set:
            // the platform's documentation service is passed when present and non-empty, otherwise
            // null. The help title is then set to the connection name.
            set
            {
                _connection = value;

                if (value != null)
                {
                    var platform = value.DataPlatform;
                    var name = value.Name;
                    if (Atlas != null)
                    {
                        var service = Atlas.GetDocumentation()?.GetService(platform.ToString());
                        if (service == null || service.IsEmpty())
                        {
                            HelpViewModelUtility.LoadHelp(Help, Atlas, null);
                        }
                        else
                        {
                            HelpViewModelUtility.LoadHelp(Help, Atlas, service);
                        }
                        Help.Title = name;
                    }
                }
            }
        }
        #endregion

        #region Selected Table

        /// <summary>
        /// Deselection events are ignored, as are disabled nodes. For an enabled, selected node,
        /// every table node and search snippet is cleared and then the node is reselected.
        /// InvalidateRequerySuggested makes NextCommand re-evaluate whether it can execute.
        /// </summary>
        public void OnSelectedTableChanged(TableNodeViewModel node)
        {
            if (_isSettingSelection)
            {
                return;
            }
            _isSettingSelection = true;

            if (node.IsEnabled && node.IsSelected)
            {
                SelectedItem = node;
                DeselectAllTableNodes();

                foreach (var snippet in SearchResult.Snippets)
                {
                    snippet.SetIsSelected(false);
                }

                node.SetIsSelected(true);
                CommandManager.InvalidateRequerySuggested();
            }

            _isSettingSelection = false;
        }

        /// <summary>
        /// Covers the active list and AllEntities together. Nothing is cleared while ActiveList is
        /// null, even if AllEntities holds nodes.
        /// </summary>
        private void DeselectAllTableNodes()
        {
            if (ActiveList != null)
            {
                foreach (var tableNode in ActiveList.TableNodes.Concat(AllEntities))
                {
                    tableNode.SetIsSelected(false);
                }
            }
        }

        #endregion

        #region Set Query DataSource

        /// <summary>
        /// Null nodes are ignored. Failures are shown as an error naming the table instead of being
        /// rethrown.
        /// </summary>
        public void OnSetQueryDataSource(TableNodeViewModel dsNode)
        {
            if (dsNode != null)
            {
                try
                {
                    SetQueryDataSource(dsNode);
                }
                catch (Exception ex)
                {
                    Atlas.View.ShowErrorMessage(string.Format("Failed to set table '{0}'", dsNode.Name), ex);
                }
            }
        }

        #endregion

        #region Select Table Commands

        /// <summary>
        /// Each get builds a new command. Execution saves the active list first, then either
        /// completes with the selected table or imports the selected snippet. CanExecute requires a
        /// selected item, not busy, and the item to be a snippet or an enabled table node.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (!IsBusy)
                    {
                        try
                        {
                            if (ActiveList != null)
                            {
                                OnSaveSuggestion(ActiveList);
                            }

                            var dataSource = SelectedItem as TableNodeViewModel;
                            var snippet = SelectedItem as SnippetNode;
                            if (dataSource != null)
                            {
                                SetQueryDataSource(dataSource);
                            }
                            else if (snippet != null)
                            {
                                Callback.Atlas.ImportSnippet(snippet.Snippet);
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.View.ShowErrorMessage("An error has occurred.", ex);
                        }
                    }
                },
                    () => SelectedItem != null
                          && !IsBusy
                          && (SelectedItem is SnippetNode || SelectedItem is TableNodeViewModel &&
                              ((TableNodeViewModel) SelectedItem).IsEnabled));
            }
        }

        /// <summary>
        /// The entity is looked up again by node name. Label comes from the node while SystemLabel
        /// comes from the entity. If no entity is found, nothing happens and no message is shown.
        /// </summary>
        private void SetQueryDataSource(TableNodeViewModel dsNode)
        {
            var entity = Atlas.EntityByName(Connection.Name, dsNode.Name);
            if (entity != null)
            {
                var dataSource = new NewDataSource
                {
                    Name = entity.GetName(),
                    Label = dsNode.Label,
                    SystemLabel = entity.GetLabel(),
                    DsType = entity.DsType
                };
                CompletedCallback(dataSource);
            }
        }

        #endregion

        #region SuggestionsList Commands

        /// <summary>
        /// Adds to the current list, then returns the pane to its normal view. Errors are shown,
        /// not rethrown.
        /// </summary>
        public void OnAddTableToSuggestions(TableNodeViewModel dataSource)
        {
            try
            {
                var list = ActiveList;
                AddTableToSuggestions(dataSource, list);
                ActiveViewState = DataSourcePaneState.Normal;
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Unexpected exception while adding table to suggestions", ex);
            }
        }

        public object ActiveView
        {
            get { return _activeView; }
            set { Set(() => ActiveView, ref _activeView, value); }
        }

        /// <summary>
        /// The new state is stored before the switch, so an undefined value is kept even though the
        /// switch then throws. For example, SearchResult makes ActiveView the SearchResult model,
        /// and Normal makes it this instance.
        /// </summary>
        public DataSourcePaneState ActiveViewState
        {
            get { return _activeViewState; }
            set
            {
                Set(() => ActiveViewState, ref _activeViewState, value);
                switch (value)
                {
                    case DataSourcePaneState.Normal:
                        ActiveView = this;
                        break;
                    case DataSourcePaneState.AllTables:
                        ActiveView = AllTablesView;
                        break;
                    case DataSourcePaneState.SearchResult:
                        ActiveView = SearchResult;
                        break;
                    case DataSourcePaneState.Busy:
                        ActiveView = BusyMode;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value", value, null);
                }
            }
        }

        /// <summary>
        /// Skips a null list and any name the list already holds, so duplicates are not added. A
        /// newly added node is marked selected.
        /// </summary>
        private void AddTableToSuggestions(TableNodeViewModel dataSource, DataSourceListNode list)
        {
            if (list != null && !list.ContainsTableNode(dataSource.Name))
            {
                var entity = dataSource.Entity;
                AddEntityToList(entity, list).IsSelected = true;
            }
        }

        /// <summary>
        /// Targets a chosen group instead of the active one. The group's list for this connection
        /// is created first when missing.
        /// </summary>
        public void OnAddTableToSuggestion(TableNodeViewModel dataSource, SuggestionGroup suggestion)
        {
            try
            {
                var list = suggestion.GetConnectionTables(Connection.Name);
                if (list == null)
                {
                    list = suggestion.AddConnectionTableList(Connection.Name, Connection.Service.DataPlatform);
                }
                AddTableToSuggestions(dataSource, list);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(
                    string.Format("Unexpected exception while adding table to suggestion '{0}'", suggestion.Title), ex);
            }
        }

        /// <summary>
        /// Looks the entity up by the service's InstanceName rather than the connection Name, and
        /// discards the result.
        /// </summary>
        public void RefreshEntity(TableNodeViewModel dataSource)
        {
            Atlas.Entity(Connection.Service.InstanceName, dataSource.Name, true);
        }

        /// <summary>
        /// Does nothing for a null or disabled table or a missing connection. A found entity opens
        /// a 640 by 480 browse popup; a missing one shows an error instead.
        /// </summary>
        public void OnBrowseTable(TableNodeViewModel table)
        {
            try
            {
                if (Connection != null && table != null && table.IsEnabled)
                {
                    var browserViewModel = new DataSourceBrowserViewModel();
                    var entity = Atlas.EntityByName(Connection.Name, table.Name);
                    if (entity != null)
                    {
                        browserViewModel.BrowseDataSource(Atlas, Connection.Name, entity);
                        var param =
                            ShowDialogParameter.CreateWindow(browserViewModel)
                                .SetTitle("BROWSE TABLE")
                                .SetSize(640, 480)
                                .DockBesidePane(false);
                        Atlas.View.ShowPopup(param);
                    }
                    else
                    {
                        Atlas.ShowErrorMessage(string.Format("Unable to browse '{0}' ({1}): Entity not found",
                            table.Name, Connection.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(string.Format("An error has occurred while browsing ({0})", table.Name), ex);
            }
        }

        /// <summary>
        /// With removeFromAll, the table is removed from this connection's list in every group that
        /// has one; otherwise only from ActiveList. Each affected list is saved after its removal.
        /// </summary>
        public void RemoveTableFromList(TableNodeViewModel tableNode, bool removeFromAll = false)
        {
            if (tableNode != null)
            {
                try
                {
                    List<DataSourceListNode> collection;
                    if (removeFromAll)
                    {
                        collection = new List<DataSourceListNode>();
                        foreach (var item in SuggestionGroups)
                        {
                            var list = item.GetConnectionTables(Connection.Name);
                            if (list != null)
                            {
                                collection.Add(list);
                            }
                        }
                    }
                    else
                    {
                        collection = new List<DataSourceListNode> {ActiveList};
                    }

                    foreach (var list in collection)
                    {
                        list.RemoveTable(tableNode.Name);
                        OnSaveSuggestion(list);
                    }
                }
                catch (Exception ex)
                {
                    Atlas.View.ShowErrorMessage(String.Format("Failed to remove table {0}", tableNode.Name), ex);
                }
            }
        }

        /// <summary>
        /// Saves under the owning group's title. Failures are only shown, so callers carry on as if
        /// the save succeeded.
        /// </summary>
        private void OnSaveSuggestion(DataSourceListNode list)
        {
            try
            {
                Atlas.IO.SaveDataSourceList(list.Suggestion.Title, list.List);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(
                    string.Format("An error occurred while saving the tables list for connection {0}",
                        Connection.Name), ex);
            }
        }

        #endregion

        #region Search Commands

        /// <summary>
        /// Executable only when not busy, with an active list, a connection and a non-empty name.
        /// </summary>
        public RelayCommand<string> AddSearchTableCommand
        {
            get
            {
                return new RelayCommand<string>(OnAddSearchTable,
                    tableName => !IsBusy && ActiveList != null && !string.IsNullOrEmpty(tableName) &&
                                 Connection != null);
            }
        }

        /// <summary>
        /// A name already in the list, matched ignoring case, is just selected. Otherwise the pane
        /// goes busy while the entity is looked up on a worker thread; lookup exceptions become
        /// null and produce a not-found message. The continuation runs on the UI scheduler, so list
        /// changes and view state happen on the UI thread. Its finally block always restores the
        /// Normal view and clears IsBusy. The outer catch covers only the synchronous part.
        /// </summary>
        private void OnAddSearchTable(string tableName)
        {
            SearchResult.SearchText = tableName;
            try
            {
                var tableNode =
                    ActiveList.TableNodes.FirstOrDefault(
                        node => node.Name.Equals(tableName, StringComparison.InvariantCultureIgnoreCase));

                if (tableNode != null)
                {
                    tableNode.IsSelected = true;
                    ActiveViewState = DataSourcePaneState.Normal;
                }
                else
                {
                    IsBusy = true;
                    ActiveViewState = DataSourcePaneState.Busy;

                    Task.Run(
                        () =>
                            {
                                try
                                {
                                    return Atlas.EntityByName(Connection.Name, tableName);
                                }
                                catch
                                {
                                    return null;
                                }
                            })
                        .ContinueWith(t =>
                        {
                            try
                            {
                                var entity = t.Result;
                                if (entity != null)
                                {
                                    AddEntityToList(entity, ActiveList).IsSelected = true;
                                }
                                else
                                {
                                    Atlas.View.ShowInfoMessage(string.Format("'{0}' was not found in {1}", tableName,
                                        Connection.Name));
                                }
                            }
                            catch (Exception ex)
                            {
                                Atlas.View.ShowErrorMessage(string.Format(
                                    "An error occurred while attempting to add '{0}'", tableName), ex);
                            }
                            finally
                            {
                                ActiveViewState = DataSourcePaneState.Normal;
                                IsBusy = false;
                            }
                        }, CancellationToken.None, TaskContinuationOptions.AttachedToParent, Atlas.Core.GetUIScheduler());
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(string.Format("An error occurred while attempting to add '{0}'", tableName),
                    ex);
            }
        }

        #endregion

        #region View

        /// <summary>
        /// Returns the sequence as given, with no reordering.
        /// </summary>
        public IEnumerable<TableNodeViewModel> SortTables(IEnumerable<TableNodeViewModel> tableNodes)
        {
            return tableNodes;
        }

        public SearchResultViewModel SearchResult { get; set; }

        /// <summary>
        /// The list editor opens as a popup, then suggestions are reloaded by the editor's working
        /// suggestion title. A null title matches no group, so the first group is loaded.
        /// </summary>
        public RelayCommand ManageTableListCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var vm = new SuggestionsManagerViewModel(Atlas, Connection.Name, Connection.Service.DataPlatform);
                        var param = ShowDialogParameter.CreateWindow(vm).SetTitle("Manage List")
                            .SetHeight(ShowDialogParameter.Height500)
                            .CloseOnEscape(false);
                        Callback.ShowPopup(param);
                        LoadSuggestions(vm.WorkingSuggestion?.Title);
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Unexpected error when trying to manage table lists", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Compares against the current text, where null reads as empty, so only real changes
        /// search. Non-empty text shows search results; empty or null text runs the search and
        /// returns to the normal view.
        /// </summary>
        public string SearchText
        {
            get { return SearchResult.SearchText ?? ""; }
            set
            {
                if (!SearchText.Equals(value))
                {
                    SearchResult.Search(value);

                    if (!string.IsNullOrEmpty(value))
                    {
                        ActiveViewState = DataSourcePaneState.SearchResult;
                    }
                    else
                    {
                        ActiveViewState = DataSourcePaneState.Normal;
                    }
                }
            }
        }

        /// <summary>
        /// Reorders the active list by the drag's from and to positions, then saves it.
        /// </summary>
        public RelayCommand<DragMoveParameter> DragMoveCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter>((move) =>
                {
                    try
                    {
                        ActiveList.Move(move.From, move.To);
                        OnSaveSuggestion(ActiveList);
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when moving tables", ex);
                    }
                }, move => ActiveList != null);
            }
        }

        /// <summary>
        /// Reloads every entity, rebinds the all-tables view and then switches to it, so the view
        /// never shows stale nodes.
        /// </summary>
        public RelayCommand ShowAllTablesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        LoadAllEntities();
                        AllTablesView.UpdateBindingSource();
                        ActiveViewState = DataSourcePaneState.AllTables;
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to show all tables", ex);
                    }
                });
            }
        }

        public AllTablesView AllTablesView { get; set; }


        /// <summary>
        /// Arguments that are not a ViewModelBase leave SelectedItem null, which disables
        /// NextCommand.
        /// </summary>
        public RelayCommand<object> SetSelectedItemCommand
        {
            get
            {
                return new RelayCommand<object>(obj =>
                {
                    SelectedItem = obj as ViewModelBase;
                });
            }
        }

        public ViewModelBase SelectedItem
        {
            get { return _selectedItem; }
            set { Set(() => SelectedItem, ref _selectedItem, value); }
        }

        /// <summary>
        /// Only switches the view; the search text and results are left as they are.
        /// </summary>
        public RelayCommand BeginSearchCommand
        {
            get { return new RelayCommand(() => { ActiveViewState = DataSourcePaneState.SearchResult; }); }
        }

        /// <summary>
        /// Clears local and server matches but leaves snippets and the search text untouched.
        /// </summary>
        public RelayCommand CancelSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        SearchResult.LocalMatches.Clear();
                        SearchResult.ServerMatches.Clear();
                        ActiveViewState = DataSourcePaneState.Normal;
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when canceling search", ex);
                    }
                });
            }
        }


        /// <summary>
        /// Deselects table nodes only; snippet selection is left to the caller.
        /// </summary>
        public void OnSnippetSelected(SnippetNode snippet)
        {
            SelectedItem = snippet;
            DeselectAllTableNodes();
        }

        #endregion


        #region View Samples

        /// <summary>
        /// Builds design-time instances. Construction receives all nulls, so Atlas stays null, no
        /// files are read, and fields are filled directly.
        /// </summary>
        public class SampleBuilder
        {
            public DataSourceBuilderViewModel CreateSample(bool hasTables = true)
            {
                var vm = new DataSourceBuilderViewModel(null, null, null, null);
                var entityList = new TableSuggestionList("Suggestions")
                {
                    new AtlasDataSourceList("LocalHost", DataPlatform.Ax2012)
                };
                var testGroup = new SuggestionGroup(entityList);

                vm.ActiveSuggestion = testGroup;

                var axList = testGroup.ConnectionList[0];
                // Atlas is null here, so the Connection setter stores the service without loading
                // any help.
                vm.Connection = new ServiceViewModel(new AxService() { InstanceName = "LocalHost" });

                testGroup.ConnectionList.Add(axList);
                vm.ActiveList = axList;
                // Three named nodes are added straight to the list, bypassing AddEntityToList, so
                // nothing is saved.
                if (hasTables)
                {
                    axList.TableNodes.AddRange(new[]
                    {
                        new {name = "CustTrans", label = "Customer transactions"},
                        new {name = "CustTable", label = "Customers"},
                        new {name = "CurrencyTable", label = "Currency"}
                    }.Select(pair => new TableNodeViewModel(vm)
                    {
                        Name = pair.name,
                        Label = pair.label
                    }));
                }

                vm.SuggestionGroups.Add(testGroup);
                vm.SuggestionGroups.Add(new SuggestionGroup(new TableSuggestionList("Marketing Team")));
                vm.SuggestionGroups.Add(new SuggestionGroup(new TableSuggestionList("Sales Team")));
                vm.SuggestionGroups.Add(new SuggestionGroup(new TableSuggestionList("Human Resources")));
                vm.SuggestionGroups.Add(new SuggestionGroup(new TableSuggestionList("Convergence")));

                // Selects the first sample node after all groups are in place.
                if (hasTables)
                {
                    axList.TableNodes[0].IsSelected = true;
                }

                return vm;
            }

            /// <summary>
            /// Starts from the table sample and shows the search view. Each flag adds its own fixed
            /// set of local matches, server matches or snippets.
            /// </summary>
            public DataSourceBuilderViewModel CreateSampleSearch(bool haslocal = true, bool hasserver = true,
                bool hasSnippets = true)
            {
                var vm = CreateSample();
                vm.ActiveViewState = DataSourcePaneState.SearchResult;

                if (haslocal)
                {
                    vm.SearchResult.LocalMatches.Add(new TableNodeViewModel(vm) {Name = "CustTable"});
                    vm.SearchResult.LocalMatches.Add(new TableNodeViewModel(vm) {Name = "CustGroup"});
                }

                if (hasserver)
                {
                    vm.SearchResult.ServerMatches.Add(new TableNodeViewModel(vm) {Name = "CustTrans"});
                    vm.SearchResult.ServerMatches.Add(new TableNodeViewModel(vm) {Name = "CurrencyCode"});
                    vm.SearchResult.ServerMatches.Add(new TableNodeViewModel(vm) {Name = "ProjEmplTrans"});
                }
                if (hasSnippets)
                {
                    vm.SearchResult.Snippets.Add(SnippetNode.CreateSample("Snippet 1",
                        SnippetPresentationType.Balance));
                    vm.SearchResult.Snippets.Add(SnippetNode.CreateSample("Snippet 2",
                        SnippetPresentationType.ReportSummary));
                }

                return vm;
            }

            public DataSourceBuilderViewModel this[int flag]
            {
                get
                {
                    // BitArray reads the int from its least significant bit. Bit 0 is local, bit 1
                    // server and bit 2 snippets. For example, flag 5 (binary 101) gives local
                    // matches and snippets but no server matches.
                    var bits = new BitArray(new[] { flag });
                    var testViewModel = CreateSampleSearch(haslocal: bits[0], hasserver: bits[1], hasSnippets: bits[2]);
                    testViewModel.SearchResult.UpdateViewState();
                    return testViewModel;
                }
            }
        }

        /// <summary>
        /// Shortcut used by the static sample properties below.
        /// </summary>
        private static DataSourceBuilderViewModel CreateSample(bool hasTables = true)
        {
            return new SampleBuilder().CreateSample(hasTables);
        }

        /// <summary>
        /// Any failure is rethrown as a plain Exception whose message includes the full text of the
        /// original exception.
        /// </summary>
        public static DataSourceBuilderViewModel SampleNormal
        {
            get
            {
                try
                {
                    var testViewModel = CreateSample(true);
                    testViewModel.ActiveViewState = DataSourcePaneState.Normal;
                    return testViewModel;
                }
                catch (Exception ex)
                {
                    throw new Exception("Sample failed:\r\n" + ex);
                }
            }
        }

        public static DataSourceBuilderViewModel SampleNoTables
        {
            get
            {
                try
                {
                    return CreateSample(false);
                }
                catch (Exception ex)
                {
                    throw new Exception("Sample failed:\r\n" + ex);
                }
            }
        }

        /// <summary>
        /// A new builder, meant to be indexed with a flag value.
        /// </summary>
        public static SampleBuilder SampleSearch
        {
            get { return new SampleBuilder(); }
        }

        /// <summary>
        /// The all-tables view is filled directly and set as ActiveView without going through
        /// ActiveViewState, which keeps its previous value.
        /// </summary>
        public static DataSourceBuilderViewModel SampleAllTables
        {
            get
            {
                try
                {
                    var vm = CreateSample();
                    var allView = new AllTablesView(vm);
                    allView.BindingSource.AddRange((new[] {"CustTrans", "CustTable", "CurrencyTable", "CustGroup"})
                        .Select(name => new TableNodeViewModel(vm) {Name = name}));
                    vm.AllTablesView = allView;
                    vm.ActiveView = allView;
                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception("Sample failed:\r\n" + ex);
                }
            }
        }

        #endregion

    }
}
