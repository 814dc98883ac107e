/*
 * Edits which tables belong to a suggestion's table list for one connection and data platform,
 * keeping a node collection for the UI in step with the underlying list of data source entries.
 * The constructor picks the matching existing list or starts a new one. Search, toggle, import,
 * drag and sort all funnel changes through OnAdd/OnRemove or direct reordering, each marking the
 * view model dirty. Save is only enabled while dirty, and it attaches a new list to the suggestion
 * before persisting. Nodes added in a session are flagged new and unflagged a second after
 * returning to the normal state or finishing an import.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    /// <summary>
    /// Also acts as the callback target for the table nodes it creates, receiving label edits and
    /// add/remove toggles.
    /// </summary>
    public class TableSelectorViewModel : ViewModelBase, ITableNodeCallback, IHelpSource
    {
        #region Declarations & Properties

        public ObservableCollection<SearchTableNode> SearchResult { get; } = new ObservableCollection<SearchTableNode>();

        private string _searchText;
        private CommonViewState _state;
        private ObservableCollection<TableNode> _tableListNodes = new ObservableCollection<TableNode>();
        /// <summary>
        /// Lazily built cache of every entity on the connection, used as the search space.
        /// </summary>
        private List<SearchTableNode> _entityList;
        private bool _isDirty;
        private SortMethod _sortMethod;
        private string _SubtitleText;

        #endregion

        public TableSelectorViewModel(IAtlasController atlas, Suggestion suggestion, string connection, DataPlatform platform, Action onSaveCallback, Navigation navigation, GetEntityByNameDelegate getEntityByName, GetConnectionEntitiesDelegate getConnectionEntities)
        {
            Atlas = atlas;
            Suggestion = suggestion;
            Connection = connection;
            Platform = platform;
            OnSaveCallback = onSaveCallback;
            Navigation = navigation;
            GetEntityByName = getEntityByName;
            GetConnectionEntities = getConnectionEntities;

            // Matches an existing list by connection, case-insensitively with a null connection
            // treated as empty, and by platform; the first match wins.
            TableList = Suggestion.List.FirstOrDefault(list => (list.Connection ?? string.Empty).Equals(connection, StringComparison.InvariantCultureIgnoreCase) && list.DataPlatform.Equals(platform));
            if (TableList == null)
            {
                TableList = new AtlasDataSourceList(Connection, Platform);
                // Tells SaveCommand that this list still has to be added to the suggestion.
                IsNewTableList = true;
            }

            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.SuggestionList.Tables);
                // Nodes are only built with a controller present, so samples created with a null
                // controller start with an empty node list.
                BuildTableListNodes();
            }

            // Reset last so the constructor's own setup does not count as an unsaved change.
            IsDirty = false;
            UpdateSubtitleText();
        }

        #region ITableNodeCallback

        public IAtlasController Atlas { get; set; }

        public void OnLabelChanged(TableNodeBase tableNode)
        {
            IsDirty = true;
        }

        #endregion

        #region Properties & Actions

        private Suggestion Suggestion { get; }
        private string Connection { get; }
        private DataPlatform Platform { get; }

        /// <summary>
        /// Replaces the whole node collection rather than editing it, so a single property change
        /// notifies the view after a sort.
        /// </summary>
        private void BuildTableListNodes()
        {
            ObservableCollection<TableNode> nodeList = new ObservableCollection<TableNode>();
            foreach (DataSourceEntry dataSource in TableList.DataSources)
            {
                TableNode node = CreateTableNode(dataSource);
                if (node != null)
                    nodeList.Add(node);
            }
            TableListNodes = nodeList;
        }

        private TableNode CreateTableNode(DataSourceEntry tableEntry)
        {
            string entityName = tableEntry.Name;
            // An entity the connection no longer knows still gets a node, built as a missing
            // placeholder, so the entry stays visible and removable.
            Entity entity = GetEntityByName(Connection, entityName);
            if (entity == null)
                return TableNode.CreateMissing(tableEntry, this);

            return TableNode.Create(entity, tableEntry, this);
        }

        private bool IsNewTableList { get; }
        private AtlasDataSourceList TableList { get; }

        public ObservableCollection<TableNode> TableListNodes
        {
            get { return _tableListNodes; }
            set { Set(() => TableListNodes, ref _tableListNodes, value); }
        }

        public string SearchText
        {
            get { return _searchText ?? ""; }
            set
            {
                Set(() => SearchText, ref _searchText, value);
                // Every keystroke reruns the search synchronously against the cached entity list.
                DoSearch(SearchText);
            }
        }

        private void DoSearch(string searchText)
        {
            SearchResult.Clear();
            if (string.IsNullOrEmpty(searchText))
            {
                // An empty query clears results and stops without touching the entity list.
                SubtitleText = "RESULT";
                return;
            }

            var search = searchText.ToUpper();

            SubtitleText = $"SEARCHING: '{searchText}' out of {EntityList.Count}...";
            // The query is upper-cased once for IsMatch, and at most the first 50 matches are
            // shown; each is ticked when a node of the same name (case-sensitive) is already in
            // the list.
            SearchTableNode[] result = EntityList.Where(e => e.IsMatch(search)).Take(50).ToArray();
            foreach (SearchTableNode node in result)
            {
                node.IsChecked = (FindTableNode(node.Name) != null);
                SearchResult.Add(node);
            }
            SubtitleText = "RESULT";
        }

        /// <summary>
        /// After a one-second delay, and on the UI scheduler so the node changes happen on the UI
        /// thread, clears the IsNew flag on every node; it needs a non-null controller for the
        /// scheduler.
        /// </summary>
        private void UnmarkNewItems()
        {
            Task.Delay(1000).ContinueWith(t =>
            {
                foreach (TableNode node in TableListNodes)
                {
                    if (node.IsNew)
                        node.IsNew = false;
                }
            },
            CancellationToken.None,
            TaskContinuationOptions.AttachedToParent,
            Atlas.Core.GetUIScheduler());
        }

        public CommonViewState State
        {
            get
            {
                return _state;
            }
            set
            {
                // Reactions run only when the state actually changes, so setting the same state
                // twice does not unmark items or clear results again.
                if (Set(() => State, ref _state, value))
                {
                    switch (value)
                    {
                        case CommonViewState.Normal:
                            // Leaving search unmarks new items after the delay and discards the
                            // search results.
                            UnmarkNewItems();
                            SearchResult.Clear();
                            break;
                        case CommonViewState.Search:
                            break;
                    }
                    UpdateSubtitleText();
                }
            }
        }

        private void UpdateSubtitleText()
        {
            switch (State)
            {
                case CommonViewState.Normal:
                    SubtitleText = "ADDED";
                    break;
                case CommonViewState.Search:
                    SubtitleText = "SEARCH";
                    break;
                default:
                    // Only Normal and Search have subtitles; any other state throws.
                    throw new ArgumentOutOfRangeException(nameof(State), State, null);
            }
        }

        private List<SearchTableNode> EntityList
        {
            // Built once on first use and then cached, so entities added to the connection later
            // are not seen; a missing delegate or a null result yields an empty list.
            get { return _entityList ?? (_entityList = GetConnectionEntities?.Invoke(Connection)?.Select(e => new SearchTableNode(e, this)).ToList() ?? new List<SearchTableNode>()); }
        }

        /// <summary>
        /// Returns true if the table was added and false if a node with that name existed and was
        /// removed, e.g. toggling "CustTable" twice adds then removes it.
        /// </summary>
        public bool OnToggleTable(TableNodeBase tableNode)
        {
            string tableName = tableNode.Name;
            TableNode node = FindTableNode(tableName);
            if (node != null)
            {
                OnRemove(node);
                return false;
            }

            OnAdd(tableNode);
            return true;
        }

        private TableNode FindTableNode(string tableName)
        {
            // Name comparison here is case-sensitive, unlike the case-insensitive lookup in
            // OnRemove.
            return TableListNodes.FirstOrDefault(node => node.Name.Equals(tableName));
        }

        public void OnAdd(TableNodeBase searchNode)
        {
            try
            {
                IsDirty = true;
                // The node's entry is both wrapped in a new table node and appended to the list,
                // so nodes and entries grow together at the end.
                DataSourceEntry entry = searchNode.GenerateEntry();
                TableNode newNode = CreateTableNode(entry);
                newNode.IsNew = true;

                TableListNodes.Add(newNode);
                TableList.AddEntry(entry);

            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to add table", e);
            }
        }

        public void OnRemove(TableNodeBase tableNode)
        {
            try
            {
                IsDirty = true;
                // The node is removed by reference, while the list entry below is found by
                // case-insensitive name, so each side is removed independently.
                TableNode nodeToRemove = TableListNodes.FirstOrDefault(node => node == tableNode);
                if (nodeToRemove != null)
                {
                    TableListNodes.Remove(nodeToRemove);
                }

                DataSourceEntry entryToRemove = TableList.DataSources.Find(ds => ds.Name.Equals(tableNode.Name, StringComparison.InvariantCultureIgnoreCase));
                if (entryToRemove != null)
                {
                    TableList.DataSources.Remove(entryToRemove);
                }
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to remove table", e);
            }
        }

        public RelayCommand SaveCommand => new RelayCommand(() =>
        {
            try
            {
                // The Contains guard keeps repeated saves of a new list from adding it to the
                // suggestion more than once.
                if (IsNewTableList && !Suggestion.List.Contains(TableList))
                    Suggestion.List.Add(TableList);
                Atlas.IO.SaveDataSourceList(Suggestion.Title, TableList);
                IsDirty = false;
                // Runs only after a successful save; a failure leaves the model dirty and shows an
                // error.
                OnSaveCallback.Invoke();
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to save suggestion list", e);
            }
        }, () => IsDirty);

        public Action OnSaveCallback { get; set; }
        private Navigation Navigation { get; }
        private GetEntityByNameDelegate GetEntityByName { get; }
        private GetConnectionEntitiesDelegate GetConnectionEntities { get; }

        public RelayCommand ImportCommand => new RelayCommand(() =>
        {
            try
            {
                FileInfo file = Atlas.View.ShowOpenDialog("Select table list to import", Atlas.IO.GetDialogFilter(typeof(AtlasDataSourceList)));
                if (file != null && file.Exists)
                {
                    var importList = Atlas.IO.LoadDataSourceList(file.FullName);
                    var nextVM = new ImportTablesViewModel(Atlas, TableList, importList, OnImportTables);
                    nextVM.BackCommand = Navigation.PreviousCommand;
                    // Pops back to the active content before pushing the import page, so the
                    // import page sits directly above it and becomes active.
                    Navigation.PopUntilContent(Navigation.Active);
                    Navigation.Push(nextVM);
                    Navigation.Active = nextVM;
                }
            }
            catch (Exception e)
            {
                Atlas.View.ShowErrorMessage("Failed to import", e);
            }
        });

        private void OnImportTables(string title, IEnumerable<ImportTableNode> tables)
        {
            // Returns from the import page first, then adds each chosen entity through the same
            // path as a manual add, marking each new and dirty.
            Navigation.GoBack();
            foreach (var node in tables)
            {
                var tableNode = new SearchTableNode(node.Entity, this);
                OnAdd(tableNode);
            }
            UnmarkNewItems();
        }

        public RelayCommand ExportCommand => new RelayCommand(() =>
        {
            try
            {
                FileInfo file = Atlas.View.ShowSaveDialog("Export list", Atlas.IO.GetDialogFilter(typeof(AtlasDataSourceList)));
                if (file != null)
                {
                    // Any existing file is removed before writing the exported list to that path.
                    if (file.Exists)
                        file.Delete();

                    Atlas.IO.SaveDataSourceList(TableList, file.FullName);
                }
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to export suggestion list", e);
            }
        });

        public RelayCommand<DragMoveParameter> DragMoveCommand => new RelayCommand<DragMoveParameter>(move =>
        {
            try
            {
                // Nodes and entries are moved with the same indices, which keeps their orders
                // matched for later drags.
                TableListNodes.Move(move.From, move.To);
                TableList.DataSources.Move(move.From, move.To);
                IsDirty = true;
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to reorder table", e);
            }
        });

        private bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                Set(() => IsDirty, ref _isDirty, value);
            }
        }

        public RelayCommand BeginSearchCommand => new RelayCommand(() => State = CommonViewState.Search);
        public RelayCommand CancelSearchCommand => new RelayCommand(() => State = CommonViewState.Normal);

        public SortMethod SortMethod
        {
            get
            {
                return _sortMethod;
            }
            set
            {
                Set(() => SortMethod, ref _sortMethod, value);

                switch (value)
                {
                    case SortMethod.Name:
                        // Each sort reorders the underlying entries (OrderBy keeps equal keys in
                        // their current order) and marks the list dirty; the nodes are then
                        // rebuilt from the new order.
                        var ordered = TableList.DataSources.OrderBy(entry => entry.Name).ToList();
                        TableList.DataSources.Clear();
                        TableList.DataSources.AddRange(ordered);
                        IsDirty = true;
                        break;
                    case SortMethod.Label:
                        var orderedLabel = TableList.DataSources.OrderBy(entry => entry.Label).ToList();
                        TableList.DataSources.Clear();
                        TableList.DataSources.AddRange(orderedLabel);
                        IsDirty = true;
                        break;
                    case SortMethod.DateAdded:
                        var orderedDate = TableList.DataSources.OrderBy(entry => entry.DateAdded).ToList();
                        TableList.DataSources.Clear();
                        TableList.DataSources.AddRange(orderedDate);
                        IsDirty = true;
                        break;
                    case SortMethod.Manual:
                        // Manual leaves the order alone but still rebuilds the nodes below.
                        break;
                }

                BuildTableListNodes();
            }
        }

        public HelpViewModel Help { get; set; }

        public string SubtitleText
        {
            get
            {
                return _SubtitleText;
            }
            set
            {
                Set(() => SubtitleText, ref _SubtitleText, value);
            }
        }

        #endregion

        #region UI TestData 

        public static TableSelectorViewModel SampleNormal
        {
            get
            {
                try
                {
                    TableSelectorViewModel model = CreateSample();
                    // Adds the first two sample entities, CustTrans and CustTable, so the normal
                    // view shows populated rows.
                    foreach (var searchTableNode in model.EntityList.Take(2))
                    {
                        model.OnAdd(searchTableNode);
                    }
                    return model;
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        public static TableSelectorViewModel SampleSearch
        {
            get
            {
                try
                {
                    TableSelectorViewModel model = CreateSample();
                    model.State = CommonViewState.Search;
                    model.SearchText = "Cust";
                    return model;
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        public static TableSelectorViewModel SampleEmpty
        {
            get
            {
                try
                {
                    TableSelectorViewModel model = CreateSample();
                    model.State = CommonViewState.Search;
                    model.SearchText = "";
                    return model;
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        private static TableSelectorViewModel CreateSample()
        {
            var lists = new List<AtlasDataSourceList>();
            Suggestion suggestion = new Suggestion("IT & Security", lists);

            var entityLookup = new Dictionary<string, Entity>();
            var tables = new[] { "CustTrans", "CustTable", "CurrencyCode", "LedgerTrans" };
            var labels = new[] { "Customer Transactions", "Customers", "Currency", "Ledger Transactions" };
            // Pairs each table name with the label at the same position to build the entity
            // lookup.
            foreach (var item in tables.Zip(labels, (n, l) => new { name = n, label = l }))
            {
                var ent = new Entity()
                    .SetName(item.name)
                    .SetLabel(item.label);
                entityLookup.Add(item.name, ent);
            }

            // No controller or navigation is given, and the entity delegate indexes the dictionary
            // directly, so a name outside the four sample tables throws.
            return new TableSelectorViewModel(null, suggestion, "localhost", DataPlatform.NAV2013, null, null, (con, tab) => entityLookup[tab], con => entityLookup.Values.ToList());
        }

        #endregion
    }
}
