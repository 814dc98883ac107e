/*
 * Coordinates the document add-in: it maps ribbon clicks and host document events (value change,
 * selection change, snippet drop, document open) to handlers that refresh queries, open panes
 * through the active document's navigation object, copy and import snippets, run uploads and
 * manage caches, workspaces, parameters and controls. The constructor builds the ApplicationState,
 * restricts the ribbon, attaches the ribbon handlers and loads user settings. Initialize then
 * reads the client on a background task and loads labels; on the UI scheduler it calls Enable,
 * which loads the licence, initialises IO, loads workspaces and only then attaches the
 * document-event handlers. Event handlers go through CheckEvents, and refreshes, query runs,
 * renames and deletes go through DisableEvents, so the shared IsIgnoreEvents flag keeps the
 * controller's own edits from re-triggering refreshes. Entity metadata lookups are memoised in one
 * dictionary keyed by concatenated connection, table and field names.
 */
namespace CyriRen.Atlas6.Controls.MVM
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    using CyriRen.Atlas6.Client.Shared.Proxy;
    using CyriRen.Atlas6.Common;
    using CyriRen.Atlas6.Common.Extensions;
    using CyriRen.Atlas6.Common.Metadata;
    using CyriRen.Atlas6.Common.PCL;
    using CyriRen.Atlas6.Common.PCL.PresentationLayer;
    using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
    using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
    using CyriRen.Atlas6.Common.PCL.Query;
    using CyriRen.Atlas6.Common.Query;
    using CyriRen.Atlas6.CommonClient;
    using CyriRen.Atlas6.CommonClient.AddIn;
    using CyriRen.Atlas6.CommonClient.AddIn.Common;
    using CyriRen.Atlas6.Contracts;
    using CyriRen.Atlas6.Contracts.Contract;
    using CyriRen.Atlas6.Contracts.Proxy;
    using CyriRen.Atlas6.Controls.MVM.AddInOptions;
    using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;
    using CyriRen.Atlas6.Controls.MVM.Inspectors;
    using CyriRen.Atlas6.Controls.MVM.ManageWorkspaces;
    using CyriRen.Atlas6.Controls.MVM.Panes;
    using CyriRen.Atlas6.Controls.MVM.RefreshLogic;
    using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager;

    /// <summary>
    /// Holds no document data of its own: queries, parameters, projects and batch tasks are read
    /// and written through AtlasAddIn.DocumentQueryManager, and panes through the per-document
    /// ActiveNavigation.
    /// </summary>
    public class AtlasController : IAtlasController
    {
        private readonly IAddInCore _core;
        private readonly IAddInAtlas _atlasAddin;
        private readonly IAddInView _view;
        private readonly IAddInRibbon _ribbon;
        private IAtlasClientService _client;
        private IAtlasIO _io;
        /// <summary>
        /// Backing store for UserSettings; the getter creates default settings on first read, so
        /// this is the only place that can hold null.
        /// </summary>
        private AtlasUserSettings _userSettings;
        /// <summary>
        /// Set on the first Initialize call and never cleared, so AtlasAddIn.OnAtlasInitialized is
        /// raised once even if Initialize runs again.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// True only while LoadUserSettings copies stored flags into State;
        /// OnApplicationStateChanged returns early while it is set, so the values being loaded are
        /// not passed straight back to IO.SaveUserSettings.
        /// </summary>
        private bool IsLoadingUserSettings;
        /// <summary>
        /// Shared by EntityByName, MainTable and Entity. Keys are plain concatenations with no
        /// separator: connection "Sales" and table "Orders" give "SalesOrders", and MainTable
        /// appends the field name, so field "Id" gives "SalesOrdersId".
        /// </summary>
        private readonly Dictionary<string, Entity> _entityCache = new Dictionary<string, Entity>();
        /// <summary>
        /// Invoked on every read of the Client property; nothing here keeps the returned service
        /// between calls.
        /// </summary>
        private Func<IAtlasClientService> _getClient;
        private readonly SnippetDragDropBehaviour _snippetDragState;
        /// <summary>
        /// Filled in place by LoadWorkspaces (Clear then AddRange), so callers holding the list
        /// from Workspaces see the reloaded items.
        /// </summary>
        private readonly List<IWorkspace> _workspaces = new List<IWorkspace>();
        private IWorkspace _currentWorkspace;
        /// <summary>
        /// Matches any character that is not a word character; a match rejects the name in
        /// RenameControl. "Sales_Q1" has no match and is accepted, "Sales-Q1" matches on "-" and is
        /// rejected.
        /// </summary>
        private Regex _invalidContentName = new Regex(@"[^\w\d_]");
        /// <summary>
        /// Becomes true only at the end of Enable, after the document-event handlers are attached;
        /// Disable and Shutdown set it back to false.
        /// </summary>
        private bool _isEnabled;
        
        /// <summary>
        /// Only stores collaborators and prepares the ribbon and settings; no client call is made
        /// here, that waits for Initialize. The fields are assigned first because the steps below
        /// read Ribbon and IO.
        /// </summary>
        public AtlasController(IAddInCore core, IAddInAtlas atlasAddin, 
            IAddInView view, IAddInRibbon ribbon, IAtlasIO io, Func<IAtlasClientService> getClient)
        {
            _getClient = getClient;
            _io = io;
            _snippetDragState = new SnippetDragDropBehaviour(this);
            _ribbon = ribbon;
            _view = view;
            _atlasAddin = atlasAddin;
            _core = core;

            // The change callback is attached before LoadUserSettings runs, which is why
            // LoadUserSettings guards its assignments with IsLoadingUserSettings.
            State = new ApplicationState { OnChanged = OnApplicationStateChanged };
            State.Initialize(AtlasAddIn.HostApplicationType);
            // Restricts the ribbon before any licence is known; LoadLicense reloads the ribbon
            // later and applies this restriction again.
            State.RestrictAddInRibbon(Ribbon);
            // Ribbon handlers are attached once here and removed only in Shutdown, unlike the
            // document-event handlers, which follow Enable and Disable.
            AddRibbonHandlers();
            LoadUserSettings();
        }

        /// <summary>
        /// Copies the two persisted flags from State into UserSettings and saves only when at least
        /// one differed: switching IsShowSystemNames from false to true sets it and saves, while a
        /// change event with both flags unchanged saves nothing. Save failures go to the event log,
        /// not to the user.
        /// </summary>
        private void OnApplicationStateChanged(ApplicationState state)
        {
            if (IsLoadingUserSettings) { return; }

            try
            {
                if (state != null && IO != null && UserSettings != null)
                {
                    // Collects whether any flag changed, so both flags are updated before a single
                    // save call.
                    var isSaveUserSettings = false;
                    if (UserSettings.IsShowSystemNames != state.IsShowSystemNames)
                    {
                        UserSettings.IsShowSystemNames = state.IsShowSystemNames;
                        isSaveUserSettings = true;
                    }
                    if (UserSettings.IsKeepCacheIfExists != state.IsKeepCacheIfExists)
                    {
                        UserSettings.IsKeepCacheIfExists = state.IsKeepCacheIfExists;
                        isSaveUserSettings = true;
                    }
                    if (isSaveUserSettings)
                    {
                        IO.SaveUserSettings(UserSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to save user settings: Application state changed", ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Called only from Enable, after workspaces are loaded. Initialize and Disable call
        /// RemoveCoreHandlers before any Enable, so each handler is attached once per enabled
        /// period.
        /// </summary>
        private void AddCoreHandlers()
        {
            Core.ValueChanged += OnValueChanged;
            Core.SelectionChanged += OnSelectionChanged;
            Core.DropSnippet += OnDropSnippet;
            Core.DocumentOpened += OnDocumentOpened;
        }

        /// <summary>
        /// Must list the same four handlers as AddCoreHandlers; used by Initialize, Disable and
        /// Shutdown.
        /// </summary>
        private void RemoveCoreHandlers()
        {
            Core.ValueChanged -= OnValueChanged;
            Core.SelectionChanged -= OnSelectionChanged;
            Core.DropSnippet -= OnDropSnippet;
            Core.DocumentOpened -= OnDocumentOpened;
        }

        private IAddInRibbon Ribbon
        {
            get { return _ribbon; }
        }

        /// <summary>
        /// New and Snippets share OnShowNewOptions(bool), and DataInspector and FilterInspector
        /// share OnShowDataInspector(bool), differing only in the flag passed. Every handler added
        /// here must also appear in RemoveRibbonHandlers.
        /// </summary>
        private void AddRibbonHandlers()
        {
            Ribbon.New.Clicked += OnShowNewOptions;
            Ribbon.Snippets.Clicked += OnShowSnippet;
            Ribbon.CopySnippet.Clicked += OnCopyReportSnippet;
            Ribbon.PasteSnippet.Clicked += OnPasteReportSnippet;
            Ribbon.OpenSnippet.Clicked += OnOpenSnippet;
            Ribbon.ManageWorkspaces.Clicked += OnManageWorkspaces;
            Ribbon.ManageSnippets.Clicked += OnManageSnippets;
            Ribbon.DataInspector.Clicked += OnShowDataInspector;
            Ribbon.FilterInspector.Clicked += OnShowFilterInspector;
            Ribbon.StyleInspector.Clicked += OnShowStyleInspector;
            Ribbon.Upload.Clicked += OnShowUpload;
            Ribbon.DrillDown.Clicked += OnShowContextPane;
            Ribbon.Refresh.Clicked += OnRefresh;
            Ribbon.RefreshAll.Clicked += OnRefreshAll;
            Ribbon.RefreshSelection.Clicked += OnRefreshSelection;
            Ribbon.Parameters.Clicked += OnShowParameters;
            Ribbon.Navigation.Clicked += OnShowNavigation;
            Ribbon.CacheList.Clicked += OnShowCacheList;
            Ribbon.ValidateConnections.Clicked += OnValidateDocumentConnections;
            Ribbon.EditOptions.Clicked += OnEditOptions;
        }

        /// <summary>
        /// Mirror of AddRibbonHandlers, called from Shutdown after the add-in has been told to shut
        /// down.
        /// </summary>
        private void RemoveRibbonHandlers()
        {
            Ribbon.New.Clicked -= OnShowNewOptions;
            Ribbon.Snippets.Clicked -= OnShowSnippet;
            Ribbon.CopySnippet.Clicked -= OnCopyReportSnippet;
            Ribbon.PasteSnippet.Clicked -= OnPasteReportSnippet;
            Ribbon.OpenSnippet.Clicked -= OnOpenSnippet;
            Ribbon.ManageWorkspaces.Clicked -= OnManageWorkspaces;
            Ribbon.ManageSnippets.Clicked -= OnManageSnippets;
            Ribbon.DataInspector.Clicked -= OnShowDataInspector;
            Ribbon.FilterInspector.Clicked -= OnShowFilterInspector;
            Ribbon.StyleInspector.Clicked -= OnShowStyleInspector;
            Ribbon.Upload.Clicked -= OnShowUpload;
            Ribbon.DrillDown.Clicked -= OnShowContextPane;
            Ribbon.Refresh.Clicked -= OnRefresh;
            Ribbon.RefreshAll.Clicked -= OnRefreshAll;
            Ribbon.RefreshSelection.Clicked -= OnRefreshSelection;
            Ribbon.Parameters.Clicked -= OnShowParameters;
            Ribbon.Navigation.Clicked -= OnShowNavigation;
            Ribbon.CacheList.Clicked -= OnShowCacheList;
            Ribbon.ValidateConnections.Clicked -= OnValidateDocumentConnections;
            Ribbon.EditOptions.Clicked -= OnEditOptions;
        }

        /// <summary>
        /// Forced variant of OnRefresh. Errors collected in the run result are turned into an
        /// exception by RaiseException and shown in one error message. RefreshAll goes through
        /// CheckAndDisableEvents, so while events are being ignored it returns an empty result and
        /// nothing is shown.
        /// </summary>
        private void OnRefreshAll()
        {
            try
            {
                var runResult = RefreshAll(isForceRefresh: true);
                if (runResult.HasErrors)
                {
                    runResult.RaiseException();
                }
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage("Failed to refresh all queries", ex);
            }
        }

        /// <summary>
        /// Unlike RefreshAll, this calls the refresh logic directly, without checking or setting
        /// IsIgnoreEvents.
        /// </summary>
        private void OnRefreshSelection()
        {
            try
            {
                var runResult = GetRefreshLogic().RefreshSelection();
                if (runResult.HasErrors)
                {
                    runResult.RaiseException();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage("Failed to refresh queries at selection", ex);
            }
        }

        /// <summary>
        /// Same as OnRefreshAll but passes isForceRefresh false; the refresh logic decides which
        /// queries that skips.
        /// </summary>
        public void OnRefresh()
        {
            try
            {
                var runResult = RefreshAll(isForceRefresh: false);
                if (runResult.HasErrors)
                {
                    runResult.RaiseException();
                }
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage("Failed to refresh all queries", ex);
            }
        }

        /// <summary>
        /// Reads the snippet that OnCopyReportSnippet stored under the same temporary key. Only the
        /// first ClientQuery in it is used; a snippet with none gives "Unsupported snippet in
        /// clipboard", and no stored snippet gives "Nothing to paste".
        /// </summary>
        private void OnPasteReportSnippet()
        {
            try
            {
                var snippet = IO.GetTempSnippet(AtlasIO.TempSnippetReportKey);
                if (snippet != null)
                {
                    var query = snippet.Queries.OfType<ClientQuery>().FirstOrDefault();
                    if (query != null)
                    {
                        // Opens the inspector on the Data tab in snippet mode, the same option
                        // ImportSnippet uses for imported report queries.
                        var q = new ShowInspectorOption(true, true)
                        {
                            ActiveTab = InspectorTab.Data,
                            IsSnippet = true
                        };
                        ActiveNavigation.ShowInspector(query, q);
                    }
                    else
                    {
                        View.ShowInfoMessage("Unsupported snippet in clipboard");
                    }
                }
                else
                {
                    View.ShowInfoMessage("Nothing to paste");
                }
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage("Failed to paste snippet", ex);
            }
        }

        /// <summary>
        /// Copies only the first query found at the active selection; with no query there nothing
        /// is stored and no message appears.
        /// </summary>
        private void OnCopyReportSnippet()
        {
            try
            {
                var query = AtlasAddIn.GetQueriesAtSelection(Core.GetActiveSelection()).FirstOrDefault();
                if (query != null)
                {
                    var snippet = new AtlasSnippet();
                    snippet.Queries.Add(query);
                    IO.SaveTempSnippet(AtlasIO.TempSnippetReportKey, snippet);
                }
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage("Failed to copy snippet", ex);
            }
        }

        /// <summary>
        /// Shared by the ribbon button; a cancelled dialog yields null and nothing is imported.
        /// </summary>
        private void OnOpenSnippet()
        {
            try
            {
                var snippet = OpenSnippetDialog();
                if (snippet != null)
                {
                    ImportSnippet(snippet);
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage("Failed to load snippet", ex);
            }
        }

        /// <summary>
        /// Returns null when the open dialog returns no file; otherwise the selected file is read
        /// and deserialised into a snippet without further checks.
        /// </summary>
        public AtlasSnippet OpenSnippetDialog()
        {
            AtlasSnippet snippet = null;
            var fileInfo = View.ShowOpenDialog("Select snippet", IO.GetDialogFilter(typeof(AtlasSnippet)));
            if (fileInfo != null)
            {
                snippet = AtlasIO.Deserialize<AtlasSnippet>(fileInfo.OpenRead());
            }
            return snippet;
        }

        /// <summary>
        /// Shows the workspace manager and, only if it reports a change, applies its selection and
        /// reloads the list. The current workspace is set before LoadWorkspaces so that reload
        /// looks the workspace up by that title: selecting "Finance" stores the title, then the
        /// reloaded list's "Finance" entry replaces the old instance.
        /// </summary>
        private void OnManageWorkspaces()
        {
            try
            {
                var manageWorkspaces = new ManageWorkspacesViewModel(this, CurrentWorkspace);
                manageWorkspaces.Update();
                var dialogParameter = manageWorkspaces.CreateDialogParameter();
                View.ShowPopup(dialogParameter);
                if (manageWorkspaces.IsWorkspacesChanged)
                {
                    var selectedWorkspace = manageWorkspaces.SelectedWorkspace;
                    if (selectedWorkspace != null)
                    {
                        CurrentWorkspace = selectedWorkspace.Workspace;
                    }
                    LoadWorkspaces();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage("Unexpected error when managing workspaces", ex);
            }
        }

        /// <summary>
        /// Starts the directory selector on the current workspace, or on the first loaded workspace
        /// when none is current; with an empty list that argument is null.
        /// </summary>
        private void OnManageSnippets()
        {
            try
            {
                var snippetManager = new SnippetsManagerViewModel(this);
                snippetManager.ShowDirectorySelector(CurrentWorkspace ?? Workspaces.FirstOrDefault());
                ShowDialogParameter parameter = ShowDialogParameter.CreateWindow(snippetManager).SetTitle("MANAGE SNIPPETS");
                View.ShowPopup(parameter);
            }
            catch (Exception e)
            {
                ShowErrorMessage("Unexpected error when managing snippets", e);
            }
        }

        /// <summary>
        /// The ribbon button always shows the verification dialog, whereas other callers can pass
        /// false.
        /// </summary>
        private void OnValidateDocumentConnections()
        {
            try
            {
                ValidateDocumentConnections(alwaysShowDialog: true);
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage("Unexpected exception when validating data sources", ex);
            }
        }

        /// <summary>
        /// Runs the whole verification with document events ignored. The parameter supplies two
        /// callbacks: one that opens the verification dialog with the data-source labels, and one
        /// that runs after connections are replaced.
        /// </summary>
        public void ValidateDocumentConnections(bool alwaysShowDialog)
        {
            DisableEvents(() =>
            {
                var replaceableQueries = AtlasAddIn.GetReplaceConnectionQueries();
                var verifyConnection = new VerifyConnectionViewModel(this);
                var verifyParameter = new VerifyConnectionParameter(replaceableQueries)
                    .OnNeedToFixConnection(verifyViewModel => ShowVerifyConnectionDialog(verifyViewModel, 
                        AtlasLabel.Instance.ManageDataSources, AtlasLabel.Instance.DataSourcesInDocument))
                    .OnConnectionsReplaced(replacements =>
                        {
                            // Closes every pane of the active document before reporting the
                            // replacements.
                            if (ActiveNavigation != null)
                            {
                                ActiveNavigation.CloseAllPanes();
                            }

                            // Each replacement becomes "old : new"; replacing A with B gives the
                            // lines "Data sources changed" and "A : B". With no replacements no
                            // message is shown.
                            var replacementDescriptions = replacements.Select(c =>
                            {
                                var oldName = c.OldName;
                                var newName = c.NewName;
                                return $"{oldName} : {newName}";
                            }).ToArray();
                            if (replacementDescriptions.Any())
                            {
                                var message = new StringBuilder();
                                message.AppendLine("Data sources changed");
                                message.AppendLine(string.Join(Environment.NewLine, replacementDescriptions));
                                this.View.ShowInfoMessage(message.ToString());
                            }
                        })
                    .AlwaysShowDialog(alwaysShowDialog);

                // The callbacks registered above are invoked from here, still inside the
                // DisableEvents scope.
                verifyConnection.VerifyConnections(verifyParameter);
            });
        }

        /// <summary>
        /// Like the other pane commands, does nothing when no document is active, because
        /// ActiveNavigation is then null.
        /// </summary>
        private void OnShowCacheList()
        {
            if (ActiveNavigation != null)
            {
                ActiveNavigation.ShowCacheList();
            }
        }

        private void OnShowFilterInspector()
        {
            OnShowDataInspector(isFilterTabActive: true);
        }

        private void OnShowDataInspector()
        {
            OnShowDataInspector(isFilterTabActive: false);
        }

        private void OnShowSnippet()
        {
            OnShowNewOptions(isShowNewOptions: false);
        }

        private void OnShowNewOptions()
        {
            OnShowNewOptions(isShowNewOptions: true);
        }

        private void OnShowParameters()
        {
            if (ActiveNavigation != null)
            {
                ActiveNavigation.ShowParametersPane();
            }
        }

        /// <summary>
        /// The options view model receives State itself; flag changes that reach State's change
        /// callback are written to user settings by OnApplicationStateChanged.
        /// </summary>
        private void OnEditOptions()
        {
            var dialogParameter = new ShowDialogParameter(new AddInOptionsViewModel(State)).SetWidth(320);
            View.ShowPopup(dialogParameter);
        }

        public IAddInCore Core
        {
            get { return _core; }
        }

        public IAddInView View
        {
            get { return _view; }
        }

        public IAddInAtlas AtlasAddIn
        {
            get { return _atlasAddin; }
        }

        /// <summary>
        /// Calls the factory on every read, so code that reads Client twice calls it twice. If the
        /// factory throws, the controller is disabled (document handlers removed) before the
        /// exception is rethrown to the caller.
        /// </summary>
        public IAtlasClientService Client
        {
            get
            {
                try
                {
                    return _getClient();
                }
                catch
                {
                    Disable();
                    throw;
                }
            }
        }

        /// <summary>
        /// Never returns null: a missing value is replaced by a new default AtlasUserSettings on
        /// first read.
        /// </summary>
        public AtlasUserSettings UserSettings
        {
            get { return _userSettings ?? (_userSettings = new AtlasUserSettings()); }
            set { _userSettings = value; }
        }

        public void ShowErrorMessage(string message, params Exception[] e)
        {
            View.ShowErrorMessage(message, e);
        }

        /// <summary>
        /// Ignored entirely while IsIgnoreEvents is set. Otherwise the queries affected by the
        /// changed value are refreshed with the add-in's master-detail capability; the third
        /// RefreshParameter argument is false here and true in OnDocumentOpened.
        /// </summary>
        public void OnValueChanged(object selection)
        {
            CheckEvents(() =>
            {
                try
                {
                    var queriesAffectedByChanges = AtlasAddIn.GetQueriesAffectedByValueChange(selection);
                    var isSupportsMasterDetailRefresh = AtlasAddIn.IsMasterDetailRefreshSupported;
                    var refreshParameter = new RefreshParameter(queriesAffectedByChanges, isSupportsMasterDetailRefresh, false);
                    var runResult = RefreshQueries(refreshParameter);
                    if (runResult.HasErrors)
                    {
                        runResult.RaiseException();
                    }
                }
                catch (Exception ex)
                {
                    View.ShowErrorMessage("Exception in ValueChanged event", ex);
                }
            });
        }

        /// <summary>
        /// The result starts as an empty RunQueryResult and is replaced only when the action runs,
        /// so while events are ignored the caller gets an empty result and no refresh happens.
        /// </summary>
        public RunQueryResult RefreshQueries(RefreshParameter refreshParameter)
        {
            var result = new RunQueryResult();
            CheckAndDisableEvents(() => { result = GetRefreshLogic().RefreshQueries(refreshParameter); });
            return result;
        }

        /// <summary>
        /// Obtained from the add-in on first use by GetRefreshLogic and kept for the controller's
        /// lifetime.
        /// </summary>
        private IAddInRefreshLogic RefreshLogic { get; set; }

        private IAddInRefreshLogic GetRefreshLogic()
        {
            return RefreshLogic ?? (RefreshLogic = AtlasAddIn.GetRefreshLogic());
        }

        /// <summary>
        /// Same check-and-ignore pattern as RefreshQueries: when called while events are ignored it
        /// returns an empty result without refreshing.
        /// </summary>
        public RunQueryResult RefreshAll(bool isForceRefresh)
        {
            var result = new RunQueryResult();
            CheckAndDisableEvents(() => { result = GetRefreshLogic().RefreshAll(isForceRefresh: isForceRefresh); });
            return result;
        }

        /// <summary>
        /// Document handlers are removed first so no host event reaches the controller while the
        /// add-in shuts down; ribbon handlers go last. The flag is cleared directly rather than
        /// through Disable, so OnAtlasDisabled is not raised. Any failure is only logged.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                RemoveCoreHandlers();
                _isEnabled = false;
                AtlasAddIn.OnAtlasShutdown();

                RemoveRibbonHandlers();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Unexpected error when shutting down Atlas", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Removes the document handlers before the asynchronous part so the later Enable attaches
        /// each handler once, even on repeated calls. The client is read and labels loaded on a
        /// background task; the continuation runs on the host UI scheduler and enables the
        /// controller. The returned task is that continuation, and because it catches its own
        /// errors it does not end faulted.
        /// </summary>
        public Task Initialize()
        {
            try
            {
                if (!_isInitialized)
                {
                    AtlasAddIn.OnAtlasInitialized();
                }

                _isInitialized = true;
                RemoveCoreHandlers();

                return Task.Factory.StartNew(() =>
                {
                    // Reading Client here calls the factory on the background thread; if it
                    // throws, the Client getter has already disabled the controller and the task
                    // ends faulted.
                    var client = Client;
                    LoadLabels(client);
                }).ContinueWith(task =>
                {
                    try
                    {
                        // Only a faulted background task gets here with an exception; LoadLabels
                        // logs its own failures, so a label failure alone does not stop Enable.
                        if (task.IsFaulted && task.Exception != null)
                        {
                            throw task.Exception.Flatten();
                        }
                        Enable();
                    }
                    catch (Exception ex)
                    {
                        AtlasEventLog.Write("Unexpected exception on initialising atlas", ex, System.Diagnostics.EventLogEntryType.Error);
                        // Disable runs only if Enable got as far as setting the flag, that is,
                        // when the failure came from OnAtlasEnabled.
                        if (IsEnabled)
                        {
                            Disable();
                        }
                    }
                },
                CancellationToken.None, 
                TaskContinuationOptions.AttachedToParent,
                Core.GetUIScheduler());
            }
            catch (Exception ex)
            {
                // Reached only when something before the task starts throws, for example
                // OnAtlasInitialized; the caller then gets an already completed task.
                AtlasEventLog.Write("Unexpected exception on initialising atlas", ex, System.Diagnostics.EventLogEntryType.Error);
                if (IsEnabled)
                {
                    Disable();
                }
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Order matters: the licence and ribbon come first, then IO is initialised with the
        /// client, then workspaces load, and only then are document handlers attached. A failure
        /// before AddCoreHandlers leaves no document events subscribed and IsEnabled false.
        /// </summary>
        private void Enable()
        {
            LoadLicense(Client);
            IO.Initialize(Client);
            LoadWorkspaces();
            AddCoreHandlers();
            _isEnabled = true;
            AtlasAddIn.OnAtlasEnabled();
        }

        /// <summary>
        /// Fetches the licence twice, once for capabilities and once for the upload switch. After
        /// the ribbon is reloaded with server text and capabilities, the State restriction is
        /// applied again so it covers the reloaded buttons.
        /// </summary>
        private void LoadLicense(IAtlasClientService client)
        {
            LicenseCapabilities = new LicTypeAccessVisibility(client.GetLicense().LicenseCapabilities);
            var isUploadAllowed = !client.GetLicense().DisableUpload;

            State.LoadLicense(LicenseCapabilities, isUploadAllowed);

            Ribbon.Load(client.GetAtlasRibbonText(), LicenseCapabilities);
            State.RestrictAddInRibbon(Ribbon);
        }

        /// <summary>
        /// Leaves ribbon handlers attached; only document events stop. IsEnabled can later call
        /// Enable again.
        /// </summary>
        private void Disable()
        {
            RemoveCoreHandlers();
            _isEnabled = false;
            AtlasAddIn.OnAtlasDisabled();
        }

        /// <summary>
        /// Hands AtlasLabel a lookup function that fetches the requested label codes from the
        /// client in the user's language; a failure is logged and otherwise ignored.
        /// </summary>
        private void LoadLabels(IAtlasClientService client)
        {
            //Labels
            try
            {
                AtlasLabel.Instance.UpdateLabel(codes =>
                {
                    var labels = client.GetLabelsByLanguage(connectionName: null,
                        labelIdentifier: codes.ToList(),
                        language: client.UserLanguage(null));

                    return labels;
                });
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Unexpected exception when updating labels", e, System.Diagnostics.EventLogEntryType.Error);
            }
            //Labels End
        }

        /// <summary>
        /// Falls back to default settings when loading throws, so UserSettings is always usable
        /// afterwards. The flags are then pushed into State with IsLoadingUserSettings set, and the
        /// finally block clears it even if an assignment throws.
        /// </summary>
        private void LoadUserSettings()
        {
            try
            {
                UserSettings = IO.LoadUserSettings();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to load user settings during initialization", ex, System.Diagnostics.EventLogEntryType.Error);
                UserSettings = new AtlasUserSettings();
            }

            try
            {
                IsLoadingUserSettings = true;
                State.IsShowSystemNames = UserSettings.IsShowSystemNames;
                State.IsKeepCacheIfExists = UserSettings.IsKeepCacheIfExists;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to load user settings into state during initialization", ex, System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {
                IsLoadingUserSettings = false;
            }
        }

        /// <summary>
        /// Keeps the current workspace across a reload by title: the title is taken from the
        /// current workspace or, when none is set, from the last active title in settings. Matching
        /// uses exact string equality. With current "Finance" and a reloaded list [Sales, Finance],
        /// the new Finance entry is chosen; if Finance is gone, Sales (the first) is chosen.
        /// </summary>
        public void LoadWorkspaces()
        {
            string currentTitle;
            var currentWorkspace = CurrentWorkspace;
            if (currentWorkspace != null)
            {
                currentTitle = currentWorkspace.Title;
            }
            else
            {
                currentTitle = UserSettings.LastActiveWorkspaceTitle;
            }

            var workspaces = IO.LoadWorkspaces();
            Workspaces.Clear();
            Workspaces.AddRange(workspaces);

            // With an empty title the previous instance is kept as it is, or the first workspace
            // is used when there was none.
            if (!string.IsNullOrEmpty(currentTitle))
            {
                currentWorkspace = Workspaces.FirstOrDefault(item =>
                {
                    return item.Title.Equals(currentTitle);
                });
            }

            // Assigning through the property records the chosen title in user settings and saves
            // them whenever the result is not null; an empty list with no title leaves it null.
            CurrentWorkspace = currentWorkspace ?? Workspaces.FirstOrDefault();
        }

        /// <summary>
        /// Set by LoadLicense; null until Enable has run.
        /// </summary>
        public LicTypeAccessVisibility LicenseCapabilities { get; set; }

        /// <summary>
        /// Rebuilds the list from the client on every read, so each access queries the data
        /// connections again.
        /// </summary>
        public List<ServiceViewModel> Services
        {
            get { return LoadAtlasServices(); }
        }

        public IAtlasIO IO
        {
            get { return _io; }
        }

        private List<ServiceViewModel> LoadAtlasServices()
        {
            var list = new List<ServiceViewModel>();
            list.Clear();
            list.AddRange(Client.DataConnections().Select(service => new ServiceViewModel(service)));
            return list;
        }

        /// <summary>
        /// Looks up a table by name and falls back to a view of the same name when the table lookup
        /// returns null. The cache is written only when refresh is true and an entity was found,
        /// and it is never read here; because the key matches EntityByName's, a refreshed entity
        /// replaces what EntityByName returns for that pair.
        /// </summary>
        public Entity Entity(string connection, string tableName, bool refresh = false)
        {
            var key = connection + tableName;
            var entity = Client.Entity(connectionName: connection, tableName: tableName, refresh: refresh);
            if (entity == null)
                entity = Client.View(connectionName: connection, viewName: tableName, refresh: refresh);

            if (refresh && entity != null)
            {
                if (_entityCache.ContainsKey(key))
                {
                    _entityCache[key] = entity;
                }
                else
                {
                    _entityCache.Add(key, entity);
                }
            }
            return entity;
        }

        /// <summary>
        /// Marks the host busy during the client call and restores the earlier value in finally, so
        /// a call made inside another busy section does not clear that section's flag.
        /// </summary>
        public List<Entity> EntityList(string connection)
        {
            var previous = Core.IsBusy;
            try
            {
                Core.IsBusy = true;
                return Client.EntityList(connection);
            }
            finally
            {
                Core.IsBusy = previous;
            }
        }

        /// <summary>
        /// Returns a cached entity when present. Otherwise the client is asked and client failures
        /// are rethrown with the table and connection names; the result is cached only when it is
        /// not null and not a local data source, so those are fetched again on every call.
        /// </summary>
        public Entity EntityByName(string connection, string tableName)
        {
            var key = connection + tableName;

            Entity entity;
            if (!_entityCache.TryGetValue(key, out entity))
            {
                try
                {
                    entity = Client.EntityByName(connection, tableName);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Exception in EntityByName '{tableName}'({connection})", ex);
                }
                if (entity != null && entity.DsType != DataSourceType.Local)
                {
                    _entityCache[key] = entity;
                }
            }
            return entity;
        }

        /// <summary>
        /// Cached under connection + table + field; the client result is stored even when it is
        /// null, and a stored null is then returned without asking the client again.
        /// </summary>
        public Entity MainTable(string connectionName, string tableName, string fieldName)
        {
            var key = connectionName + tableName + fieldName;

            Entity entity;
            if (!_entityCache.TryGetValue(key, out entity))
            {
                entity = Client.MainTable(connectionName, tableName, fieldName);
                _entityCache[key] = entity;
            }
            return entity;
        }

        /// <summary>
        /// The requested title is first passed through GetUniqueContentName, so an existing name
        /// does not block the insert.
        /// </summary>
        public void InsertField(string contentTitle)
        {
            contentTitle = GetUniqueContentName(contentTitle);
            Core.InsertField(contentTitle);
        }

        /// <summary>
        /// The resolver is given the host's content-name check as its existence test; the name it
        /// returns is what InsertField uses.
        /// </summary>
        public string GetUniqueContentName(string contentName)
        {
            var uniqueNameResolver = new UniqueNameResolver
            {
                ContentNameExists = cName => Core.ContentNameExists(cName)
            };
            return uniqueNameResolver.GetUniqueContentName(contentName, true);
        }

        public List<UploadQuery> GetUploadQueries()
        {
            return AtlasAddIn.DocumentQueryManager.GetUploadQueries();
        }

        public void InsertUploadQuery(UploadQuery query)
        {
            AtlasAddIn.DocumentQueryManager.SaveUploadQuery(query);
        }

        /// <summary>
        /// Works on a clone so resolution does not modify the stored upload query. Resolve errors
        /// return the logs without uploading. Every resolved data set must contain at least one
        /// row: sets of 3 and 0 rows fail and produce the "No data to upload" log. An empty list of
        /// sets passes the check, since All is true for no items. The busy flag is restored in
        /// finally on every path.
        /// </summary>
        public ResolveUploadResult RunUploadQuery(UploadQuery uploadquery)
        {
            var previous = Core.IsBusy;
            Core.IsBusy = true;
            try
            {
                var query = ObjectCopier.Clone(uploadquery);
                var resolveUploadResult = ResolveUploadQuery(query);
                var resolvedUploadQuery = resolveUploadResult.UploadQuery;
                var uploadData = resolveUploadResult.Data;

                if (resolveUploadResult.HasErrors)
                {
                    return new ResolveUploadResult(resolveUploadResult.Logs, uploadData, resolvedUploadQuery);
                }

                bool hasDataToUpload = uploadData.All(data => data.Count() > 0);
                if (hasDataToUpload)
                {
                    var uploadResult = RunUploadQuery(uploadData, resolvedUploadQuery);
                    // The returned result carries the resolution logs as well as the upload logs.
                    uploadResult.MergeLogsFrom(resolveUploadResult);
                    return uploadResult;
                }

                var noDataLog = new TransactionLog();
                noDataLog.AddErrorMessage(-1, "No data to upload");
                return new ResolveUploadResult(new[] { noDataLog }, uploadData,
                    resolvedUploadQuery);
            }
            catch (Exception ex)
            {
                var errorLog = new TransactionLog();
                errorLog.AddErrorMessage(-1, ex.Message);
                return new ResolveUploadResult(new[] { errorLog }.ToList(),
                    new List<IQueryResult>(), uploadquery);
            }
            finally
            {
                Core.IsBusy = previous;
            }
        }

        /// <summary>
        /// Uploads only when the client is the resilient proxy; any other client ends in the
        /// "Failed to obtain client for upload" error log. The channel's operation timeout is
        /// raised to the configured upload timeout for this call.
        /// </summary>
        public ResolveUploadResult RunUploadQuery(IList<IQueryResult> uploadData, UploadQuery query)
        {
            TimeSpan? originalTimeout = null;
            ClientServiceResilientProxy proxy = null;
            try
            {
                proxy = Client as ClientServiceResilientProxy;
                if (proxy != null)
                {
                    //just extend operation timeout only (this is heavy operation)
                    originalTimeout = proxy.Proxy.InnerChannel.OperationTimeout;
                    proxy.Proxy.InnerChannel.OperationTimeout = proxy.GetConnectionSettings().UploadTimeout;

                    var uploadResult = new ResolveUploadResult(proxy.UploadData(uploadData.ToList()), uploadData, query);
                    // When the query defines a return field, the value from the upload result is
                    // written into the document at the configured location before returning.
                    if (query.HasReturnField)
                    {
                        //Get return value and place in the specified return field in the editor
                        var returnValue = uploadResult.GetReturnFieldValue();
                        Core.SetTextContent(query.ReturnFieldInsertLocation, returnValue, false);
                    }
                    return uploadResult;
                }
                throw new Exception("Failed to obtain client for upload");
            }
            catch (Exception ex)
            {
                var errorLog = new TransactionLog();
                errorLog.AddErrorMessage(-1, ex.Message);
                return new ResolveUploadResult(new[] { errorLog }.ToList(),
                    new List<IQueryResult>(), query);
            }
            finally
            {
                // The timeout is restored only if it was actually changed, which means the proxy
                // was obtained; on the non-proxy path nothing was altered.
                if (originalTimeout != null)
                {
                    proxy.Proxy.InnerChannel.OperationTimeout = originalTimeout.Value;
                }
            }
        }

        /// <summary>
        /// These batch-task members pass straight through to the document query manager.
        /// </summary>
        public void DeleteBatchTask(BatchTask task)
        {
            AtlasAddIn.DocumentQueryManager.DeleteBatchTask(task);
        }

        public List<BatchTask> GetBatchTasks()
        {
            return AtlasAddIn.DocumentQueryManager.GetBatchTasks();
        }

        public void SaveBatchTask(BatchTask task)
        {
            AtlasAddIn.DocumentQueryManager.SaveBatchTask(task);
        }

        /// <summary>
        /// An empty name is refused with false. Cache queries are renamed through RenameCache,
        /// which skips the checks below and always returns true. Other controls are renamed with
        /// events ignored after two checks: the name may hold only word characters and must not
        /// already exist, so "Total Sales" fails on its space. Both checks run before any change,
        /// so a refused name leaves the document untouched.
        /// </summary>
        public bool RenameControl(string oldName, string newName)
        {
            if (string.IsNullOrEmpty(newName)) { return false; }

            var query = AtlasAddIn.DocumentQueryManager.GetQuery(oldName);
            if (query != null && query.Presentation is CachePresentation)
            {
                RenameCache(query, newName);
                return true;
            }

            return DisableEvents(() =>
            {
                if (_invalidContentName.Match(newName).Success)
                {
                    return false;
                }
                if (Core.ContentNameExists(newName))
                {
                    return false;
                }

                // After the add-in has been told, the saved query, its projects and the host
                // control are renamed, and then every document query's references are rewritten
                // from the old name to the new one.
                AtlasAddIn.OnRenameControl(oldName, newName);

                AtlasAddIn.DocumentQueryManager.RenameSavedQuery(oldName: oldName, newName: newName);
                AtlasAddIn.DocumentQueryManager.RenameProjects(oldName: oldName, newName: newName);
                Core.RenameControlName(oldName, newName);

                UpdateReferencesInDocumentQueries(oldName: oldName, newName: newName);
                return true;
            });
        }

        /// <summary>
        /// Always returns true; failures from the add-in or query manager propagate as exceptions
        /// instead of a false result.
        /// </summary>
        public bool DeleteControl(string controlName)
        {
            DisableEvents(() =>
            {
                AtlasAddIn.OnDeleteControl(controlName: controlName);
                AtlasAddIn.DocumentQueryManager.DeleteQuery(controlName);
            });
            return true;
        }

        /// <summary>
        /// Returns false for anything that is not a cache query. Local caches are built through
        /// RunLocalCache and return true. Server caches are run from a clone whose master and
        /// server queries get RecordLimit 0, leaving the original's limits unchanged. The result is
        /// true when the cache query was sent and false when an identical cache was kept.
        /// </summary>
        public bool RunCacheSchemaOnly(ClientQuery cacheQuery)
        {
            var result = false;
            if (cacheQuery != null && cacheQuery.Presentation is CachePresentation)
            {
                result = true;
                if (cacheQuery.IsLocalCache())
                {
                    RunLocalCache(cacheQuery);
                }
                else
                {
                    var clonedCacheSchemaQuery = ObjectCopier.Clone(cacheQuery);
                    foreach (var masterQuery in clonedCacheSchemaQuery.UnionQuery.MasterQueries)
                    {
                        masterQuery.RecordLimit = 0;
                        foreach (var serverQuery in masterQuery.ServerQueries)
                        {
                            serverQuery.RecordLimit = 0;
                        }
                    }

                    // Start and end times are written to the original query's cache in finally, so
                    // they are recorded even when the run throws; the exception message also goes
                    // into the cache status before rethrowing.
                    var start = DateTime.Now;
                    try
                    {
                        var isCacheExist = false;
                        if (State.IsKeepCacheIfExists)
                        {
                            //Check if local cache with same columns exist
                            string connection = cacheQuery.GetServerQueries().Select(server => server.DataConnection.Name).First();
                            var cacheName = CacheOperationsBase.GetCacheName(cacheQuery);
                            var entity = Client.EntityByName(connection, cacheName);

                            if (entity != null)
                            {
                                // The comparison is given EntityByName as its lookup, so the
                                // entities it needs come from and fill this controller's cache.
                                isCacheExist = CacheEntityBuilder.IsCacheQueryEntityIdentical(cacheQuery.UnionQuery, entity, EntityByName);
                            }
                        }

                        if (!isCacheExist)
                        {
                            Client.RunCacheQuery(clonedCacheSchemaQuery.UnionQuery);
                        }
                        // With keep-cache on and an identical entity found, isCacheExist is true,
                        // no query runs and the method returns false.
                        result = !isCacheExist;
                    }
                    catch (Exception ex)
                    {
                        cacheQuery.Cache.Status = ex.Message;
                        throw;
                    }
                    finally
                    {
                        var end = DateTime.Now;
                        cacheQuery.Cache.StartTime = start;
                        cacheQuery.Cache.EndTime = end;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Combines saved, upload and batch-task queries into one sequence of IQuery (the empty
        /// IQuery array sets the element type so the typed lists can be concatenated), and passes a
        /// separate save callback for each kind so each changed query is stored back where it came
        /// from.
        /// </summary>
        private void UpdateReferencesInDocumentQueries(string oldName, string newName)
        {
            var queryManager = AtlasAddIn.DocumentQueryManager;
            var savedQueries = queryManager.GetSavedQueries();
            var uploadQueries = queryManager.GetUploadQueries();
            var batchTasks = queryManager.GetBatchTasks();
            var allDocumentQueries = new IQuery[0].Concat(savedQueries).Concat(uploadQueries).Concat(batchTasks);

            ReferenceOperations.UpdateReferencesInQueries(oldName, newName,
                allDocumentQueries,
                queryManager.SaveQuery,
                queryManager.SaveUploadQuery,
                queryManager.SaveBatchTask);
        }

        /// <summary>
        /// Updates each template's server query first, as the comment below notes, then
        /// consolidates the upload data into rawUploadData and logs. It works on the query it is
        /// given; RunUploadQuery passes a clone.
        /// </summary>
        public ResolveUploadResult ResolveUploadQuery(UploadQuery uploadquery)
        {
            //Ensure that the metadata for the connection is available
            try
            {
                foreach (var template in uploadquery.UploadTemplates)
                {
                    RunQueryBase.UpdateServerQuery(this, serverQuery: template.Query);
                }

                var rawUploadData = new List<IQueryResult>();
                var logs = new List<TransactionLog>();
                string errorMessage = UploadDataConsolidation.ResolveUploadTemplate(uploadquery, rawUploadData, logs, atlas: this);
                // An error message goes into the first log, and one is created when consolidation
                // produced none, so the result always reports the error.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    if (!logs.Any())
                    {
                        var log = new TransactionLog();
                        logs.Add(log);
                    }

                    logs[0].AddErrorMessage(-1, errorMessage);
                }

                return new ResolveUploadResult(logs, rawUploadData, uploadquery);
            }
            catch (Exception ex)
            {
                var errorLog = new TransactionLog();
                errorLog.AddErrorMessage(-1, ex.Message);
                return new ResolveUploadResult(new[] { errorLog }.ToList(),
                    new List<IQueryResult>(), uploadquery);
            }
        }

        /// <summary>
        /// Upload queries are deleted by title only.
        /// </summary>
        public void DeleteUploadQuery(UploadQuery query)
        {
            AtlasAddIn.DocumentQueryManager.DeleteUploadQuery(query.Title);
        }

        public List<CacheDefinition> GetAvailableCaches()
        {
            return AtlasAddIn.GetAvailableCaches();
        }

        /// <summary>
        /// The one flag behind CheckEvents and DisableEvents; it is not specific to a document.
        /// </summary>
        private bool IsIgnoreEvents { get; set; }

        /// <summary>
        /// Does nothing at all while the host is busy. The navigation is notified even if the run
        /// failed, because RunQuery reports its own errors instead of throwing.
        /// </summary>
        public void InsertQuery(RunQueryParameter runParameter)
        {
            if (!Core.IsBusy)
            {
                var runner = AtlasAddIn.GetQueryRunner();
                RunQuery(runner, runParameter);
                if (ActiveNavigation != null)
                {
                    ActiveNavigation.OnQueryInserted(runParameter.Query);
                }
            }
        }

        /// <summary>
        /// Runs with events ignored so the document changes made by the run do not fire refreshes;
        /// errors in the result are raised and shown as "Failed to insert report".
        /// </summary>
        public void RunQuery(RunQueryBase runner, RunQueryParameter runParameter)
        {
            DisableEvents(() =>
            {
                try
                {
                    var runResult = GetRefreshLogic().RunQuery(runner, runParameter);
                    if (runResult.HasErrors)
                    {
                        runResult.RaiseException();
                    }
                }
                catch (Exception ex)
                {
                    View.ShowErrorMessage("Failed to insert report", ex);
                }
            });
        }

        /// <summary>
        /// Reading Client first calls the factory; if it throws, the controller is disabled and the
        /// error is shown. The query at the selection is stored in State even when it is null,
        /// clearing any earlier value, and the inspector opens only for a found query.
        /// </summary>
        private void OnShowDataInspector(bool isFilterTabActive)
        {
            try
            {
                if (Client != null && ActiveNavigation != null)
                {
                    var query = AtlasAddIn.GetQueriesAtSelection(Core.GetActiveSelection()).FirstOrDefault();
                    State.QueryInSelection = query;

                    if (query != null)
                    {
                        var parameter = new ShowInspectorOption(true, true)
                        {
                            ActiveTab = isFilterTabActive ? InspectorTab.Filter : InspectorTab.Data,
                            IsSnippet = false
                        };

                        ActiveNavigation.ShowInspector(query, parameter); //Will open or get existing pane
                    }
                }
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage("Failed to show the inspector", ex);
            }
        }

        private void OnShowStyleInspector()
        {
            try
            {
                if (ActiveNavigation != null)
                {
                    ActiveNavigation.ShowStyleInspector();
                }
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage("Failed to show style inspector", ex);
            }
        }

        /// <summary>
        /// Keeps one navigation object per document in the document's Context and creates it on
        /// first access; a Context holding anything else is replaced. Returns null when no document
        /// is active, which is why most pane commands check it first.
        /// </summary>
        public IAtlasPanes ActiveNavigation
        {
            get
            {
                var doc = Core.ActiveDocument;
                if (doc != null)
                {
                    var navigation = doc.Context as PanesNavigation;
                    if (navigation == null)
                    {
                        doc.Context = navigation = new PanesNavigation(this, doc);
                    }
                    return navigation;
                }
                return null;
            }
        }

        public List<IWorkspace> Workspaces
        {
            get { return _workspaces; }
        }

        /// <summary>
        /// Ignored while events are ignored. Dependent queries are refreshed only when the add-in
        /// supports master-detail refresh; the navigation is told about the selection in either
        /// case.
        /// </summary>
        public void OnSelectionChanged(object selection)
        {
            CheckEvents(() =>
            {
                try
                {
                    if (AtlasAddIn.IsMasterDetailRefreshSupported)
                    {
                        var dependentQueries = AtlasAddIn.GetDependentQueries(selection);
                        var runResult = RefreshQueries(new RefreshParameter(dependentQueries, true, false));
                        if (runResult.HasErrors)
                        {
                            runResult.RaiseException();
                        }
                    }
                    if (ActiveNavigation != null)
                    {
                        ActiveNavigation.OnSelectionChanged();
                    }
                }
                catch (Exception ex)
                {
                    View.ShowErrorMessage("", ex);
                }
            });
        }

        /// <summary>
        /// These client calls pass their arguments straight through; the controller adds no caching
        /// or error handling.
        /// </summary>
        public IQueryResult RunUnionQuery(UnionQuery unionQuery)
        {
            return Client.RunUnionQuery(unionQuery, true);
        }

        public List<int> ResolveEnum(string connectionName, List<string> enumValues, string enumType)
        {
            return Client.ResolveEnum(connectionName, enumValues, enumType);
        }

        public Dictionary<string, string> GetLabelsByLanguage(string connectionName, IEnumerable<string> labelIdentifier, string language)
        {
            return Client.GetLabelsByLanguage(connectionName, labelIdentifier.ToList(), language);
        }

        /// <summary>
        /// Evaluates the query's formula against its union query on the server and returns the text
        /// result; RunBalanceFormula below does the same for a numeric result.
        /// </summary>
        public string RunColumnFormula(ClientQuery query)
        {
            return Client.TableUnion(query.UnionQuery, query.Formula.Formula);
        }

        public double RunBalanceFormula(ClientQuery query)
        {
            return Client.BalanceUnion(query.UnionQuery, query.Formula.Formula);
        }

        public void OnShowContextPane()
        {
            try
            {
                if (ActiveNavigation != null)
                {
                    ActiveNavigation.ShowDrillDownPane();
                }
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage("Failed to show drill down", ex);
            }
        }

        private void OnShowUpload()
        {
            try
            {
                if (ActiveNavigation != null)
                {
                    ActiveNavigation.ShowUploadOverview();
                }
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage("", ex);
            }
        }

        /// <summary>
        /// Shared by the New and Snippets buttons; the flag picks the wizard or the snippet list
        /// and also names the failed action in the error message.
        /// </summary>
        private void OnShowNewOptions(bool isShowNewOptions)
        {
            try
            {
                if (ActiveNavigation != null)
                {
                    if (isShowNewOptions)
                    {
                        ActiveNavigation.ShowNewQueryWizard();
                    }
                    else
                    {
                        ActiveNavigation.ShowSnippets();
                    }
                }
            }
            catch (Exception ex)
            {
                View.ShowErrorMessage("Failed to show " + (isShowNewOptions ? "New" : "Snippets"), ex);
            }
        }

        private void OnShowNavigation()
        {
            if (ActiveNavigation != null)
            {
                ActiveNavigation.ShowNavigation();
            }
        }

        /// <summary>
        /// Skips the action entirely, with no result or message, while IsIgnoreEvents is set.
        /// </summary>
        private void CheckEvents(Action action)
        {
            if (!IsIgnoreEvents)
            {
                action();
            }
        }

        /// <summary>
        /// Adapts an action to the generic version; the dummy true result is discarded.
        /// </summary>
        private void DisableEvents(Action action)
        {
            DisableEvents<bool>(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// Runs the action with document events ignored and always puts the ignore-events flag back
        /// to the value it had before, even if the action throws.
        /// </summary>
        private T DisableEvents<T>(Func<T> action)
        {
            // The earlier value is restored rather than false so nested calls keep the outer scope
            // ignoring events: an outer call sets true, an inner call saves true and restores
            // true.
            var previous = IsIgnoreEvents;
            try
            {
                IsIgnoreEvents = true;
                return action();
            }
            finally
            {
                IsIgnoreEvents = previous;
            }
        }

        /// <summary>
        /// If events are already ignored the action does not run at all; otherwise it runs with
        /// them ignored. A refresh requested from inside another disabled section is therefore
        /// skipped.
        /// </summary>
        private void CheckAndDisableEvents(Action action)
        {
            CheckEvents(() => { DisableEvents(action); });
        }

        /// <summary>
        /// Drag-and-drop state lives in the behaviour object created in the constructor; these
        /// members only forward to it.
        /// </summary>
        private void OnDropSnippet(IDropInfo dropInfo)
        {
            _snippetDragState.OnAppDrop(dropInfo);
        }

        public void BeginDragSnippet(AtlasSnippet snippet)
        {
            _snippetDragState.OnDragBegin(snippet);
        }

        public void EndDragSnippet()
        {
            _snippetDragState.OnDragEnd();
        }

        public void CancelDragSnippet()
        {
            _snippetDragState.OnDragCancelled();
        }

        /// <summary>
        /// Returns null without importing when no document is active. Once the import behaviour
        /// applies the snippet, the callback stores its upload queries and batch tasks and opens
        /// the inspector on the first report query, if any.
        /// </summary>
        public AtlasSnippet ImportSnippet(AtlasSnippet snippet)
        {
            AtlasSnippet appliedSnippet = null;
            if (ActiveNavigation != null)
            {
                Action<IList<IQuery>> importCallback = query =>
                {
                    ImportUploadsAndBatchTasks(query);
                    var reportQuery = query.OfType<ClientQuery>().FirstOrDefault();
                    if (reportQuery != null)
                    {
                        var q = new ShowInspectorOption(true, true)
                        {
                            ActiveTab = InspectorTab.Data,
                            IsSnippet = true
                        };

                        ActiveNavigation.ShowInspector(reportQuery, q);
                    }
                };

                appliedSnippet = CreateImportBehaviour(importCallback).Import(this, snippet);
            }
            return appliedSnippet;
        }

        /// <summary>
        /// Upload queries and batch tasks are saved into the document; other query types in the
        /// list are ignored here.
        /// </summary>
        public void ImportUploadsAndBatchTasks(IList<IQuery> queries)
        {
            foreach (var uploadQuery in queries.OfType<UploadQuery>())
            {
                InsertUploadQuery(uploadQuery);
            }

            foreach (var task in queries.OfType<BatchTask>())
            {
                SaveBatchTask(task);
            }
        }

        /// <summary>
        /// The behaviour receives functions to check existing content names and to list the
        /// document's upload queries and batch tasks. Its connection check opens the verification
        /// dialog with the FixDataSource labels, whereas ValidateDocumentConnections uses the
        /// ManageDataSources labels.
        /// </summary>
        public ImportSnippetBehaviour CreateImportBehaviour(Action<IList<IQuery>> importCallback)
        {
            var behaviour = new ImportSnippetBehaviour(Core.ContentNameExists, GetUploadQueries, GetBatchTasks, importCallback);
            var verifyViewModel = new VerifyConnectionViewModel(this)
            {
                ShowFixConnectionCallback = vieryViewModel => ShowVerifyConnectionDialog(vieryViewModel, 
                    AtlasLabel.Instance.FixDataSource, AtlasLabel.Instance.OneOrMoreInvalidDataSources)
            };
            behaviour.VerifyConnection = verifyViewModel;
            return behaviour;
        }

        /// <summary>
        /// Title and subtitle are set on the dialog view model before its dialog parameter is
        /// built.
        /// </summary>
        public void ShowVerifyConnectionDialog(VerifyConnectionViewModel verifyViewModel, string title, string subTitle)
        {
            var verifyConnectionDialogViewModel = new VerifyConnectionDialogViewModel(verifyViewModel)
            {
                Title = title,
                Subtitle = subTitle
            };
            View.ShowPopup(verifyConnectionDialogViewModel.GetDialogParameter());
        }

        public void SaveQuery(string contentControlTitle, ClientQuery query)
        {
            AtlasAddIn.DocumentQueryManager.SaveQuery(contentControlTitle, query);
        }

        public ApplicationState State { get; set; }

        /// <summary>
        /// Every non-null assignment, including those from LoadWorkspaces, records the title as the
        /// last active workspace and calls IO.SaveUserSettings; assigning null changes neither.
        /// </summary>
        public IWorkspace CurrentWorkspace
        {
            get { return _currentWorkspace; }
            set
            {
                _currentWorkspace = value;
                if(value != null)
                { 
                    UserSettings.LastActiveWorkspaceTitle = value.Title;
                    IO.SaveUserSettings(UserSettings);
                }
            }
        }

        /// <summary>
        /// Renames cache.
        /// </summary>
        public void RenameCache(ClientQuery cache, string newName)
        {
            // The new title is read back from the cache after the rename, so references are
            // updated to the title the rename produced, which need not equal newName.
            var oldName = cache.ContentControlTitle;
            CacheOperations.RenameCache(cache, newName);
            var newControlName = cache.ContentControlTitle;
            UpdateReferencesInDocumentQueries(oldName: oldName, newName: newControlName);
        }

        /// <summary>
        /// Duplicates cache.
        /// </summary>
        public void DuplicateCache(ClientQuery cache)
        {
            // Duplicate and delete run with document events ignored, like DeleteControl.
            DisableEvents(() => { CacheOperations.DuplicateCache(cache); });
        }

        /// <summary>
        /// Deletes cache.
        /// </summary>
        public void DeleteCache(ClientQuery cache)
        {
            DisableEvents(() => { CacheOperations.DeleteCache(cache); });
        }

        public CacheUsageResult GetCacheUsage(string cacheName)
        {
            return CacheOperations.GetCacheUsage(cacheName);
        }

        /// <summary>
        /// The renamed parameter is saved under its new name after the old entry is deleted.
        /// References in document queries are rewritten only when no control also has the old name:
        /// with both a parameter and a control named "Region", references are left alone. Panes are
        /// then refreshed as on a selection change.
        /// </summary>
        public void RenameParameter(DocumentParameter parameter, string newName)
        {
            var oldName = parameter.Name;
            parameter.Name = newName;
            AtlasAddIn.DocumentQueryManager.DeleteParameter(oldName);
            AtlasAddIn.DocumentQueryManager.SaveParameter(parameter);

            var docControlNames = Core.GetControlNames();
            var isControlNameAndParameterNameCollide = docControlNames.Any(c => c.Equals(oldName));

            if (!isControlNameAndParameterNameCollide)
            {
                UpdateReferencesInDocumentQueries(oldName: oldName, newName: newName);
            }

            if (ActiveNavigation != null)
            {
                ActiveNavigation.OnSelectionChanged();
            }
        }

        /// <summary>
        /// Removes every "=" before resolving, so "=Region" is checked as "Region"; null becomes an
        /// empty name. Only existence is checked, not the values.
        /// </summary>
        public bool IsReferenceExist(string referenceName)
        {
            var parameter = new ResolveControlParameter((referenceName ?? string.Empty).Replace("=", ""), 
                false, false) {IsCheckExistOnly = true};
            var result = Core.GetReferenceResolver().GetControlValues(parameter);
            return result.IsResolved;
        }

        public string GetColumnLabel(string connectionName, string customLabel)
        {
            string displayLabel;
            var label = customLabel ?? string.Empty;

            if (label.StartsWith("@"))
            {
                try
                {
                    var resolvedLabel = GetLabelsByLanguage(connectionName, new[] { label }, string.Empty).Values.First();
                    displayLabel = resolvedLabel;
                }
                catch
                {
                    displayLabel = label;
                }
            }
            else
            {
                displayLabel = label;
            }

            return displayLabel;
        }

        public RunQueryResult RefreshQueriesInControl(string controlName)
        {
            return GetRefreshLogic().RefreshQueriesInControl(controlName);
		}

		/// <summary>
		/// Follows parameters whose value is "=Name" to the parameter with that name and returns
		/// the last one found. The visited set stops cycles: with A = "=B" and B = "=A", the loop
		/// reads A, B, then A again, finds B already visited and returns A. A chain pointing to a
		/// missing name returns null, as does a missing query manager.
		/// </summary>
		public DocumentParameter ResolveParameter(string controlName)
        {
            var queryManager = AtlasAddIn.DocumentQueryManager;
            DocumentParameter parameter = null;
            var visited = new HashSet<string>();
            if (queryManager != null)
            {
                do
                {
                    parameter = queryManager.GetParameter(controlName);
                    if (parameter != null)
                    {
                        var value = (parameter.Value ?? "").ToString();
                        if (value.StartsWith("="))
                        {
                            var newControlName = value.Substring(1);
                            if (visited.Contains(newControlName)) { break; }

                            controlName = newControlName;
                            visited.Add(newControlName);
                        }
                    }
                }
                while (parameter != null && parameter.Value is string && ((string)parameter.Value).StartsWith("="));
            }
            return parameter;
        }

        /// <summary>
        /// Re-inserts the drill-down query with itself as the previous query, through InsertQuery,
        /// so nothing happens while the host is busy.
        /// </summary>
        public void SaveDrillDown(ClientQuery query)
        {
            InsertQuery(new RunQueryParameter(query).SetPreviousQuery(query).SetInsert());
        }

        /// <summary>
        /// Always deletes the old project first; a null project therefore just removes it. Panes
        /// are then refreshed as on a selection change.
        /// </summary>
        public void SaveDrillDownProject(string name, Project drillDownProject)
        {
            //Delete the old set.
            AtlasAddIn.DocumentQueryManager.DeleteProject(name);

            //Save the new set
            if (drillDownProject != null)
            {
                AtlasAddIn.DocumentQueryManager.SaveProject(name, drillDownProject);
            }

            ActiveNavigation.OnSelectionChanged();
        }

        /// <summary>
        /// Acts only on a real change, so setting the current value does not re-run Enable or
        /// Disable.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    if (value)
                    {
                        Enable();
                    }
                    else
                    {
                        Disable();
                    }
                }
            }
        }

        /// <summary>
        /// Local caches are built from the host's local table; other caches run their union query
        /// on the server.
        /// </summary>
        public void RunCache(ClientQuery query)
        {
            if (query.IsLocalCache())
            {
                RunLocalCache(query);
                return;
            }
            Client.RunCacheQuery(query.UnionQuery);
        }

        /// <summary>
        /// Loaded once by GetDocumentation; when loading fails an empty Documentation is stored
        /// instead, and it is not loaded again.
        /// </summary>
        private Documentation Documentation { get; set; }

        public Documentation GetDocumentation()
        {
            if (Documentation == null)
            {
                try
                {
                    Documentation = IO.GetDocumentation();
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to load Atlas documentations", ex, EventLogEntryType.Error);
                }

                if (Documentation == null)
                {
                    Documentation = new Documentation();
                }
            }
            return Documentation;
        }

        /// <summary>
        /// Builds the cache from the first data source's local table: the host behaviour describes
        /// the table, a cache entity is created for the query, and the table's data is sent to the
        /// client with it. Hosts without a local-table behaviour get an exception naming the host
        /// type.
        /// </summary>
        private void RunLocalCache(ClientQuery query)
        {
            var behaviour = AtlasAddIn.LocalTableCacheBehaviour;
            if (behaviour != null)
            {
                var localTable = query.GetDataSources().First().GetLocalTable();
                var localTableEntity = behaviour.GetLocalTableEntity(localTable);
                var entity = localTableEntity.CreateLocalCacheEntity(query);

                var data = behaviour.GetLocalTableData(localTable, entity);
                Client.CreateCache(entity, data.Data);
            }
            else
            {
                throw new Exception("Local-table-based cache not supported by " + AtlasAddIn.HostApplicationType);
            }
        }

        /// <summary>
        /// Acts only when State reports that managed columns are not supported. Each ManagedColumn
        /// is removed from the union query, from every master query, and from report output columns
        /// or pivot side columns that refer to that same column object. The ToArray snapshots let
        /// items be removed while iterating.
        /// </summary>
        public void CleanQuery(ClientQuery query)
        {
            if (query != null && !State.IsManagedColumnSupported)
            {
                foreach (var managedColumn in query.UnionQuery.Columns.OfType<ManagedColumn>().ToArray())
                {
                    query.UnionQuery.Columns.Remove(managedColumn);

                    foreach (var masterQuery in query.UnionQuery.MasterQueries)
                    {
                        masterQuery.Columns.Remove(managedColumn);
                    }

                    var presentation = query.Presentation as ReportPresentation;
                    var pivotPresentation = query.Presentation as PivotPresentation;

                    if (presentation != null)
                    {
                        foreach (var outputColumn in presentation.OutputColumns.ToArray())
                        {
                            if (outputColumn.Column == managedColumn)
                            {
                                presentation.OutputColumns.Remove(outputColumn);
                            }
                        }

                    }
                    else if (pivotPresentation != null)
                    {
                        foreach (var sideColumn in pivotPresentation.SideColumns.ToArray())
                        {
                            if (sideColumn.Column == managedColumn)
                            {
                                pivotPresentation.SideColumns.Remove(sideColumn);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes only queries marked for refresh on open, in the order given by the dependency
        /// graph. It is not wrapped in CheckEvents, but RefreshQueries is, so while events are
        /// ignored nothing is refreshed.
        /// </summary>
        private void OnDocumentOpened()
        {
            try
            {
                var queryManager = AtlasAddIn.DocumentQueryManager;
                if(queryManager != null)
                { 
                    var savedQueries = queryManager.GetSavedQueries();

                    var graph = AtlasAddIn.CreateQueryDependencyGraph();
                    graph.Load(savedQueries.Where(query => query.IsRefreshOnOpen));

                    var sortedQueries = graph.GetSortedQueries().ToList();
                    var refreshResult = RefreshQueries(new RefreshParameter(sortedQueries, AtlasAddIn.IsMasterDetailRefreshSupported, true));
                    if (refreshResult.HasErrors)
                    {
                        refreshResult.RaiseException();
                    }
                }
            }
            catch(Exception ex)
            {
                View.ShowErrorMessage("Exception while handling document opened event", ex);
            }
        }

        /// <summary>
        /// Creates new cache operations from the add-in on every access; no instance is kept.
        /// </summary>
        private CacheOperationsBase CacheOperations
        {
            get { return AtlasAddIn.CreateCacheOperations(this); }
        }
    }
}
