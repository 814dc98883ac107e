/*
 * Runs a step-by-step query builder inside a task pane. It starts from one of three entry points:
 * new-item options (NewQuery), new-cache options (NewCacheQuery) or merging into an existing query
 * (Merge). Each entry point resets most shared state and places a fresh QueryPaneWizard on the
 * pane's Navigation stack. Child view models report choices through the callback interfaces this
 * class implements, and each callback fills in the shared NewQuery held in Query and pushes the
 * next page: connections, tables or caches, fields, the optional merge link page, then filters.
 * The filters page's command turns Query, plus QueryProperties or MergeQuery, into a ClientQuery
 * with NewQueryBuilder and hands it to the query-built callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Wizards.CacheSelector;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector;
using CyriRen.Atlas6.Controls.MVM.Wizards.FilterSelector;
using CyriRen.Atlas6.Controls.MVM.Wizards.MergeFields;
using CyriRen.Atlas6.Controls.MVM.Wizards.NewCacheOptions;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector;

namespace CyriRen.Atlas6.Controls.MVM.Wizards
{
    public class QueryWizard : SnippetsLibrary.ISnippetsLibraryManagerCallback, INewOptionsCallback,
        TableSelector.ITableSelectorCallback,
        CacheSelector.ICacheSelectorCallback, FieldSelector.IFieldSelectorCallback, FilterSelector.IFilterSelectorCallback
    {
        #region IQueryFunctions
        /// <summary>
        /// The field selector most recently pushed, kept so it can be cleaned up before
        /// AddFieldsStep replaces it with a new one when the user goes back and picks a data source
        /// again.
        /// </summary>
        private FieldSelector.FieldSelectorViewModel LastFieldsStep { get; set; }
        /// <summary>
        /// Extra properties passed to the field selector and to BuildNewQuery. CreateNewType adds a
        /// NewReportProperties entry for List and Summary. The list is cleared by Merge and
        /// whenever CreateNewType creates a fresh Query, but NewQuery leaves it as it is.
        /// </summary>
        private List<IQueryProperties> QueryProperties { get; } = new List<IQueryProperties>();
        /// <summary>
        /// The filter selector most recently pushed, cleaned up by AddFiltersStep before a
        /// replacement is created.
        /// </summary>
        private FilterSelector.FilterSelectorViewModel LastFilterStep { get; set; }
        #endregion
        /// <summary>
        /// Stores the collaborators and subscribes to every property change on Atlas.State through
        /// the weak PropertyChangedEventManager, with an empty property name meaning all
        /// properties, so the filters page's button label follows the current selection in the
        /// host.
        /// </summary>
        public QueryWizard(IAtlasController atlas, AtlasTaskPane pane, 
            Action<RunQueryParameter> queryBuiltCallback, 
            Action<AtlasSnippet, QueryPresentationType> createQueryFromSnippetCallback)
        {
            Atlas = atlas;
            QueryBuiltCallback = queryBuiltCallback;
            CreateQueryFromSnippetCallback = createQueryFromSnippetCallback;
            Pane = pane;

            PropertyChangedEventManager.AddHandler(Atlas.State, (a, b) =>
            {
                // FiltersWizardPage is null until AddFiltersStep runs and is reset by NewQuery, so
                // state changes before the filters page exists are ignored.
                if (FiltersWizardPage != null)
                {
                    FiltersWizardPage.NextLabel = GetFiltersNextLabel();
                }
            }, string.Empty);
        }

        private AtlasTaskPane Pane { get; set; }
        private Action<RunQueryParameter> QueryBuiltCallback { get; set; }
        private Action<AtlasSnippet, QueryPresentationType> CreateQueryFromSnippetCallback { get; set; }

        /// <summary>
        /// Either New or Merge. It picks the filters button label, the snippets tab label and which
        /// NewQueryBuilder method CompletedCommand calls.
        /// </summary>
        private WizardState State { get; set; }

        /// <summary>
        /// Container of the current run's pages. Every entry point, OnApply and
        /// OnNewCacheOptionsCompleted replace it with a new instance.
        /// </summary>
        private QueryPaneWizard Wizard { get; set; }

        public IAtlasController Atlas { get; set; }

        private Navigation Navigation => Pane.Navigation;

        /// <summary>
        /// Query under construction, shared by every step. After NewQuery it stays null until
        /// OnApply calls CreateNewType.
        /// </summary>
        private NewQuery Query { get; set; }

        #region Merge
        /// <summary>
        /// Clears previous query and merge state, empties the navigation stack and shows the
        /// options page. Query is built later, when the options page calls OnApply. With
        /// isForSnippet set, the options page opens on its snippets tab.
        /// </summary>
        public void NewQuery(bool isForSnippet)
        {
            Query = null;
            MergeQuery = null;
            LinkFields = null;
            FiltersWizardPage = null;

            State = WizardState.New;
            Navigation.Clear();
            Wizard = new QueryPaneWizard();
            Pane.GetTaskPane().Visible = true;

            ShowNewOptions(isForSnippet);
        }

        /// <summary>
        /// Pre-creates Query with the cache name as its title, so the cache options page shows that
        /// name. Unlike NewQuery, it does not clear the navigation stack or FiltersWizardPage.
        /// Completion continues in OnNewCacheOptionsCompleted.
        /// </summary>
        public void NewCacheQuery(string cacheName, Action<ClientQuery> selectedSnippetForNewCacheCallback)
        {
            Query = null;
            MergeQuery = null;
            LinkFields = null;

            State = WizardState.New;
            Query = new NewQuery { Title = cacheName };
            Wizard = new QueryPaneWizard();
            Pane.GetTaskPane().Visible = true;

            ShowNewCacheOptions(selectedSnippetForNewCacheCallback);
        }

        /// <summary>
        /// Loads the existing query as MergeQuery and starts a fresh Query that copies only its
        /// title and type and has an empty relation. Link fields and the merge page are used only
        /// when the source is not a formula.
        /// </summary>
        public void Merge(ClientQuery queryModel)
        {
            Query = null;
            QueryProperties.Clear();
            MergeQuery = null;
            LinkFields = null;

            
            NewClientQuery mergeFrom = NewQueryLoader.Create(Atlas).Load(queryModel);
            MergeQuery = mergeFrom;

            State = WizardState.Merge;
            Wizard = new QueryPaneWizard();
            Navigation.ClearForwardHistory();
            Navigation.Push(Wizard);
            Navigation.Active = Wizard;

            Pane.GetTaskPane().Visible = true;
            Query = new NewQuery();
            QueryProperties.Clear();
            Query.Title = mergeFrom.Title;
            Query.Type = mergeFrom.Type;
            Query.Relation = new NewRelation();
            IsShowMergeFieldsStep = !mergeFrom.IsFormula;
            if (IsShowMergeFieldsStep)
            {
                LinkFields = new List<LinkField>();
                LinkFields.AddRange(mergeFrom.GetLinkFields());
                // The first link field is the initial join source. With no link fields
                // FirstOrDefault yields null, and the join starts without a source field.
                NewFieldJoin join = new NewFieldJoin { SourceField = LinkFields.FirstOrDefault() };
                Query.Relation.FieldJoins.Add(join);
            }
            // Counts the pages this run will push: connections, tables, fields, merge and filters
            // make 5 for a non-formula source. A formula source skips the merge page, leaving 4.
            Wizard.NumSteps = IsShowMergeFieldsStep ? 5 : 4;
            using (new BusyCursor())
            {
                // Back on the first page leaves the wizard through the pane's navigation back
                // command.
                ShowConnections().BackCommand = Navigation.BackCommand;
            }
        }

        private bool IsShowMergeFieldsStep { get; set; }

        private NewClientQuery MergeQuery { get; set; }
        #endregion

        #region New Query Options

        private void ShowNewCacheOptions(Action<ClientQuery> selectedSnippetForNewCacheCallback)
        {
            // On the NewCacheQuery path Query has just been created without a connection, so an
            // empty name is passed here.
            string connectionName = Query.Connection != null ? Query.Connection.Name : string.Empty;
            NewCacheOptionsViewModel newCacheOptions = new NewCacheOptionsViewModel(Atlas, connectionName,
                                                    OnNewCacheOptionsCompleted, selectedSnippetForNewCacheCallback, ShowPopup,
                                                    Atlas.GetAvailableCaches().Select(item => item.CacheName).ToList()
                                                    )
            {
                CacheName = Query != null ? Query.Title : string.Empty,
                BackCommand = Navigation.BackCommand
            };
            Navigation.ClearForwardHistory();
            Navigation.Push(newCacheOptions);
            Navigation.Active = newCacheOptions;
        }

        /// <summary>
        /// The cache options page already supplies the service, so the connection page is skipped.
        /// The run has 3 pages (tables, fields, filters), and the wizard's parent back command
        /// returns to the options page.
        /// </summary>
        private void OnNewCacheOptionsCompleted(string cacheName, ServiceViewModel service)
        {
            CreateNewType(cacheName, NewObjectType.Cache);
            SetConnection(service,false);
            Wizard = new QueryPaneWizard { ParentBackCommand = Navigation.BackCommand };
            Wizard.Items.Clear();
            Wizard.NumSteps = 3;
            Navigation.ClearForwardHistory();
            Navigation.Push(Wizard);
            Navigation.Active = Wizard;
            using (new BusyCursor())
            {
                ShowTables();
            }
        }


        /// <summary>
        /// The options container receives this object as its INewOptionsCallback, so applying an
        /// option reaches OnApply. Its snippet library accepts every snippet (the filter always
        /// returns true) and is restricted only to the reporting snippet types. Tab index 1 is the
        /// snippets tab and 0 the new-item tab.
        /// </summary>
        private void ShowNewOptions(bool isShowSnippets)
        {
            NewOptionsContainerViewModel newClicked = new NewOptionsContainerViewModel(this, LoadSnippet)
            {
            };
            SnippetsLibrary.SnippetsLibrarySelectorViewModel snippetsLibrary = new SnippetsLibrary.SnippetsLibrarySelectorViewModel(Atlas, 
                snippet => true, this, newClicked.LoadSnippet)
            {
                CanBrowseAndLoadSnippet = true
            };
            snippetsLibrary.SupportedSnippetTypes = SnippetsLibrarySelectorViewModel.ReportingTypes;
            snippetsLibrary.LoadSnippets();

            newClicked.SnippetsLibrary = snippetsLibrary;
            newClicked.ActiveTabIndex = isShowSnippets ? 1 : 0;
            Navigation.ClearForwardHistory();
            Navigation.Push(newClicked);
            Navigation.Active = newClicked;
        }

        private void LoadSnippet(AtlasSnippet snippet)
        {
            Atlas.ImportSnippet(snippet);
        }

        /// <summary>
        /// Cache selection is offered only when the query being built is not itself a cache. The
        /// item is returned so callers can override its BackCommand for the first page of a run.
        /// </summary>
        private QueryWizardItem ShowConnections()
        {
            string selectedConnectionName = Query.ConnectionName;
            bool isAllowCacheSelection = Query.Type != QueryPresentationType.Cache;
            ConnectionSelectorViewModel page = new ConnectionSelectorViewModel(this.Atlas, this.OnSelectConnection, this.OnSelectCache, this.GetServices, isAllowCacheSelection, selectedConnectionName);
            var item = new QueryWizardItem(Wizard) { Title = "Data sources", Content = page, BackCommand = Wizard.PreviousItemCommand, NextCommand = page.NextCommand };
            PushWizardStep(item);

            return item;
        }

        /// <summary>
        /// The table page is titled with the connection name and pre-filled with the current
        /// primary data source name, or empty when none is chosen yet.
        /// </summary>
        private void ShowTables()
        {
            string sourceLabel = Query.PrimaryDataSource != null ? Query.PrimaryDataSource.Name : string.Empty;
            TableSelector.DataSourceBuilderViewModel tableSelectorViewModel = new TableSelector.DataSourceBuilderViewModel(this, OnSetDataSource, Query.Connection, sourceLabel);
            
            TableWizardItem item = new TableWizardItem(Wizard) { Title = Query.ConnectionName, Content = tableSelectorViewModel, NextCommand = tableSelectorViewModel.NextCommand, BackCommand = Wizard.PreviousItemCommand };
            PushWizardStep(item);
        }

        private void ShowCaches()
        {
            CacheSelectorViewModel cacheSelectorViewModel = new CacheSelectorViewModel(Atlas, this);
            cacheSelectorViewModel.Initialize();

            QueryWizardItem item = new QueryWizardItem(Wizard) { Title = "Cache", Content = cacheSelectorViewModel, NextCommand = cacheSelectorViewModel.NextCommand, BackCommand = Wizard.PreviousItemCommand};
            PushWizardStep(item);
        }
        /// <summary>
        /// Pushes the fields page, the merge page when merging a non-formula query, and the filters
        /// page. Because each push activates its page, the fields page is re-activated at the end
        /// and the later pages sit ahead of it for Next. A failure is shown to the user rather than
        /// thrown, and pages already pushed stay in place.
        /// </summary>
        private void ShowFieldsFilters()
        {
            try
            {
                FieldWizardItem fieldItem = AddFieldsStep();

                if (IsShowMergeFieldsStep)
                {
                    AddMergeFieldsStep();
                }

                AddFiltersStep();
                Wizard.SetActive(fieldItem, true);
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to load fields and filters", e);
            }
        }

        /// <summary>
        /// Requires Query.PrimaryDataSource to be set, because the snippet filter and the page
        /// title read it. The snippet library lists only snippets that use the current connection
        /// and primary data source. Snippets are loaded only when IsSnippetsSupported allows it,
        /// though the library object is always attached.
        /// </summary>
        private FieldWizardItem AddFieldsStep()
        {
            bool isBalance = Query.Type == QueryPresentationType.Balance;
            if (LastFieldsStep != null)
            {
                LastFieldsStep.Cleanup();
            }
            FieldSelectorViewModel fieldSelectorViewModel = 
                LastFieldsStep = new FieldSelectorViewModel(this, Query, isBalance, QueryProperties)
                {
                    IsSnippetsSupported = IsSnippetsSupported,                    
                };
            
            // The snippets tab button reads as the merge label while merging and "Load" otherwise.
            fieldSelectorViewModel.SnippetsTabNextLabel = State == WizardState.Merge ? CyriRen.Atlas6.Common.PCL.AtlasLabel.Instance.Merge : "Load";

            SnippetsLibrarySelectorViewModel snippetsLibrarySelectorViewModel = new SnippetsLibrary.SnippetsLibrarySelectorViewModel(Atlas, snippet =>
            {
                string connectionName = Query.ConnectionName;
                string dataSourceName = Query.PrimaryDataSource.Name;
                return snippet.UsesDataSource(connectionName, dataSourceName);
            }, this, CreateQueryFromSnippet);

            if (IsSnippetsSupported)
            {
                snippetsLibrarySelectorViewModel.SupportedSnippetTypes = SnippetsLibrarySelectorViewModel.GetSwitchableTypes(Query.Type);
                snippetsLibrarySelectorViewModel.LoadSnippets();
            }
            
            fieldSelectorViewModel.SnippetsLibrary = snippetsLibrarySelectorViewModel;

            FieldWizardItem fieldItem = new FieldWizardItem(Wizard) { Title =  Query.PrimaryDataSource.DisplayLabel, Content = fieldSelectorViewModel, NextCommand = fieldSelectorViewModel.NextCommand, BackCommand = Wizard.PreviousItemCommand};
            PushWizardStep(fieldItem);
            return fieldItem;
        }

        /// <summary>
        /// False only in Merge state when Query exists and reports IsFormula. Every other case
        /// returns true.
        /// </summary>
        private bool IsSnippetsSupported
        {
            get
            {
                if (State == WizardState.Merge)
                {
                    if (Query != null)
                    {
                        return !(Query.IsFormula);
                    }

                    return true;
                }

                return true;
            }
        }

        /// <summary>
        /// The merge page's link builder works on the LinkFields gathered in Merge and on the
        /// shared Query. Its Next simply advances the wizard.
        /// </summary>
        private void AddMergeFieldsStep()
        {
            MergeFieldsViewModel mergeFieldsViewModel = new MergeFieldsViewModel(this.Query, new FieldSelector.LinkBuilderViewModel(Atlas, LinkFields, this.Query))
            {
                NextCommand = Wizard.NextItemCommand
            };

            QueryWizardItem mergeFieldsWizardViewItem = new QueryWizardItem(Wizard)
            {
                Title = "Merge data",
                Content = mergeFieldsViewModel,
                NextCommand = mergeFieldsViewModel.NextCommand,
                BackCommand =  Wizard.PreviousItemCommand
            };

            PushWizardStep(mergeFieldsWizardViewItem);
        }

        /// <summary>
        /// The filter page's Next is CompletedCommand, which finishes the wizard. The page is
        /// stored in FiltersWizardPage so the state handler set up in the constructor can refresh
        /// its label.
        /// </summary>
        private QueryWizardItem AddFiltersStep()
        {
            if (LastFilterStep != null)
            {
                LastFilterStep.Cleanup();
            }
            FilterSelectorViewModel filterSelectorViewModel = LastFilterStep =
                new FilterSelectorViewModel(Query, this, false) {NextCommand = CompletedCommand};
            QueryWizardItem filtersStep = new QueryWizardItem(Wizard)
            {
                Title = "Filters",
                Content = filterSelectorViewModel,
                NextLabel = GetFiltersNextLabel(),
                NextCommandType = WizardNextCommandType.Insert,
                NextCommand = filterSelectorViewModel.NextCommand,
                BackCommand = Wizard.PreviousItemCommand,
            };
            FiltersWizardPage = filtersStep;
            PushWizardStep(filtersStep);

            return filtersStep;
        }

        private QueryWizardItem FiltersWizardPage { get; set; }

        /// <summary>
        /// Worked cases: with no Atlas state the label is "Done". In New state with nothing
        /// selected it is "Insert". Building a Table while a formula query is selected gives
        /// "Replace", and with a non-formula query selected gives "Insert". Building a Balance,
        /// Lookup, report or cache with any query selected gives "Replace". Merge state always
        /// gives "Merge". Any other state falls through to "Done".
        /// </summary>
        private string GetFiltersNextLabel()
        {
            if (Atlas?.State != null)
            {
                switch (State)
                {
                    case WizardState.New:

                        ClientQuery selectedQuery = Atlas.State.QueryInSelection;
                        if (selectedQuery == null)
                        {
                            return "Insert";
                        }
                        if (Query.Type == QueryPresentationType.Unknown || Query.Type == QueryPresentationType.Table)
                        {
                            if (selectedQuery.Presentation is FormulaPresentation)
                            {
                                return "Replace";
                            }
                            else
                            {
                                return "Insert";
                            }
                        }
                        else
                        {
                            return "Replace";
                        }
                    case WizardState.Merge:
                        return "Merge";

                }
            }
            return "Done";
        }

        /// <summary>
        /// Each read creates a new RelayCommand. Execute builds a new or merged query depending on
        /// State and sends it to QueryBuiltCallback as an insert request, showing any failure as an
        /// error. CanExecute is true only when Query exists, server-side validation reports no
        /// problems and insertion is allowed for the query type. Any exception during these checks
        /// counts as false.
        /// </summary>
        private RelayCommand CompletedCommand => new RelayCommand(
                 () =>
                 {
                     try
                     {
                         ClientQuery queryData;
                         NewQueryBuilder bulder = new NewQueryBuilder(Atlas);
                         switch (State)
                         {
                             case WizardState.New:
                                 queryData = bulder.BuildNewQuery(Query, QueryProperties);
                                 break;
                             case WizardState.Merge:
                                 queryData = bulder.BuildMergeQuery(Query, MergeQuery);
                                 break;
                             default:
                                 // This exception is caught just below and reported like any other
                                 // build failure.
                                 throw new ArgumentOutOfRangeException("Unsupported Wizard state: " + State);

                         }
                         QueryBuiltCallback(new RunQueryParameter(queryData).SetInsert());
                     }
                     catch (Exception e)
                     {
                         Atlas.ShowErrorMessage("Failed to build query", e);
                     }

                 },
                 () =>
                 {
                     try
                     {
                         return
                             Query != null &&
                                 !NewQueryValidation.CheckServerQuery(Query, Atlas).Any() &&
                                NewQueryValidation.CheckCanInsert(Atlas,Query.Type);
                     }
                     catch (Exception)
                     {
                         return false;
                     }          
                 });

        /// <summary>
        /// Every step-adding method goes through here: the wizard's forward history is cleared,
        /// then the page is appended and made active.
        /// </summary>
        private void PushWizardStep(QueryWizardItem page)
        {
            Wizard.ClearForwardHistory();
            Wizard.Items.Add(page);
            Wizard.SetActive(page, true);
        }

        /// <summary>
        /// Builds static sample wizards from each page view model's Sample data. They have no link
        /// to Query, Atlas or the pane.
        /// </summary>
        public static SampleBuilder Sample => new SampleBuilder();

        public class SampleBuilder
        {
            /// <summary>
            /// Each read builds a new four-page wizard: data sources, a table page, a field page,
            /// then filters.
            /// </summary>
            public static CyriRen.Atlas6.Controls.MVM.Common.Wizard SampleWizard
            {
               get
                {
                    QueryPaneWizard wizard = new QueryPaneWizard();
                    wizard.Items.AddRange(
                        new []
                        {
                            new QueryWizardItem(wizard)
                            {
                                Title = "Data sources",
                                BackCommand =  new RelayCommand(() =>{}),
                                Content = ConnectionSelectorViewModel.Sample
                            },
                            new QueryWizardItem(wizard)
                            {
                                Title = "AX2012",
                                BackCommand =  new RelayCommand(() =>{}),
                                Content = DataSourceBuilderViewModel.SampleNormal
                            },
                        new FieldWizardItem(wizard)
                        {
                            Title = "Customer Transactions", 
                            BackCommand =  new RelayCommand(() =>{}),
                            Content = FieldSelectorViewModel.SampleNormal
                        },
                            new QueryWizardItem(wizard)
                            {
                                Title = "Filters", 
                                BackCommand =  new RelayCommand(() =>{}),
                                Content = FilterSelectorViewModel.Sample
                            }
                        });
                    return wizard;
                }
            }

            /// <summary>
            /// Reads index 2, the FieldWizardItem, from a freshly built sample wizard on every
            /// access.
            /// </summary>
            public FieldWizardItem FieldSelectorWizard => SampleWizard.Items[2] as FieldWizardItem;
            public TableWizardItem TableSelectorWizard => SampleWizard.Items[1] as TableWizardItem;

            /// <summary>
            /// Builds a fresh sample wizard and activates the page at activeIndex before returning
            /// it. Any failure, such as an index outside 0 to 3, is rethrown as a plain Exception
            /// carrying the original exception's text.
            /// </summary>
            public QueryWizardItem this[int activeIndex]
            {
                get
                {
                    try
                    {
                        var wizard = SampleWizard;

                        var queryWizardItem = wizard.Items[activeIndex];
                        wizard.Active = queryWizardItem;
                        return queryWizardItem as QueryWizardItem;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.ToString());
                    }
                }
            }
        }

        #endregion

        #region NEW
        public string Title { get; private set; }
        public NewObjectType NewType { get; private set; }
        /// <summary>
        /// Called by the options page. For a Field, CreateNewType inserts the field and hides the
        /// pane, so no wizard is started. Other types get a 4-page run (connections, tables,
        /// fields, filters), and Back on its first page returns to the options page.
        /// </summary>
        void INewOptionsCallback.OnApply(string title, NewObjectType newType)
        {
            CreateNewType(title, newType);
            if (newType != NewObjectType.Field)
            {
                Wizard = new QueryPaneWizard();
                Wizard.Items.Clear();
                Wizard.NumSteps = 4;
                Navigation.ClearForwardHistory();
                Navigation.Push(Wizard);
                Navigation.Active = Wizard;
                using (new BusyCursor())
                {
                    ShowConnections().BackCommand = Navigation.PreviousCommand;
                }
            }
        }
        
        /// <summary>
        /// Query is reused only when the previous call chose the same type and Query still exists,
        /// so choosing Table, going back and choosing Table again keeps the earlier connection and
        /// data source with the new title. Choosing Balance after Table starts a fresh Query and
        /// clears QueryProperties. NewQuery sets Query to null, so reuse never carries over from an
        /// earlier run started through it.
        /// </summary>
        public void CreateNewType(string title, NewObjectType newType)
        {
            Title = title;
            bool isSameNewType = NewType == newType;
            NewType = newType;
            
            // Field
            if (newType == NewObjectType.Field)
            {
                Atlas.InsertField(title);
                Pane.GetTaskPane().Visible = false;
                return;
            }

            // Anything else
            if (!isSameNewType || Query == null)
            {
                Query = new NewQuery();
                QueryProperties.Clear();
            }
            Query.Title = title;
            switch (newType)
            {
                case NewObjectType.Balance:
                    Query.Type = QueryPresentationType.Balance;
                    break;
                case NewObjectType.Table:
                    Query.Type = QueryPresentationType.Table;
                    break;
                case NewObjectType.Lookup:
                    Query.Type = QueryPresentationType.Lookup;
                    break;
                case NewObjectType.List:
                    Query.Type = QueryPresentationType.ReportList;
                    QueryProperties.Add(new NewReportProperties());
                    break;
                case NewObjectType.Summary:
                    Query.Type = QueryPresentationType.ReportSummary;
                    QueryProperties.Add(new NewReportProperties());
                    break;
                case NewObjectType.Cache:
                    Query.Type = QueryPresentationType.Cache;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(newType), newType, null);
            }
        }

        #endregion

#region TABLE
        /// <summary>
        /// A connection chosen on the connections page is a non-cache connection, and the next page
        /// is the table list.
        /// </summary>
        private void OnSelectConnection(ServiceViewModel service)
        {
            SetConnection(service,false);
            using (new BusyCursor())
            {
                ShowTables();
            }
        }

        /// <summary>
        /// Replaces the whole connection on Query with one built from the service, then flags
        /// whether it serves caches.
        /// </summary>
        private void SetConnection(ServiceViewModel service, bool isCache)
        {
            Query.Connection = NewDataConnection.Create(service);
            Query.Connection.IsCacheConnection = isCache;
        }

        /// <summary>
        /// Marks the connection as a cache connection and shows the cache list instead of tables.
        /// Load failures are reported, not thrown.
        /// </summary>
        private void OnSelectCache(ServiceViewModel service)
        {
            try
            {
                SetConnection(service, true);
                ShowCaches();
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to load cache wizard step", e);
            }
        }

        private List<ServiceViewModel> GetServices()
        {
            return Atlas.Services;
        }

        /// <summary>
        /// The data source is replaced only when none is set or its Key differs, so picking the
        /// same source again leaves Query's current data source object in place. The fields and
        /// filters pages are rebuilt in both cases.
        /// </summary>
        private void OnSetDataSource(NewDataSource dataSource)
        {
            if (Query.PrimaryDataSource == null || !Query.PrimaryDataSource.Key.Equals(dataSource.Key))
            {
                Query.SetDataSource(dataSource);
            }

            using (new BusyCursor())
            {
                ShowFieldsFilters();
            }
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            Pane.ShowPopup(parameter);
        }

        /// <summary>
        /// Builds a cache-type data source named after the cache. The connection comes from the
        /// data connection of the first server query in the cache's primary master query. Unlike
        /// OnSetDataSource, the data source is always replaced.
        /// </summary>
        public void OnSelectCache(CacheDefinition cache)
        {
            NewDataSource dataSource = new NewDataSource
            {
                DsType = DataSourceType.Cache,
                Name = cache.CacheName,
                SystemLabel = cache.CacheName,
                RefersTo = cache.Cache.RefersTo
            };
            ServiceViewModel connection = Atlas.Services.Find(
                serviceItem =>
                    serviceItem.EqualsConnection(cache.CacheQuery.UnionQuery.PrimaryMasterQuery.ServerQueries[0].DataConnection.Name)) ?? Atlas.Services.FirstOrDefault();
            //find connection used by the cache, fall back to the first one
            Query.Connection = NewDataConnection.Create(connection);
            Query.SetDataSource(dataSource);
            using (new BusyCursor())
            {
                ShowFieldsFilters();
            }
        }
#endregion

        private IList<LinkField> LinkFields { get; set; }
        /// <summary>
        /// Advances only when the wizard's next command can execute, so a call on the last page
        /// does nothing.
        /// </summary>
        void IFieldSelectorCallback.OnNext()
        {
            if (Wizard.NextItemCommand.CanExecute(null))
            {
                Wizard.NextItemCommand.Execute(null);
            }
        }

        /// <summary>
        /// Forwards the snippet together with the current query type to the callback supplied at
        /// construction.
        /// </summary>
        private void CreateQueryFromSnippet(AtlasSnippet snippet)
        {
            CreateQueryFromSnippetCallback(snippet, Query.Type);
        }

        /// <summary>
        /// Explicit interface members that delegate to the public Atlas property and ShowPopup.
        /// </summary>
        IAtlasController IFilterSelectorCallback.Atlas => Atlas;

        void IFilterSelectorCallback.ShowPopup(ShowDialogParameter parameter) => ShowPopup(parameter);
    }
}
