/*
 * Declares the contracts that tie the add-in's view models to a host application, plus the enums
 * they share. IAtlasController is the hub: it exposes Core, View and AtlasAddIn, so a caller
 * holding only the controller can reach the document, the dialogs and the host-specific behaviour.
 * IAddInCore inherits IControlNavigation, so one object gives both selection events and control
 * lookup. Panes are reached through IAddInDocument by TaskPaneId, and the ribbon through one
 * IAddInButton per command. Everything here is a declaration: no state is shared and no call order
 * is enforced by these types.
 */
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Contracts.Contract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;
using CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.RefreshLogic;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM
{
    /// <summary>
    /// Host-specific query behaviour. Selections and controls are typed as object, so each host can
    /// pass its own native objects. HostApplicationType says which host is in use.
    /// </summary>
    public interface IAddInAtlas
    {
        /// <summary>
        /// These four lifecycle notifications form pairs: initialized and shutdown, enabled and
        /// disabled. The interface itself does not enforce any order between them.
        /// </summary>
        void OnAtlasInitialized();
        void OnAtlasEnabled();
        void OnAtlasDisabled();
        void OnAtlasShutdown();
        HostAppType HostApplicationType { get; }
        void SaveQueryInDocument(ClientQuery query);
        List<ClientQuery> GetQueriesAtSelection(object selection);
        List<CacheDefinition> GetAvailableCaches();
        IDocumentQueryManager DocumentQueryManager { get; }
        bool IsMasterDetailRefreshSupported { get; }
        DrillDownContext GetDrillDownContext(object selection);
        IList<ClientQuery> GetQueriesAffectedByValueChange(object selection);
        /// <summary>
        /// The control is an object and the value is plain text, so each implementation must
        /// interpret the control itself.
        /// </summary>
        void InsertLookupValue(ClientQuery query, object control, string value);
        RunQueryBase GetQueryRunner();
        RunQueryBase GetDropRunner(IDropInfo dropInfo);
        void StartDesktopClient(DesktopClientStartOptions options);
        void OnRenameControl(string oldName, string newName);
        void OnDeleteControl(string controlName);
        List<ClientQuery> GetDependentQueries(object selection);
        List<IStyleInspector> GetStyleInspectors();
        IEnumerable<IReplaceQueryConnections> GetReplaceConnectionQueries();
        UploadTaskSplitter CreateUploadSplitter();
        /// <summary>
        /// The factory receives the controller, so the cache operations it returns can reach the
        /// rest of the add-in through that controller.
        /// </summary>
        CacheOperationsBase CreateCacheOperations(IAtlasController atlas);
        void RemoveUnusedQueries();
        ICacheFromLocalTable LocalTableCacheBehaviour { get; }
        bool IsManualRefresh { get; }
        IAddInRefreshLogic GetRefreshLogic();
        QueryDependencyGraph CreateQueryDependencyGraph();

    }

    /// <summary>
    /// Every Show method except ShowInspector takes no arguments, so each pane must find its own
    /// context. OnSelectionChanged and OnQueryInserted are notifications rather than commands.
    /// </summary>
    public interface IAtlasPanes
    {
        void ShowInspector(ClientQuery query, Inspectors.ShowInspectorOption option);
        void ShowNewQueryWizard();
        void ShowSnippets();
        void ShowUploadOverview();
        void ShowDrillDownPane();
        void OnSelectionChanged();
        void ShowParametersPane();
        void ShowNavigation();
        void ShowCacheList();
        void OnQueryInserted(ClientQuery query);
        void CloseAllPanes();
        void ShowStyleInspector();
        void ShowAddInOptions();
    }

    /// <summary>
    /// A facade over the core, view, host add-in, IO, settings and client service. It also holds
    /// the document-level operations on queries, caches, uploads, batch tasks, snippets and
    /// parameters.
    /// </summary>
    public interface IAtlasController
    {
        IAddInCore Core { get; }
        IAddInView View { get; }
        IAddInAtlas AtlasAddIn { get; }
        IAtlasIO IO { get; }
        AtlasUserSettings UserSettings { get; }
        List<ServiceViewModel> Services { get; }
        LicTypeAccessVisibility LicenseCapabilities { get; }
        /// <summary>
        /// Returns a Task, so callers must await it before relying on state that it sets up.
        /// </summary>
        Task Initialize();
        IAtlasClientService Client { get; }
        void InsertQuery(RunQueryParameter runParameter);
        List<CacheDefinition> GetAvailableCaches();
        /// <summary>
        /// Because the exceptions are a params array, a call with only a message passes an empty
        /// array, not null.
        /// </summary>
        void ShowErrorMessage(string message, params Exception[] e);
        IQueryResult RunUnionQuery(UnionQuery unionQuery);
        List<int> ResolveEnum(string connectionName, List<string> enumValues, string enumType);
        Dictionary<string, string> GetLabelsByLanguage(string connectionName, IEnumerable<string> labelIdentifier, string language);
        string RunColumnFormula(ClientQuery query);
        double RunBalanceFormula(ClientQuery query);
        Entity EntityByName(string connection, string tableName);
        /// <summary>
        /// The refresh argument is optional and defaults to false when a caller leaves it out.
        /// </summary>
        Entity Entity(string connection, string tableName, bool refresh = false);
        List<Entity> EntityList(string connection);
        Entity MainTable(string connectionName, string tableName, string fieldName);
        void InsertField(string contentTitle);
        string GetUniqueContentName(string contentName);
        List<UploadQuery> GetUploadQueries();
        void InsertUploadQuery(UploadQuery query);
        ResolveUploadResult RunUploadQuery(UploadQuery query);
        ResolveUploadResult ResolveUploadQuery(UploadQuery query);
        void DeleteUploadQuery(UploadQuery query);
        /// <summary>
        /// Unlike the single-argument overload, this one is given the upload rows explicitly as a
        /// list of query results.
        /// </summary>
        ResolveUploadResult RunUploadQuery(IList<IQueryResult> uploadData, UploadQuery query);
        List<BatchTask> GetBatchTasks();
        void DeleteBatchTask(BatchTask task);
        void SaveBatchTask(BatchTask task);
        /// <summary>
        /// Returns bool, unlike IAddInAtlas.OnRenameControl, so callers can tell whether the rename
        /// happened. DeleteControl follows the same pattern.
        /// </summary>
        bool RenameControl(string oldName, string newName);
        bool RunCacheSchemaOnly(ClientQuery cacheQuery);
        void CleanQuery(ClientQuery query);
        AtlasSnippet ImportSnippet(AtlasSnippet snippet);
        void BeginDragSnippet(AtlasSnippet snippet);
        void EndDragSnippet();
        void CancelDragSnippet();
        /// <summary>
        /// State and CurrentWorkspace are settable through the interface, so any holder of the
        /// controller can replace them.
        /// </summary>
        ApplicationState State { get; set; }
        IWorkspace CurrentWorkspace { get; set; }
        List<IWorkspace> Workspaces { get; }
        void RenameCache(ClientQuery cache, string newName);
        void DuplicateCache(ClientQuery cache);
        void DeleteCache(ClientQuery cache);
        CacheUsageResult GetCacheUsage(string cacheName);
        void RenameParameter(DocumentParameter parameter, string newName);
        RunQueryResult RefreshAll(bool isForceRefresh);
        RunQueryResult RefreshQueries(RefreshParameter refreshParameter);
        bool IsReferenceExist(string referenceName);
        string GetColumnLabel(string connectionName, string customLabel);
        void ValidateDocumentConnections(bool alwaysShowDialog);
        RunQueryResult RefreshQueriesInControl(string controlName);
        DocumentParameter ResolveParameter(string controlName);
        void SaveDrillDown(ClientQuery query);
        void SaveDrillDownProject(string name, Project drillDownProject);
        void Shutdown();
        bool IsEnabled { get; set; }
        void RunCache(ClientQuery query);
        bool DeleteControl(string controlName);
        AtlasSnippet OpenSnippetDialog();
        Documentation GetDocumentation();
        void ShowVerifyConnectionDialog(VerifyConnectionViewModel verifyViewModel, string title, string subTitle);
    }

    /// <summary>
    /// A control can be selected either by its ControlEntry or by its name string.
    /// </summary>
    public interface IControlNavigation
    {
        List<ControlEntry> GetDocumentControls();
        void SelectControl(ControlEntry control);
        void SelectControl(string controlName);
        ControlEntry GetSelectedControl();
    }

    public interface IAddInCore : IControlNavigation
    {
        /// <summary>
        /// Returns a TaskScheduler that callers can pass to task continuations that must run on the
        /// host's UI thread.
        /// </summary>
        TaskScheduler GetUIScheduler();
        object GetActiveSelection();
        string GetControlText(object control);
        bool IsSameNamedRange(string address1, string address2);
        string[] GetControlNames();
        ReferenceResolverBase GetReferenceResolver();
        string PickRange(string label);
        /// <summary>
        /// The ValueChanged and SelectionChanged handlers receive the affected object typed as
        /// object. DocumentOpened carries no payload.
        /// </summary>
        event Action<object> ValueChanged;
        event Action<object> SelectionChanged;
        event Action DocumentOpened;
        void InsertField(string name);
        bool ContentNameExists(string contentName);
        void SetTextContent(string controlName, string text, bool isContextual);
        void RenameControlName(string oldName, string newName);
        IAddInDocument ActiveDocument { get; }
        /// <summary>
        /// IsBusy is read and written through the interface, so any component holding the core can
        /// change it.
        /// </summary>
        bool IsBusy { get; set; }
        event Action<IDropInfo> DropSnippet;
    }

    /// <summary>
    /// Uses the WPF MessageBoxButton, MessageBoxImage and MessageBoxResult types. Save and open
    /// dialogs return a FileInfo.
    /// </summary>
    public interface IAddInView
    {
        void ShowErrorMessage(string message, params Exception[] exceptions);
        void ShowInfoMessage(string message);
        MessageBoxResult ShowMessage(string message, string title, MessageBoxButton button, MessageBoxImage icon);
        FileInfo ShowSaveDialog(string title, string extension);
        /// <summary>
        /// Same as the two-argument overload, but also takes a suggested file name.
        /// </summary>
        FileInfo ShowSaveDialog(string title, string extension, string fileName);
        FileInfo ShowOpenDialog(string title, string extension);
        void ShowPopup(ShowDialogParameter parameter);
        void ShowPickControlDialog(PickControlViewModel viewModel);
        /// <summary>
        /// Takes the progress view model as object, together with the Action whose progress it
        /// reports.
        /// </summary>
        void ShowProgressDialog(object progressViewModel, Action action);
        CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Image RenderProject(Project project);
    }

    public interface IAddInDocument
    {
        /// <summary>
        /// FindPane and CreatePane are both keyed by TaskPaneId, so a document has at most one pane
        /// identity per dock side.
        /// </summary>
        IAtlasTaskPane FindPane(TaskPaneId id);
        IAtlasTaskPane CreatePane(TaskPaneId id);
        object Context { get; set; }
    }

    /// <summary>
    /// Each ribbon command is an IAddInButton. Load receives a title and the license capabilities.
    /// </summary>
    public interface IAddInRibbon
    {
        IAddInButton New { get; }
        IAddInButton Snippets { get; }
        IAddInButton CopySnippet { get; }
        IAddInButton PasteSnippet { get; }
        IAddInButton OpenSnippet { get; }
        IAddInButton ManageWorkspaces { get; }
        IAddInButton ManageSnippets { get; }
        IAddInButton DataInspector { get; }
        IAddInButton FilterInspector { get; }
        IAddInButton StyleInspector { get; }
        IAddInButton DrillDown { get; }
        IAddInButton Upload { get; }
        IAddInButton Refresh { get; }
        IAddInButton RefreshAll { get; }
        IAddInButton RefreshSelection { get; }
        IAddInButton Parameters { get; }
        IAddInButton Navigation { get; }
        IAddInButton CacheList { get; }
        IAddInButton ValidateConnections { get; }
        IAddInButton EditOptions { get; }
        void Load(string title, LicTypeAccessVisibility capabilities);
    }

    /// <summary>
    /// Visibility and enabled state are separate flags. Invoke is declared alongside the Clicked
    /// event.
    /// </summary>
    public interface IAddInButton
    {
        bool IsEnabled { get; set; }
        bool IsVisible { get; set; }
        event Action Clicked;
        void Invoke();
    }

    public interface IMainWindow
    {
        void CloseWindow();
        void SetWindowOwner(object childOwner);
    }

    /// <summary>
    /// The members match TaskPaneId by name and order, so both enums have Left 0, Right 1 and
    /// Bottom 2. A numeric cast between them works only while the two orders stay the same.
    /// </summary>
    public enum PaneDock
    {
        Left,
        Right,
        Bottom
    }

    public enum TaskPaneId
    {
        Left,
        Right,
        Bottom
    }

    /// <summary>
    /// IsWrapperFor tests whether this pane wraps a given pane object. Both the view model and the
    /// wrapped pane are typed as object.
    /// </summary>
    public interface IAtlasTaskPane
    {
        bool Visible { get; set; }
        bool IsWrapperFor(object pane);
        void SetViewModel(object viewModel);
        object GetViewModel();
        Rect GetDimensions();
        PaneDock Dock { get; }
    }

    /// <summary>
    /// The values are implicit, starting from 0 in declaration order: Balance is 0, Cache is 12,
    /// Unknown is 13 and Text is 15. The default value of this type is therefore Balance, not
    /// Unknown.
    /// </summary>
    public enum QueryPresentationType
    {
        Balance,
        ReportMatrix,
        ReportList,
        ReportPivotTable,
        ReportSummary,
        Table,
        Lookup,
        ChartBar,
        ChartLine,
        ChartArea,
        ChartPie,
        ChartScatter,
        Cache,
        // Used by the wizards (Wizards/QueryWizard.cs): a query whose presentation is not chosen yet.
        Unknown,
        // Used by the field editors (FieldEditors/FieldEditorsBuilder.cs): a filter query.
        Filter,
        // Used by CyriRen.Atlas6.Controls (054) QueryPresentationTypeLabelConverter: a query shown as text.
        Text,
    }

    /// <summary>
    /// Each insert method takes an error string and an isRefreshing flag, so one call covers both a
    /// first insert and a refresh, whether it succeeds or fails.
    /// </summary>
    public interface IRunQuery
    {
        void InsertReport(ClientQuery query, IQueryResult result, string error, bool isRefreshing);
        void InsertChart(ClientQuery query, IQueryResult result, string error, bool isRefreshing);
        void InsertFormula(ClientQuery query, string formula, string error, bool isRefreshing);
        void InsertLookup(ClientQuery query, string error, bool isRefreshing);
    }

    public enum UploadQueryType
    {
        Append,
        Update,
        FindReplace,
        Journal,
        Batch,
    }

    public enum NewObjectType
    {
        Balance,
        Table,
        Lookup,
        Field,
        List,
        Summary,
        Cache,
    }

    public interface IWindow
    {
        void Close();
        void Hide();
        void Unhide();
    }

    public interface IViewPopup
    {
        bool IsOpen { get; set; }
    }

    public interface IViewModelDialog
    {
        event Action CloseRequest;
    }

    public interface IHelpSource
    {
        Common.HelpViewModel Help { get; }
    }

    /// <summary>
    /// Connections lists the connections currently in use. ReplaceAll takes a sequence of
    /// replacement parameters and applies them in one call.
    /// </summary>
    public interface IReplaceQueryConnections
    {
        List<IDataConnection> Connections { get; }
        void ReplaceAll(IEnumerable<ReplaceConnectionParameter> replacements);
    }

    /// <summary>
    /// A style inspector exposes only a title.
    /// </summary>
    public interface IStyleInspector
    {
        string Title { get; }
    }
}
