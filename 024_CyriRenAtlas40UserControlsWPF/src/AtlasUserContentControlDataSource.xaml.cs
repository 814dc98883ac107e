/*
 * Shows the data sources, caches, saved queries and in-document upload templates of one data
 * connection as a checkable tree, and hands the checked item to the host. The host gets the item
 * either through the LoadDataSource and LoadSavedQuery events or by having it written into a Query
 * during UpdateQuery. Choosing a connection goes through the DataConnectionSelected setter to
 * LoadDataSources, then LoadDataSourceSettings, then RebuildDataSourceTree (BuildDatasourceNodes
 * followed by PopulateTree), then SelectMostRecent. The node lists searched by the FindNode_
 * methods are shared state that every rebuild replaces. SelectedItem and LastSelectedItem are
 * compared to decide whether a selection still has to be sent to the host. SetDataSourcePaneMode
 * chooses between the reporting tree and the upload tree and between the two user-setting sets,
 * and FilterQueries decides which nodes are visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.DataSourceCommand;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using System.Windows.Documents;
using Visibility = System.Windows.Visibility;
using TextBox = System.Windows.Controls.TextBox;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;
using System.Text;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlDataSource.xaml
    /// </summary>
    public partial class AtlasUserContentControlDataSource : AtlasUserContentControlBase, INotifyPropertyChanged, ISelectionChangedListener
    {
        /// <summary>
        /// Pane modes that decide which menu items are collapsed, whether data source nodes get
        /// checkboxes, and whether the reporting or the upload tree is built. The constructor picks
        /// TableUploadDesigner for Insert, TableColumns and FindReplace hosts and Reporting for
        /// every other host; the other modes are set by calling SetDataSourcePaneMode.
        /// </summary>
        public enum DataSourcePaneMode
        {
            Reporting,
            TableUploadDesigner,
            TableUploadRuntime,
            JournalUploadDesigner,
            JournalUploadRuntime,
        };

        /// <summary>
        /// Label resource keys. The static constructor fetches them all in one GetLabels call and
        /// stores each resolved text in the field of the same name without the _ID suffix.
        /// </summary>
        private static readonly string STR_INCLUDE_ID = "@LBL166";
        private static readonly string MENU_BROWSE_TABLE_ID = "@LBL192";
        private static readonly string MENU_REFRESH_TABLE_ID = "@LBL379";
        private static readonly string MENU_DELETE_CACHE_ID = "@LBL80";
        private static readonly string STR_RUN_QUERY_ID = "@LBL295";
        private static readonly string MENU_QUERY_MAKEDEFAULT_ID = "@LBL117";
        private static readonly string MENU_QUERY_SETDRILLDOWNDEFAULT_ID = "@LBL264";
        private static readonly string MENU_QUERY_RENAME_ID = "@LBL127";
        private static readonly string STRING_LASTEDIT_PREFIX_ID = "@LBL292";
        private static readonly string MENU_ITEM_QUERY_OPEN_ID = "@LBL179";
        private static readonly string REPORT_BASED_ON_ID = "@LBL403";
        private static readonly string MENU_ITEM_MENU_ID = "@LBL58";
        private static readonly string MENU_ITEM_GROUP_BY_ID = "@LBL337";
        private static readonly string MENU_ITEM_SAVED_QUERY_ID = "@LBL139";
        private static readonly string MENU_ITEM_OPTIONS_ID = "@LBL36";
        private static readonly string MENU_ITEM_EXPORT_ID = "@LBL217";
        private static readonly string MENU_ITEM_DUPLICATE_ID = "@LBL231";
        private static readonly string STR_SEARCH_ID = "@LBL207";
        private static readonly string STR_PRIVATE_ID = "@LBL23";
        private static readonly string STR_SHARED_ID = "@LBL354";
        private static readonly string STR_TEMPLATE_ID = "@LBL250";
        private static readonly string STR_JOURNAL_HEADER_ID = "@LBL128";
        private static readonly string STR_JOURNAL_LINES_ID = "@LBL129";
        private static readonly string STR_EDIT_DOCUMENT_TEMPLATES_ID = "@LBL398";
        private static readonly string STR_CREATE_USING_TEMPLATE_ID = "@LBL404";
        private static readonly string STR_ERROR_LOADING_FILE_ID = "@LBL329";
        private static readonly string STR_FIELDS_TO_REMOVE_ID = "@LBL345";

        /// <summary>
        /// Resolved include prefix; the static constructor joins it to each query type label to
        /// build the MENU_INCLUDE_ titles.
        /// </summary>
        private static string STR_INCLUDE;
        public static string MENU_BROWSE_TABLE;
        public static string MENU_REFRESH_TABLE;
        /// <summary>
        /// The initializer is replaced by the resolved label in the static constructor. The same
        /// string is used as the menu header in InitDataSourceMenu and as the header matched in
        /// ContextMenu_Clicked and DataSourceMenu_VisibleChanged, so all three stay in step.
        /// </summary>
        public static string MENU_DELETE_CACHE = "Delete cache";
        public static string STR_RUN_QUERY;
        public static string MENU_QUERY_MAKEDEFAULT;
        public static string MENU_QUERY_SETDRILLDOWNDEFAULT;
        public static string MENU_QUERY_RENAME;
        /// <summary>
        /// Ends with " :" once resolved; SetAsLastEdit splits header text on ':' so that an earlier
        /// prefix is dropped before the new one is added.
        /// </summary>
        public static string STRING_LASTEDIT_PREFIX;
        public static string MENU_ITEM_QUERY_OPEN;
        public static string REPORT_BASED_ON;
        public static string MENU_ITEM_MENU;
        public static string MENU_ITEM_GROUP_BY;
        public static string MENU_ITEM_SAVED_QUERY;
        public static string MENU_ITEM_OPTIONS;
        public static string MENU_ITEM_EXPORT;
        public static string MENU_ITEM_DUPLICATE;
        /// <summary>
        /// Built from two other labels rather than loaded directly. It is both the header of the
        /// browse item and the text ContextMenu_Clicked compares against.
        /// </summary>
        public static string MENU_QUERY_BROWSE;
        public static string STR_SEARCH;
        /// <summary>
        /// Static readonly fields with initializers may still be reassigned in the static
        /// constructor, which replaces these with resolved labels. They become the headers of the
        /// two upload root nodes.
        /// </summary>
        private static readonly string STR_EDIT_DOCUMENT_TEMPLATES = "Edit document templates";
        private static readonly string STR_CREATE_USING_TEMPLATE = "Create using template";
        public static readonly string STR_PRIVATE;
        public static readonly string STR_SHARED;
        public static readonly string STR_TEMPLATE;
        public static readonly string STR_JOURNAL_HEADER;
        public static readonly string STR_JOURNAL_LINES;
        /// <summary>
        /// Combined in the static constructor as template label, ": ", scope label; a template
        /// label "T" and a private label "P" give "T: P". Upload modes use them as the View menu
        /// headers.
        /// </summary>
        public static readonly string STR_PRIVATE_TEMPLATE;
        public static readonly string STR_SHARED_TEMPLATE;
        public static readonly string STR_ERROR_LOADING_FILE;
        public static readonly string STR_FIELDS_TO_REMOVE;
        /// <summary>
        /// Header checkbox that is currently checked. TreeViewItem_Checked uses it to keep at most
        /// one checked node in the whole tree.
        /// </summary>
        private CheckBox _selectedDSCheckBox;

        #region Menu command titles
        /// <summary>
        /// Titles for the saved-query type filters in the View menu, built in the static
        /// constructor and passed to the shared include command as its parameter.
        /// </summary>
        private static string MENU_INCLUDE_PIVOTTABLE;
        private static string MENU_INCLUDE_CROSSTAB;
        private static string MENU_INCLUDE_SUMMARY;
        private static string MENU_INCLUDE_LIST;
        private static string MENU_INCLUDE_APPEND;
        private static string MENU_INCLUDE_TABLE_COLUMNS;
        private static string MENU_INCLUDE_FIND_REPLACE;
        #endregion

        /// <summary>
        /// Image keys resolved through ClientUtility.ImageGet or IconGet when nodes and menu items
        /// are built.
        /// </summary>
        public static string IMAGE_DATASOURCE_LEAF = "treedatasource";
        public static string IMAGE_DATASOURCE_DISABLED = "datasourceDisabled";
        public static string IMAGE_DATASOURCE_CACHE = "DataSource_Cache";
        public static string IMAGE_DATASOURCE_TOPN = "DataSource_TopN";
        public static string IMAGE_DATASOURCE_SAVEDQUERY = "datasourcesavedquery";
        public static string IMAGE_DATASOURCE_LASTEDIT = "datasourcelastedit";
        public static string IMAGE_DATASOURCE_SYSTEMNAME = "datasourcesysname";

        public const string IMAGE_DATASOURCE_GROUPBY = "bluefolderopen";
        public const string IMAGE_SHARED_SUFFIX = "_shared";
        public const string IMAGE_LOCAL_SUFFIX = "_local";
        public const string IMAGE_CACHE = "cache";
        public static string IMAGE_BROWSE = "browse";
        public const string MENU_PROPERTIES = "Properties";

        /// <summary>
        /// Standard file dialog filter in "description|pattern" form, shared by the Open and Export
        /// dialogs for data source settings files.
        /// </summary>
        public static string STRING_FILTER_DIALOG_EXTENSION = string.Format("Atlas 5.0 DataSource Settings|*.{0}", AtlasDataSourceSettings.Extension);

        /// <summary>
        /// Backing delegates for the two public events; OnLoadDataSource and OnLoadSavedQuery
        /// invoke them directly after a null check.
        /// </summary>
        AtlasUserContentControlDataSourceLoadDataSource _loadDataSource;
        AtlasUserContentControlSavedQueryLoadSavedQuery _loadSavedQuery;
        /// <summary>
        /// Settings file contents for the current connection; read through DataSourceEntries, which
        /// creates an empty instance on first access.
        /// </summary>
        private AtlasDataSourceSettings _dataSourceEntries;
        private AtlasUserSettings _userSettings;
        /// <summary>
        /// Root collection bound to trvDataSource.ItemsSource. Its default collection view carries
        /// the FilterQueries filter.
        /// </summary>
        private readonly ObservableCollection<TreeViewItem> _dataSourceTreeNodes = new ObservableCollection<TreeViewItem>();
        private HostTypes _hostType = HostTypes.Worksheet;
        /// <summary>
        /// Every DataSourceTVI made by NodeCreate_DataSource, usable or not, including the extra
        /// nodes built for in-document templates. FindNode_DataSource searches this list, so a node
        /// missing from it can't be selected or found.
        /// </summary>
        protected List<DataSourceTVI> _datasourceNodes = new List<DataSourceTVI>();
        /// <summary>
        /// Group header nodes created by BuildList_Group for the active grouping.
        /// </summary>
        private readonly List<TreeViewItem> _groupNodes = new List<TreeViewItem>();
        /// <summary>
        /// Saved query nodes of the current connection. BuildList_SavedQueries replaces the list as
        /// a whole, and changing the connection clears it.
        /// </summary>
        private List<SavedQueryTVI> _savedQueryNodes = new List<SavedQueryTVI>();
        /// <summary>
        /// Query types whose saved queries and templates are listed. BuildList_SavedQueries puts
        /// the host's own type at index 0 whenever it is missing, so unchecking that type in the
        /// View menu does not remove it for long.
        /// </summary>
        private readonly List<QueryType> _savedQueryFilter = new List<QueryType>();
        /// <summary>
        /// Lower-cased search text. FilterQueries clears and restores it while it filters the
        /// children of a matching node.
        /// </summary>
        private string _currentSearchText = string.Empty;
        /// <summary>
        /// Mapped through FindNode_ByTVI on read and write; IsSelectionChanged compares it with
        /// _selectedItem.
        /// </summary>
        private TreeViewItem _lastSelectedItem;
        private TreeViewItem _selectedItem;
        /// <summary>
        /// Backing field of FocusedTreeViewItem, the node with keyboard focus that context and
        /// toolbar commands act on. It is separate from the checked node held in _selectedItem.
        /// </summary>
        private TreeViewItem _treeItemSelection;
        /// <summary>
        /// Re-entry guard for Event_GroupBy, because unchecking the other group items inside that
        /// method can raise the group command again.
        /// </summary>
        private bool _isGroupProcess;
        /// <summary>
        /// Navigation pane index at which this control was last visible; -1 until then. Leaving
        /// that index is what commits the selection to the host.
        /// </summary>
        private int datasourceNavigationPaneIndex = -1;
        /// <summary>
        /// Data source nodes whose group key is empty. They are attached to the root instead of
        /// under a group header.
        /// </summary>
        private List<TreeViewItem> _ungroupedDataSources = new List<TreeViewItem>();
        /// <summary>
        /// BuildList_SavedQueries removes each node in this list from its parent and then empties
        /// the list.
        /// </summary>
        private List<TreeViewItem> _queryGroupList = new List<TreeViewItem>();
        private List<CacheTVI> _cacheNodes = new List<CacheTVI>();
        /// <summary>
        /// MRU settings file paths for the current config and connection, and the menu items
        /// generated from them; the items are kept so the next rebuild can remove them from miMenu.
        /// </summary>
        private List<string> _mostRecentDSSettings = new List<string>();
        private List<MenuItem> _mostRecentDSMenuItems = new List<MenuItem>();
        /// <summary>
        /// Names of recently edited data sources, newest first, cut down to MostRecentLimit by
        /// SetMostRecentDataSource.
        /// </summary>
        private List<string> _mostRecentDataSources = new List<string>();
        /// <summary>
        /// Kept as fields because ContextMenu_Clicked identifies these items by reference and
        /// UpdateQueryMenuVisibility shows or hides them by the focused query's scope.
        /// </summary>
        private MenuItem miContext_CopyQueryToShared = new MenuItem { Header = AtlasContentControlMenuString.MENU_COPY_TO_SHARED };
        private MenuItem miContext_MoveQueryToShared = new MenuItem { Header = AtlasContentControlMenuString.MENU_MOVE_TO_SHARED };
        private MenuItem miContext_MoveQueryToPrivate = new MenuItem { Header = AtlasContentControlMenuString.MENU_MOVE_TO_PRIVATE };
        private MenuItem miContext_CopyQueryToPrivate = new MenuItem { Header = AtlasContentControlMenuString.MENU_COPY_TO_PRIVATE };
        private MenuItem miContext_QueryProperties = new MenuItem { Header = AtlasContentControlMenuString.MENU_PROPERTIES };
        /// <summary>
        /// Template nodes that NodeCreate_UploadTemplate reuses, looked up by title.
        /// </summary>
        private readonly List<UploadTemplateTVI> _uploadTemplateNodes = new List<UploadTemplateTVI>();

        /// <summary>
        /// Re-entry guard for the DataConnectionSelected setter. Setting
        /// lstDataConnection.SelectedItem inside the setter raises
        /// lstDataConnection_SelectionChanged, which assigns the setter again.
        /// </summary>
        private bool _settingDataConnection;
        private DataConnection _dataConnectionSelected;
        /// <summary>
        /// Mode flags written by SetDataSourcePaneMode: node checkboxes, saved query title display,
        /// reporting or upload tree, MRU highlighting, and which user-setting set is used.
        /// </summary>
        protected bool _isDataSourceNodesCheckable;
        protected bool _isShowSavedQueryNodeTitle;
        protected bool _isPopulateTreeForReporting;
        protected bool _isDisplayMostRecentDataSources;
        protected bool _isUploadMode;
        /// <summary>
        /// Kept so NodeCreate_UploadTemplate can give template nodes the in-document menu only in
        /// designer modes.
        /// </summary>
        private DataSourcePaneMode _dataSourcePaneMode;
        /// <summary>
        /// Three context menus. ContextMenu_Clicked decides what a click means by which of these is
        /// the item's parent.
        /// </summary>
        protected ContextMenu _dataSourceMenu;
        private ContextMenu _savedQueryMenu;
        private ContextMenu _inDocMenu;
        /// <summary>
        /// Show-system-names item of the data source menu; its check and header are refreshed each
        /// time that menu's visibility changes.
        /// </summary>
        private MenuItem _menuShowSystemNames;

        /// <summary>
        /// The two fixed roots of the upload tree, created once by InitializeUploadRootNodes and
        /// added back to the root on every upload populate.
        /// </summary>
        private TreeViewItem _tviUploadEditDocumentTemplates;
        private TreeViewItem _tviUploadCreateTemplates;
        /// <summary>
        /// Re-entry guard for JournalSelectionChecked, whose own IsChecked changes raise the
        /// handler again.
        /// </summary>
        private bool _isProcessingJournalSelectionCheck;

        #region Command objects
        /// <summary>
        /// Static command objects shared by every instance and bound to the XAML menu items in
        /// AttachCommandToMenu.
        /// </summary>
        private static readonly CommandModel _commandMenuOpen;
        private static readonly CommandModel _commandMenuSaveAs;
        private static readonly CommandModel _commandMenuRefresh;
        private static readonly CommandModel _commandMenuRunDesigner;

        private static readonly CommandModel _commandGroupBy;

        private static readonly CommandModel _commandQueryDefaultQuery;
        private static readonly CommandModel _commandQueryDefaultDrillDown;
        private static readonly CommandModel _commandQueryBrowseQuery;
        private static readonly CommandModel _commandQueryOpen;
        private static readonly CommandModel _commandQueryExport;
        private static readonly CommandModel _commandQueryDuplicate;
        private static readonly CommandModel _commandQueryRename;
        private static readonly CommandModel _commandQueryDelete;
        private static readonly CommandModel _commandQueryCopyToShared;
        private static readonly CommandModel _commandQueryMoveToShared;
        private static readonly CommandModel _commandQueryCopyToPrivate;
        private static readonly CommandModel _commandQueryProperties;

        private static readonly CommandModel _commandShowSavedQueriesPrivate;
        private static readonly CommandModel _commandShowSavedQueriesShared;
        private static readonly CommandModel _commandShowCache;
        private static readonly CommandModel _commandShowAll;
        private static readonly CommandModel _commandShowSystemNames;
        private static readonly CommandModel _commandSortBySystemName;

        /// <summary>
        /// One command serves all the Include items; the title passed to BindCommandToMenu tells
        /// the items apart.
        /// </summary>
        private static readonly CommandModel _commandInclude;
        #endregion

        /// <summary>
        /// Runs once per type. The labels are assigned before the commands are built, because
        /// several command titles, and MENU_QUERY_BROWSE, are made from those labels.
        /// </summary>
        static AtlasUserContentControlDataSource()
        {
            // Load labels
            var labels = AtlasLabelResource.GetLabels(new List<string>
                {
                    STR_INCLUDE_ID, 
                    MENU_BROWSE_TABLE_ID, 
                    MENU_REFRESH_TABLE_ID, 
                    STR_RUN_QUERY_ID, 
                    MENU_QUERY_MAKEDEFAULT_ID, 
                    MENU_QUERY_SETDRILLDOWNDEFAULT_ID, 
                    MENU_QUERY_RENAME_ID, 
                    STRING_LASTEDIT_PREFIX_ID, 
                    MENU_ITEM_QUERY_OPEN_ID, 
                    REPORT_BASED_ON_ID, 
                    MENU_ITEM_MENU_ID, 
                    MENU_ITEM_GROUP_BY_ID, 
                    MENU_ITEM_SAVED_QUERY_ID, 
                    MENU_ITEM_OPTIONS_ID,
                    MENU_ITEM_EXPORT_ID,
                    MENU_ITEM_DUPLICATE_ID,
                    STR_SEARCH_ID,
                    STR_PRIVATE_ID,
                    STR_SHARED_ID,
                    STR_TEMPLATE_ID,
                    STR_JOURNAL_HEADER_ID,
                    STR_JOURNAL_LINES_ID,
                    STR_EDIT_DOCUMENT_TEMPLATES_ID,
                    STR_CREATE_USING_TEMPLATE_ID,
                    STR_ERROR_LOADING_FILE_ID,
                    STR_FIELDS_TO_REMOVE_ID,
                    MENU_DELETE_CACHE_ID
                });
            
            // Each field takes the text stored under its key in the dictionary returned by
            // GetLabels.
            STR_INCLUDE = labels[STR_INCLUDE_ID];
            MENU_BROWSE_TABLE = labels[MENU_BROWSE_TABLE_ID];
            MENU_REFRESH_TABLE = labels[MENU_REFRESH_TABLE_ID];
            MENU_DELETE_CACHE = labels[MENU_DELETE_CACHE_ID];
            STR_RUN_QUERY = labels[STR_RUN_QUERY_ID];
            MENU_QUERY_MAKEDEFAULT = labels[MENU_QUERY_MAKEDEFAULT_ID];
            MENU_QUERY_SETDRILLDOWNDEFAULT = labels[MENU_QUERY_SETDRILLDOWNDEFAULT_ID];
            MENU_QUERY_RENAME = labels[MENU_QUERY_RENAME_ID];
            // A resolved label "X" becomes "X :".
            STRING_LASTEDIT_PREFIX = labels[STRING_LASTEDIT_PREFIX_ID] + " :";
            MENU_ITEM_QUERY_OPEN = labels[MENU_ITEM_QUERY_OPEN_ID];
            REPORT_BASED_ON = labels[REPORT_BASED_ON_ID];
            MENU_ITEM_MENU = labels[MENU_ITEM_MENU_ID];
            MENU_ITEM_GROUP_BY = labels[MENU_ITEM_GROUP_BY_ID];
            MENU_ITEM_SAVED_QUERY = labels[MENU_ITEM_SAVED_QUERY_ID];
            MENU_ITEM_OPTIONS = labels[MENU_ITEM_OPTIONS_ID];
            MENU_ITEM_EXPORT = labels[MENU_ITEM_EXPORT_ID] + "...";
            MENU_ITEM_DUPLICATE = labels[MENU_ITEM_DUPLICATE_ID] + "...";
            // With browse label "A" and run-query label "B" this gives "A ( B ) ", trailing space
            // included; ContextMenu_Clicked compares against this exact text.
            MENU_QUERY_BROWSE = MENU_BROWSE_TABLE + " ( " + STR_RUN_QUERY + " ) ";
            STR_SEARCH = labels[STR_SEARCH_ID];
            STR_PRIVATE = labels[STR_PRIVATE_ID];
            STR_SHARED = labels[STR_SHARED_ID];
            STR_TEMPLATE = labels[STR_TEMPLATE_ID];
            STR_JOURNAL_HEADER = labels[STR_JOURNAL_HEADER_ID];
            STR_JOURNAL_LINES = labels[STR_JOURNAL_LINES_ID];
            STR_EDIT_DOCUMENT_TEMPLATES = labels[STR_EDIT_DOCUMENT_TEMPLATES_ID];
            STR_CREATE_USING_TEMPLATE = labels[STR_CREATE_USING_TEMPLATE_ID];
            // Template label "T" and private label "P" give "T: P"; the shared form is built the
            // same way.
            STR_PRIVATE_TEMPLATE = STR_TEMPLATE + ": " + STR_PRIVATE;
            STR_SHARED_TEMPLATE = STR_TEMPLATE + ": " + STR_SHARED;
            STR_ERROR_LOADING_FILE = labels[STR_ERROR_LOADING_FILE_ID];
            STR_FIELDS_TO_REMOVE = labels[STR_FIELDS_TO_REMOVE_ID];

            // Command objects
            _commandMenuOpen = new DataSourceMenuOpenCommand(AtlasContentControlMenuString.MENU_OPEN);
            // Each command is created with the same title that AttachCommandToMenu later passes
            // for its menu item.
            _commandMenuSaveAs = new DataSourceMenuExportCommand(AtlasContentControlMenuString.MENU_SAVE_AS);
            _commandMenuRefresh = new DataSourceMenuRefreshCommand(AtlasContentControlMenuString.MENU_REFRESH);
            _commandMenuRunDesigner = new DataSourceMenuRunDesignerCommand(AtlasContentControlMenuString.MENU_RUN_DESIGNER);

            _commandGroupBy = new DataSourceGroupByCommand(AtlasContentControlMenuString.MENU_GROUPBY);

            _commandQueryDefaultQuery = new DataSourceQueryDefaultQueryCommand(AtlasUserContentControlDataSource.MENU_QUERY_MAKEDEFAULT);
            _commandQueryDefaultDrillDown = new DataSourceQueryDefaultDrillDownCommand(AtlasUserContentControlDataSource.MENU_QUERY_SETDRILLDOWNDEFAULT);
            _commandQueryBrowseQuery = new DataSourceQueryBrowseQueryCommand(AtlasUserContentControlDataSource.MENU_QUERY_BROWSE);
            _commandQueryOpen = new DataSourceQueryOpenCommand(AtlasContentControlMenuString.MENU_OPEN);
            _commandQueryExport = new DataSourceQueryExportCommand(AtlasContentControlMenuString.MENU_EXPORT);
            _commandQueryDuplicate = new DataSourceQueryDuplicateCommand(AtlasContentControlMenuString.MENU_ITEM_DUPLICATE);
            _commandQueryRename = new DataSourceQueryRenameCommand(AtlasContentControlMenuString.MENU_RENAME);
            _commandQueryDelete = new DataSourceQueryDeleteCommand(AtlasContentControlMenuString.MENU_DELETE);
            _commandQueryCopyToShared = new DataSourceQueryCopyToSharedCommand(AtlasContentControlMenuString.MENU_COPY_TO_SHARED);
            _commandQueryMoveToShared = new DataSourceQueryMoveToSharedCommand(AtlasContentControlMenuString.MENU_MOVE_TO_SHARED);
            _commandQueryCopyToPrivate = new DataSourceQueryCopyToPrivateCommand(AtlasContentControlMenuString.MENU_COPY_TO_PRIVATE);
            _commandQueryProperties = new DataSourceQueryPropertiesCommand(AtlasContentControlMenuString.MENU_PROPERTIES);

            _commandShowSavedQueriesPrivate = new DataSourceViewPrivateQueriesCommand(AtlasContentControlMenuString.MENU_SHOW_SAVED_QUERIES_PRIVATE);
            _commandShowSavedQueriesShared = new DataSourceViewSharedQueriesCommand(AtlasContentControlMenuString.MENU_SHOW_SAVED_QUERIES_SHARED);
            _commandShowCache = new DataSourceViewCacheCommand(AtlasContentControlMenuString.MENU_SHOW_CACHE);
            _commandShowAll = new DataSourceViewShowAllCommand(AtlasContentControlMenuString.MENU_SHOW_ALL);
            _commandShowSystemNames = new DataSourceViewShowSystemNamesCommand(AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES);

            _commandInclude = new DataSourceViewIncludeCommand(AtlasContentControlMenuString.MENU_INCLUDE);
            _commandSortBySystemName = new DataSourceViewSortBySystemNameCommand(AtlasContentControlMenuString.MENU_VIEW_SORT_BY_SYSTEM_NAME);
            
            /*
             * Dynamically create command menu items
             */
            
            // Include commands
            MENU_INCLUDE_PIVOTTABLE = STR_INCLUDE + ": " + ClientHelper.GetQueryTypeLabel(QueryType.PivotTable);
            // The first four titles join with ": " and the last three with ":"; each title is
            // passed as-is to BindCommandToMenu for its View menu item.
            MENU_INCLUDE_CROSSTAB = STR_INCLUDE + ": " + ClientHelper.GetQueryTypeLabel(QueryType.CrossTab);
            MENU_INCLUDE_SUMMARY = STR_INCLUDE + ": " + ClientHelper.GetQueryTypeLabel(QueryType.ReportSummary);
            MENU_INCLUDE_LIST = STR_INCLUDE + ": " + ClientHelper.GetQueryTypeLabel(QueryType.ReportList);
            MENU_INCLUDE_APPEND = STR_INCLUDE + ":" + ClientHelper.GetQueryTypeLabel(QueryType.Insert);
            MENU_INCLUDE_TABLE_COLUMNS = STR_INCLUDE + ":" + ClientHelper.GetQueryTypeLabel(QueryType.TableColumns);
            MENU_INCLUDE_FIND_REPLACE = STR_INCLUDE + ":" + ClientHelper.GetQueryTypeLabel(QueryType.FindReplace);
        }

        /// <summary>
        /// Subscribing uses a compare-exchange loop. The loop builds a combined delegate from the
        /// value read, stores it only if the field still holds that value, and otherwise retries
        /// with the newer value, so concurrent subscriptions don't overwrite each other.
        /// </summary>
        public event AtlasUserContentControlDataSourceLoadDataSource LoadDataSource
        {
            add
            {
                AtlasUserContentControlDataSourceLoadDataSource _prevHandler;
                AtlasUserContentControlDataSourceLoadDataSource _newHandler;
                AtlasUserContentControlDataSourceLoadDataSource _currHandler = this._loadDataSource;

                do
                {
                    _prevHandler = _currHandler;
                    // Delegate.Combine with a null first argument returns the new handler alone,
                    // so the first subscriber needs no special case.
                    _newHandler = (AtlasUserContentControlDataSourceLoadDataSource)Delegate.Combine(_prevHandler, value);
                    // CompareExchange returns the field's value before the call, so the loop ends
                    // once that value equals the one the combination was built from.
                    _currHandler = System.Threading.Interlocked.CompareExchange<AtlasUserContentControlDataSourceLoadDataSource>(ref this._loadDataSource, _newHandler, _prevHandler);
                }
                while (_currHandler != _prevHandler);
            }
            remove
            {
                AtlasUserContentControlDataSourceLoadDataSource _prevHandler;
                AtlasUserContentControlDataSourceLoadDataSource _newHandler;
                AtlasUserContentControlDataSourceLoadDataSource _currHandler = this._loadDataSource;

                do
                {
                    _prevHandler = _currHandler;
                    // Delegate.Remove drops the last matching invocation list entry and returns
                    // the list unchanged when the handler isn't in it; removing the last handler
                    // leaves null.
                    _newHandler = (AtlasUserContentControlDataSourceLoadDataSource)Delegate.Remove(_prevHandler, value);
                    _currHandler = System.Threading.Interlocked.CompareExchange<AtlasUserContentControlDataSourceLoadDataSource>(ref this._loadDataSource, _newHandler, _prevHandler);
                }
                while (_currHandler != _prevHandler);
            }
        }

        /// <summary>
        /// Same lock-free subscribe and unsubscribe loop as LoadDataSource, for the saved query
        /// event.
        /// </summary>
        public event AtlasUserContentControlSavedQueryLoadSavedQuery LoadSavedQuery
        {
            add
            {
                AtlasUserContentControlSavedQueryLoadSavedQuery _prevHandler;
                AtlasUserContentControlSavedQueryLoadSavedQuery _newHandler;
                AtlasUserContentControlSavedQueryLoadSavedQuery _currHandler = this._loadSavedQuery;

                do
                {
                    _prevHandler = _currHandler;
                    _newHandler = (AtlasUserContentControlSavedQueryLoadSavedQuery)Delegate.Combine(_prevHandler, value);
                    _currHandler = System.Threading.Interlocked.CompareExchange<AtlasUserContentControlSavedQueryLoadSavedQuery>(ref this._loadSavedQuery, _newHandler, _prevHandler);
                }
                while (_currHandler != _prevHandler);
            }
            remove
            {
                AtlasUserContentControlSavedQueryLoadSavedQuery _prevHandler;
                AtlasUserContentControlSavedQueryLoadSavedQuery _newHandler;
                AtlasUserContentControlSavedQueryLoadSavedQuery _currHandler = this._loadSavedQuery;

                do
                {
                    _prevHandler = _currHandler;
                    _newHandler = (AtlasUserContentControlSavedQueryLoadSavedQuery)Delegate.Remove(_prevHandler, value);
                    _currHandler = System.Threading.Interlocked.CompareExchange<AtlasUserContentControlSavedQueryLoadSavedQuery>(ref this._loadSavedQuery, _newHandler, _prevHandler);
                }
                while (_currHandler != _prevHandler);
            }
        }

        /// <summary>
        /// Selected connection. The setter mirrors it into the combo box, remembers it in
        /// LastSelectedConnectionName, clears the saved query nodes of the old connection, and
        /// reloads the data source tree.
        /// </summary>
        private DataConnection DataConnectionSelected
        {
            get
            {
                return _dataConnectionSelected;
            }

            set
            {
                // Nested calls, caused by the combo box selection change that this setter itself
                // triggers, return at once.
                if (_settingDataConnection)
                {
                    return;
                }
                
                _settingDataConnection = true;
                _dataConnectionSelected = value;

                // Saved query nodes belong to the old connection, so they are dropped before
                // anything is rebuilt.
                _savedQueryNodes.Clear();

                if (DataConnectionSelected != null)
                {
                    // Finds the combo item with the same connection name. A connection missing
                    // from the list is appended so it can still be shown as selected.
                    DataConnection newSelection = lstDataConnection.Items.Cast<DataConnection>().Where(conn => conn.AreEqual(DataConnectionSelected.ConnectionName)).FirstOrDefault();

                    if (newSelection == null)
                    {
                        newSelection = DataConnectionSelected;
                        lstDataConnection.Items.Add(newSelection);
                    }
                    
                    // This raises the combo's SelectionChanged, which calls back into this setter;
                    // the guard turns that call into a no-op.
                    lstDataConnection.SelectedItem = newSelection;
                    DataConnectionValid = true;
                    // Save last selected connection
                    LastSelectedConnectionName = DataConnectionSelected.ConnectionName;
                }
                else
                {
                    lstDataConnection.SelectedItem = null;
                    DataConnectionValid = false;
                    LastSelectedConnectionName = string.Empty;
                }
                // Clears the checked selection; FindNode_ByTVI(null) gives null.
                SelectedItem = null;
                if (DataConnectionSelected != null)
                {
                    // LoadDataSources reaches user settings through
                    // GetActiveUserDataSourceSettings, so it runs only once the host has them.
                    if (_host.UserSettings != null)
                    {
                        LoadDataSources();
                    }
                    // Keeps the current query on the new connection and on the host's query type.
                    if (_query != null)
                    {
                        _query.DataConnection = new CyriRen.Atlas40.AtlasCommon.Type.DataConnection() { Name = DataConnectionSelected.ConnectionName };
                        _query.QueryType = _host.QueryType;
                    }
                }
                else
                {
                    // With no connection the MRU menu is rebuilt for an empty connection name.
                    PopulateMostRecentDataSourceList();
                }
                _settingDataConnection = false;
            }
        }

        /// <summary>
        /// Puts resolved label texts into the XAML controls and menu headers.
        /// </summary>
        private void InitializeLabels()
        {
            lblSearchIn.Content = REPORT_BASED_ON;

            miMenu.Header = MENU_ITEM_MENU;
            miGroupBy.Header = MENU_ITEM_GROUP_BY;
            miQuery.Header = MENU_ITEM_SAVED_QUERY;
            miView.Header = MENU_ITEM_OPTIONS;

            miQuery_Open.Header = MENU_ITEM_QUERY_OPEN;
            miQuery_Export.Header = MENU_ITEM_EXPORT;
            miQuery_Duplicate.Header = MENU_ITEM_DUPLICATE;
            miQuery_MovePrivate.Header = AtlasContentControlMenuString.MENU_MOVE_TO_PRIVATE;

            lblHeaderLabel.Content = STR_JOURNAL_HEADER;
            lblLinesLabel.Content = STR_JOURNAL_LINES;
        }

        /// <summary>
        /// Binds each XAML menu item to its shared command, with the title used as the command
        /// parameter, then sets the icons of four include items.
        /// </summary>
        private void AttachCommandToMenu()
        {
            // DataSource menu
            BindCommandToMenu(miMenu_Open, _commandMenuOpen, AtlasContentControlMenuString.MENU_OPEN);
            BindCommandToMenu(miMenu_Export, _commandMenuSaveAs, AtlasContentControlMenuString.MENU_SAVE_AS);
            BindCommandToMenu(miMenu_Refresh, _commandMenuRefresh, AtlasContentControlMenuString.MENU_REFRESH);
            BindCommandToMenu(miMenu_RunDesigner, _commandMenuRunDesigner, AtlasContentControlMenuString.MENU_RUN_DESIGNER);

            // Groupby menu
            BindCommandToMenu(miGroupBy_TableName, _commandGroupBy, AtlasContentControlMenuString.MENU_GROUPBY);

            // SavedQuery menu
            BindCommandToMenu(miQuery_QueryDefault, _commandQueryDefaultQuery, AtlasUserContentControlDataSource.MENU_QUERY_MAKEDEFAULT);
            BindCommandToMenu(miQuery_DrillDownDefault, _commandQueryDefaultDrillDown, AtlasUserContentControlDataSource.MENU_QUERY_SETDRILLDOWNDEFAULT);
            BindCommandToMenu(miQuery_BrowseQuery, _commandQueryBrowseQuery, AtlasUserContentControlDataSource.MENU_QUERY_BROWSE);
            BindCommandToMenu(miQuery_Open, _commandQueryOpen, AtlasContentControlMenuString.MENU_OPEN);
            BindCommandToMenu(miQuery_Export, _commandQueryExport, AtlasContentControlMenuString.MENU_EXPORT);
            BindCommandToMenu(miQuery_Duplicate, _commandQueryDuplicate, AtlasContentControlMenuString.MENU_ITEM_DUPLICATE);
            BindCommandToMenu(miQuery_Rename, _commandQueryRename, AtlasContentControlMenuString.MENU_RENAME);
            BindCommandToMenu(miQuery_Delete, _commandQueryDelete, AtlasContentControlMenuString.MENU_DELETE);
            BindCommandToMenu(miQuery_CopyShared, _commandQueryCopyToShared, AtlasContentControlMenuString.MENU_COPY_TO_SHARED);
            BindCommandToMenu(miQuery_MoveShared, _commandQueryMoveToShared, AtlasContentControlMenuString.MENU_MOVE_TO_SHARED);
            BindCommandToMenu(miQuery_CopyPrivate, _commandQueryCopyToPrivate, AtlasContentControlMenuString.MENU_COPY_TO_PRIVATE);
            BindCommandToMenu(miQuery_Properties, _commandQueryProperties, AtlasContentControlMenuString.MENU_PROPERTIES);

            // View menu
            BindCommandToMenu(miView_ShowPrivate, _commandShowSavedQueriesPrivate, AtlasContentControlMenuString.MENU_SHOW_SAVED_QUERIES_PRIVATE);
            BindCommandToMenu(miView_ShowShared, _commandShowSavedQueriesShared, AtlasContentControlMenuString.MENU_SHOW_SAVED_QUERIES_SHARED);
            BindCommandToMenu(miView_ShowCache, _commandShowCache, AtlasContentControlMenuString.MENU_SHOW_CACHE);
            BindCommandToMenu(miView_ShowAll, _commandShowAll, AtlasContentControlMenuString.MENU_SHOW_ALL);
            BindCommandToMenu(miView_ShowSystemNames, _commandShowSystemNames, AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES);
            BindCommandToMenu(miView_SortBySystemName, _commandSortBySystemName, AtlasContentControlMenuString.MENU_VIEW_SORT_BY_SYSTEM_NAME);

            // View menu : Saved query filters
            BindCommandToMenu(miView_IncludePivotTable, _commandInclude, MENU_INCLUDE_PIVOTTABLE);
            BindCommandToMenu(miView_IncludeCrossTab, _commandInclude, MENU_INCLUDE_CROSSTAB);
            BindCommandToMenu(miView_IncludeSummary, _commandInclude, MENU_INCLUDE_SUMMARY);
            BindCommandToMenu(miView_IncludeList, _commandInclude, MENU_INCLUDE_LIST);
            BindCommandToMenu(miView_IncludeAppend, _commandInclude, MENU_INCLUDE_APPEND);
            BindCommandToMenu(miView_IncludeTableColumns, _commandInclude, MENU_INCLUDE_TABLE_COLUMNS);
            BindCommandToMenu(miView_IncludeFindReplace, _commandInclude, MENU_INCLUDE_FIND_REPLACE);

            // Set icon for include
            miView_IncludePivotTable.Icon = AtlasUserControlHelper.Icon(ClientUtility.ImageGet(((QueryType)QueryType.PivotTable).ToString()));
            miView_IncludeSummary.Icon = AtlasUserControlHelper.Icon(ClientUtility.ImageGet(((QueryType)QueryType.ReportSummary).ToString()));
            miView_IncludeList.Icon = AtlasUserControlHelper.Icon(ClientUtility.ImageGet(((QueryType)QueryType.ReportList).ToString()));
            miView_IncludeCrossTab.Icon = AtlasUserControlHelper.Icon(ClientUtility.ImageGet(((QueryType)QueryType.CrossTab).ToString()));
        }

        /// <summary>
        /// Gets or sets last selected tree view item.
        /// </summary>
        protected TreeViewItem LastSelectedItem
        {
            // Both accessors map through FindNode_ByTVI, so what is stored and returned is the
            // matching node from the current node lists. A node that is no longer listed, or a
            // group node, becomes null.
            get
            {
                return FindNode_ByTVI(_lastSelectedItem);
            }

            set
            {
                TreeViewItem node = FindNode_ByTVI(value);
                _lastSelectedItem = node;
            }
        }

        /// <summary>
        /// Checked node, stored and returned through FindNode_ByTVI like LastSelectedItem.
        /// TreeViewItem_Checked writes it, and GetSelectedDataSource reads it.
        /// </summary>
        public TreeViewItem SelectedItem
        {
            get
            {
                return FindNode_ByTVI(_selectedItem);
            }

            set
            {
                TreeViewItem node = FindNode_ByTVI(value);
                _selectedItem = node;
            }
        }

        /// <summary>
        /// Query type of the host control.
        /// </summary>
        public QueryType QueryType
        {
            get { return _host.QueryType; }
        }

        /// <summary>
        /// Finds the current list instance equal to the given node. The node types are tested in
        /// the order shown and the first match decides; any other TreeViewItem, or null, gives
        /// null.
        /// </summary>
        public TreeViewItem FindNode_ByTVI(TreeViewItem tvi)
        {
            TreeViewItem node = null;
            if (tvi != null)
            {
                if (tvi is DataSourceTVI)
                {
                    node = FindNode_DataSource(tvi as DataSourceTVI);
                }
                else if (tvi is SavedQueryTVI)
                {
                    node = FindNode_SavedQuery(tvi as SavedQueryTVI);
                }
                else if (tvi is CacheTVI)
                {
                    node = FindNode_Cache(tvi as CacheTVI);
                }
                else if (tvi is UploadTemplateTVI)
                {
                    node = FindNode_UploadTemplate(tvi as UploadTemplateTVI);
                }
            }
            return node;
        }

        /// <summary>
        /// The order matters: InitializeComponent creates the named XAML elements that every later
        /// step touches, the pane mode has to be set before the menus are built, and the connection
        /// list is filled last so that selecting a connection can load the tree.
        /// </summary>
        public AtlasUserContentControlDataSource(AtlasUserControlBase host)
        {
            ContentType = AtlasContentControlType.DataSource;
            InitializeComponent();

            // Binds the tree to the root collection that PopulateTree refills.
            trvDataSource.ItemsSource = _dataSourceTreeNodes;

            _host = host;

            // These three host types open the pane in the table upload designer mode.
            if (_host.QueryType.Equals(QueryType.Insert) ||
                _host.QueryType.Equals(QueryType.TableColumns) ||
                _host.QueryType.Equals(QueryType.FindReplace))
            {
                SetDataSourcePaneMode(DataSourcePaneMode.TableUploadDesigner);
            }
            else
            {
                SetDataSourcePaneMode(DataSourcePaneMode.Reporting);
            }

            // The upload root nodes must exist before any upload populate, which adds them to the
            // root.
            InitializeUploadRootNodes();

            // The base class raises these events: QueryUpdated when a query is opened, UpdateQuery
            // when the host wants the selection written into a query, and ContentRefresh to reload
            // saved queries.
            QueryUpdated += DataSourceQueryUpdated;
            UpdateQuery += DataSourceUpdateQuery;
            ContentRefresh += DataSourceContentRefresh;
            

            InitDataSourceMenu();
            InitSavedQueryMenu();
            AttachCommandToMenu();
            InitializeVisuals();
            InitializeLabels();
            // Installs FilterQueries on the root view before any node exists.
            RefreshDataSourceTreeFilter();

            //get data connections and set the selected to first item or last config if stored
            Grid.SetIsSharedSizeScope(trvDataSource, true);
            // The connection list has to be in place before anything selects from it.
            IList<DataConnection> conns = host.Client.DataConnections();
            lstDataConnection.ItemsSource = conns;

            // select stored config
            if (!string.IsNullOrEmpty(LastSelectedConnectionName))
            {
                // Restores the last connection by name. If it no longer exists, index 0 is chosen,
                // and that selection change reaches the DataConnectionSelected setter through
                // lstDataConnection_SelectionChanged.
                DataConnection dc = conns.ToList().Find(con => con.AreEqual(LastSelectedConnectionName));
                if (dc != null)
                {
                    DataConnectionSelected = dc;
                }
                else
                {
                    // set the default selection
                    lstDataConnection.SelectedIndex = 0;
                }
            }
            else
            {
                // set the default selection
                lstDataConnection.SelectedIndex = 0;
            }

            txtSearchFor.EmptyText = AtlasContentControlMenuString.STR_SEARCH;
        }

        /// <summary>
        /// Setting the Filter property again makes the view re-run FilterQueries over the root
        /// items. FilterQueries sets the same filter on every child collection, so the whole tree
        /// is re-evaluated.
        /// </summary>
        private void RefreshDataSourceTreeFilter()
        {
            CollectionViewSource.GetDefaultView(_dataSourceTreeNodes).Filter = FilterQueries;
        }

        /// <summary>
        /// Starts from the reporting defaults for the flags and then applies the given mode.
        /// InitDataSourceMenu builds a new data source context menu at the end; nodes created
        /// before this keep the menu object they were given at creation.
        /// </summary>
        public void SetDataSourcePaneMode(DataSourcePaneMode dataSourcePaneMode)
        {
            _dataSourcePaneMode = dataSourcePaneMode;
            _isDataSourceNodesCheckable = true;
            _isShowSavedQueryNodeTitle = false;
            _isPopulateTreeForReporting = true;
            _isDisplayMostRecentDataSources = true;

            switch (dataSourcePaneMode)
            {
                case DataSourcePaneMode.Reporting:
                    miView_IncludeAppend.Visibility = Visibility.Collapsed;
                    miView_IncludeTableColumns.Visibility = Visibility.Collapsed;
                    miView_IncludeFindReplace.Visibility = Visibility.Collapsed;
                    miQuery.Header = MENU_ITEM_SAVED_QUERY;
                    // Reporting mode reads and writes UserSettings.DataSource, and upload modes
                    // use UserSettings.UploadDataSource (see GetActiveUserDataSourceSettings).
                    _isUploadMode = false;
                    break;
                case DataSourcePaneMode.TableUploadDesigner:
                    miView_IncludeList.Visibility = Visibility.Collapsed;
                    miView_IncludeSummary.Visibility = Visibility.Collapsed;
                    miView_IncludeCrossTab.Visibility = Visibility.Collapsed;
                    miView_IncludePivotTable.Visibility = Visibility.Collapsed;
                    miView_ShowCache.Visibility = Visibility.Collapsed;
                    miView_ShowPrivate.Header = STR_PRIVATE_TEMPLATE;
                    miView_ShowShared.Header = STR_SHARED_TEMPLATE;
                    miQuery.Header = STR_TEMPLATE;
                    _isPopulateTreeForReporting = false;
                    _isDisplayMostRecentDataSources = false;
                    _isUploadMode = true;
                    break;
                case DataSourcePaneMode.TableUploadRuntime:
                    miView_IncludeList.Visibility = Visibility.Collapsed;
                    miView_IncludeSummary.Visibility = Visibility.Collapsed;
                    miView_IncludeCrossTab.Visibility = Visibility.Collapsed;
                    miView_IncludePivotTable.Visibility = Visibility.Collapsed;
                    miView_ShowCache.Visibility = Visibility.Collapsed;
                    miView_ShowPrivate.Header = STR_PRIVATE_TEMPLATE;
                    miView_ShowShared.Header = STR_SHARED_TEMPLATE;
                    miQuery.Header = STR_TEMPLATE;
                    _isPopulateTreeForReporting = false;
                    // With a runtime licence, data source nodes in table upload runtime mode get
                    // no checkbox.
                    _isDataSourceNodesCheckable = (AtlasLicence.IsRuntimeLicence(_host.Client) ? false : true);
                    _isDisplayMostRecentDataSources = false;
                    _isUploadMode = true;
                    break;
                case DataSourcePaneMode.JournalUploadDesigner:
                    miView_IncludeList.Visibility = Visibility.Collapsed;
                    miView_IncludeSummary.Visibility = Visibility.Collapsed;
                    miView_IncludeCrossTab.Visibility = Visibility.Collapsed;
                    miView_IncludePivotTable.Visibility = Visibility.Collapsed;
                    miView_ShowCache.Visibility = Visibility.Collapsed;
                    miView_IncludeAppend.Visibility = Visibility.Collapsed;
                    miView_IncludeTableColumns.Visibility = Visibility.Collapsed;
                    miView_IncludeFindReplace.Visibility = Visibility.Collapsed;
                    miView_ShowPrivate.Header = STR_PRIVATE_TEMPLATE;
                    miView_ShowShared.Header = STR_SHARED_TEMPLATE;
                    miQuery.Header = STR_TEMPLATE;
                    _isPopulateTreeForReporting = false;
                    _isDataSourceNodesCheckable = (AtlasLicence.IsRuntimeLicence(_host.Client) ? false : true);
                    _isDisplayMostRecentDataSources = false;
                    _isUploadMode = true;
                    break;
                case DataSourcePaneMode.JournalUploadRuntime:
                    miView_IncludeList.Visibility = Visibility.Collapsed;
                    miView_IncludeSummary.Visibility = Visibility.Collapsed;
                    miView_IncludeCrossTab.Visibility = Visibility.Collapsed;
                    miView_IncludePivotTable.Visibility = Visibility.Collapsed;
                    miView_ShowCache.Visibility = Visibility.Collapsed;
                    miView_IncludeAppend.Visibility = Visibility.Collapsed;
                    miView_IncludeTableColumns.Visibility = Visibility.Collapsed;
                    miView_IncludeFindReplace.Visibility = Visibility.Collapsed;
                    miView_ShowPrivate.Header = STR_PRIVATE_TEMPLATE;
                    miView_ShowShared.Header = STR_SHARED_TEMPLATE;
                    miQuery.Header = STR_TEMPLATE;
                    _isPopulateTreeForReporting = false;
                    // Journal upload runtime mode never makes data source nodes checkable,
                    // whatever the licence.
                    _isDataSourceNodesCheckable = false;
                    _isDisplayMostRecentDataSources = false;
                    _isUploadMode = true;
                    break;
            }

            // Rebuilt here because the mode may change which items the data source menu needs.
            InitDataSourceMenu();
        }

        /// <summary>
        /// Initializes visuals.
        /// </summary>
        private void InitializeVisuals()
        {
            // Sets the icon of the show-system-names View menu item.
            miView_ShowSystemNames.Icon = ClientUtility.IconGet(IMAGE_DATASOURCE_SYSTEMNAME);
        }

        /// <summary>
        /// Commits the selection when the user leaves this pane. Becoming visible records the pane
        /// index. On a later change where the navigation pane index differs from the recorded one,
        /// a changed selection is sent to the host. For example, the pane shown at index 0 stores
        /// 0; moving to index 1 hides it, 1 differs from 0, and the checked node is loaded.
        /// </summary>
        private void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.IsVisible)
                {
                    // Recorded only while visible, so the check below compares against the index
                    // this pane had.
                    datasourceNavigationPaneIndex = _host.NavigationPane.SelectedIndex;
                }

                // The selection is sent only if the navigation pane now shows a different index
                // and the checked node differs from the last one sent.
                if (_host.NavigationPane.SelectedIndex != datasourceNavigationPaneIndex)
                {
                    if (IsSelectionChanged())
                    {
                        UpdateSelectionState();

                        Query savedQuery;
                        DataSource selectedDataSource = GetSelectedDataSource(out savedQuery);

                        if (savedQuery != null)
                        {
                            // A saved query whose connection is gone raises an exception, which
                            // the catch below shows through ReportException.
                            if (!_host.Client.DataConnectionAvailable(savedQuery.DataConnection.Name))
                            {
                                throw new Exception(string.Format("Data connection '{0}' does not exist", savedQuery.DataConnection.Name));
                            }
                            else
                            {
                                if (_host.Client.DataConnectionAvailable(savedQuery.DataConnection.Name))
                                {
                                    OnLoadSavedQuery(savedQuery);
                                }
                            }
                        }
                        else if ((selectedDataSource != null) && (DataConnectionSelected != null))
                        {
                            OnLoadDataSource(DataConnectionSelected.ConnectionName, selectedDataSource);
                        }

                        // A null data source gives the plain content-type title.
                        TitleUpdate(selectedDataSource);
                    }
                }
                // Loads the tree on first display if it is still empty.
                if (trvDataSource.Items.Count.Equals(0))
                {
                    LoadDataSources();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public CtpCacheFormulasDelegate CachedFormulas { get; set; }

        public HostTypes HostType
        {
            get
            {
                return _hostType;
            }
            set
            {
                _hostType = value;
            }
        }

        /// <summary>
        /// Rebuilds the Group By submenu. Only the first item is kept; one checkable item is added
        /// per group, with the group id as header and the AtlasGroupId as DataContext. The user's
        /// last group is then checked, or miGroupBy_TableName when that group is no longer present.
        /// </summary>
        private void PopulateGroupByList(List<AtlasGroupId> groups)
        {
            miGroupBy_TableName.IsChecked = false;

            // Remove all items
            while (miGroupBy.Items.Count > 1)
            {
                // Removing at index 1 until one item is left clears everything after the first
                // item.
                miGroupBy.Items.RemoveAt(1);
            }

            // Insert group names
            foreach (AtlasGroupId groupId in groups)
            {
                // DataContext holds the AtlasGroupId so GetGroupName and FindGroupMenuItem_ByName
                // can read the id back.
                MenuItem mi = new MenuItem();
                mi.IsCheckable = true;
                mi.IsChecked = false;
                mi.Header = groupId.Id;
                mi.Icon = AtlasUserControlHelper.Icon(ClientUtility.ImageGet(IMAGE_DATASOURCE_GROUPBY));
                mi.DataContext = groupId;
                BindCommandToMenu(mi, _commandGroupBy, groupId.Id);

                miGroupBy.Items.Add(mi);
            }

            // The check state is restored only once user settings exist.
            if (_host.UserSettings != null)
            {
                MenuItem mi = FindGroupMenuItem_ByName(GetActiveUserDataSourceSettings().LastSelectedGroup);
                if (mi != null)
                {
                    mi.IsChecked = true;
                }
                else
                {
                    miGroupBy_TableName.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Returns the first Group By item whose check state equals the argument, or null.
        /// BuildList_Group passes true to find the active grouping.
        /// </summary>
        public MenuItem FindGroupMenuItem_ByChecked(bool isChecked)
        {
            foreach (MenuItem itm in miGroupBy.Items)
            {
                if (itm.IsChecked == isChecked)
                {
                    return itm;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first Group By item whose id equals the name. The id comes from an
        /// AtlasGroupId or a string DataContext; an item whose DataContext is neither keeps an
        /// empty id, so it matches an empty name.
        /// </summary>
        public MenuItem FindGroupMenuItem_ByName(string name)
        {
            MenuItem menuItem = null;
            foreach (MenuItem itm in miGroupBy.Items)
            {
                string idName = string.Empty;
                if (itm.DataContext is AtlasGroupId)
                {
                    idName = ((AtlasGroupId)itm.DataContext).Id;
                }
                else if (itm.DataContext is string)
                {
                    idName = itm.DataContext as string;
                }
                if ((idName != null) && (idName.Equals(name)))
                {
                    menuItem = itm;
                    break;
                }
            }
            return menuItem;
        }

        /// <summary>
        /// Gets the edited data source name from the AtlasQuery object.
        /// </summary>
        /// <param name="selectedTVINode">
        /// Gets the selected tree view item node.
        /// </param>
        /// <returns>
        /// Data source name.
        /// </returns>
        private string GetEditedDataSourceName(out TreeViewItem selectedTVINode, out DataSource selectedDataSource)
        {
            // Works out which data source the open query (_query) edits, making sure the tree has
            // a node for it. For a cache data source, the cache node's saved query supplies the
            // name and the cache node becomes the selection. A data source without a node is added
            // to the settings and the MRU list, and the tree is rebuilt. The journal header data
            // source gets the same treatment. Returns the name, and through the out parameters the
            // node to select and its DataSource.
            DataSource dataSource = _query.PrimaryDataSource;
            string dsName = _query.PrimaryDataSource.Name;
            selectedTVINode = null;
            selectedDataSource = null;

            // A cache stands for its saved query, so that query's primary data source name is used
            // to find the data source node.
            if (_query.PrimaryDataSource.DataSourceType == DataSourceType.Cache)
            {
                CacheTVI cache = FindNode_Cache(dataSource);
                selectedTVINode = cache;
                if (cache != null)
                {
                    dsName = cache.SavedQuery.PrimaryDataSource.Name;
                    dataSource = cache.SavedQuery.PrimaryDataSource;
                    selectedDataSource = cache.DataSource;
                }
            }

            // AddDataSource, the MRU update and the rebuild have to run in this order, so that the
            // rebuilt tree contains the new entry and the second lookup can find its node.
            DataSourceTVI lastNode = FindNode_DataSource(dsName);
            if (lastNode == null)
            {
                AddDataSource(dataSource);
                SetMostRecentDataSource(dsName);
                RebuildDataSourceTree();
                lastNode = FindNode_DataSource(dsName);
            }
            
            // Falls back to the data source node when no cache node was found.
            if (selectedTVINode == null)
            {
                selectedTVINode = lastNode;
            }

            if (selectedDataSource == null)
            {
                selectedDataSource = lastNode.DataSource;
            }

            // The journal header data source needs a node too, so journal queries show both data
            // sources.
            if (_query.JournalHeaderDataSource != null)
            {
                DataSource dsHeader = _query.JournalHeaderDataSource;
                DataSourceTVI lastNode2 = FindNode_DataSource(dsHeader.Name);
                if (lastNode2 == null)
                {
                    AddDataSource(_query.JournalHeaderDataSource);

                    SetMostRecentDataSource(dsHeader.Name);
                    
                    RebuildDataSourceTree();
                    // The rebuild creates new node objects, so the primary node is looked up
                    // again.
                    lastNode = FindNode_DataSource(dsName);
                }
            }

            return dsName;
        }

        #region Events
        #region Data Sources

        /// <summary>
        /// Populates the tree with saved queries.
        /// </summary>
        /// <param name="query">
        /// Atlas query object.
        /// </param>
        private void DataSourceQueryUpdated(Query query)
        {
            // Handler for QueryUpdated, used when a query is opened. It re-reads the connection
            // list, selects the query's connection by name, and keeps that connection's RefersTo
            // attribute. It validates fields, resolves labels, makes sure the edited data source
            // has a node, rebuilds the tree, and checks the edited node without treating it as a
            // new selection.
            _query = query;
            try
            {
                IList<DataConnection> connections = _host.Client.DataConnections();
                lstDataConnection.ItemsSource = connections;
                // SingleOrDefault finds the connection with the query's name; none gives null.
                DataConnection dc = query.DataConnection == null ? null : connections.Where(dci => dci.AreEqual(query.DataConnection.Name)).SingleOrDefault();
                string refersTo = query.DataConnection != null ? query.DataConnection.Attribute("RefersTo") : string.Empty;

                this.DataConnectionSelected = dc;
                // Assigned after DataConnectionSelected because the combo selection change that
                // the setter triggers clears DataConnectionRefersTo.
                this.DataConnectionRefersTo = refersTo;

                if (dc == null)
                {
                    // User opened a query for a config that has been removed, so we select some other config (the first if there is only one config)
                    if (_host.Client.DataConnections().Count.Equals(1))
                    {
                        // When the query's connection is gone and exactly one connection exists,
                        // the query is moved onto that one. With two or more, the query keeps its
                        // old name and dc stays null.
                        dc = _host.Client.DataConnections()[0];
                        query.DataConnection = GetQueryDataConnection(dc);
                    }
                }

                // Field problems are reported in a message box posted to the dispatcher; loading
                // goes on regardless.
                ValidateQuery(query);

                if (dc != null)
                {
                    lstDataConnection.Text = dc.ConnectionName;
                }

                // Fills the query's display labels from the client before nodes and titles are
                // built.
                AtlasQueryHelper.ResolveQueryLabels(_query, _host.Client);

                TreeViewItem node;
                DataSource dataSource;
                string dbName = GetEditedDataSourceName(out node, out dataSource);

                SetMostRecentDataSource(dbName);

                RebuildDataSourceTree();

                TreeViewItem tvi = null;
                if (node != null)
                {
                    tvi = node;
                }

                // Checks the edited node, then marks it as already sent, so IsSelectionChanged is
                // false and the opened query is not pushed to the host again.
                SelectedItem = tvi;

                // Reset last edited item
                UpdateSelectionState();

                // Applies MRU highlighting and checks the default node, which by now is the edited
                // one.
                SelectMostRecent();

                TitleUpdate(dataSource);
            }
            catch (Exception ex)
            {
                ReportException(ex);
            } 
        }
        #endregion

        protected void TitleUpdate(DataSource dataSource)
        {
            // Without a data source the title is just the content type label. Otherwise
            // FORMAT_TITLE_ADDITIONAL_INFO combines it with GetDataSourceLabel, which may return
            // null when no AOT was found for the data source.
            Title = dataSource == null ?
                string.Format(_contentTypeLabel[_contentType]) :
                string.Format(FORMAT_TITLE_ADDITIONAL_INFO, _contentTypeLabel[_contentType], GetDataSourceLabel(dataSource));
        }

        /// <summary>
        /// Refreshes the saved queries.
        /// </summary>
        private void DataSourceContentRefresh()
        {
            // Handler for ContentRefresh: reloads saved queries and, in upload modes, the
            // templates.
            RefreshList_SavedQueries();
        }

        /// <summary>
        /// Modifies query with the information specified in the control.
        /// </summary>
        /// <param name="query">
        /// Atlas client query object.
        /// </param>
        protected virtual void DataSourceUpdateQuery(Query query)
        {
            // Handler for UpdateQuery, which writes the pane's choice into the host's query. The
            // connection is set first. When the open query already has data sources and the
            // checked node has not changed, its data sources and output are copied across.
            // Otherwise the checked node decides: a saved query is loaded and copied, and a bare
            // data source is added and announced when it is new. Either way the title follows the
            // query's primary data source.
            DataConnectionUpdateQuery(query);

            // The open query is reused only when it has data sources and the user has not checked
            // another node since it was loaded.
            if (_query != null && _query.DataSources.Count > 0 && !IsSelectionChanged())
            {
                // Query retains from last instantiation.
                CopyQueries(query, _query);
            }

            else
            {
                // A checked saved query (including a cache node of the host's type) wins over a
                // plain data source.
                Query savedQuery;
                DataSource selectedDataSource = GetSelectedDataSource(out savedQuery);
                if (savedQuery != null)
                {
                    OnLoadSavedQuery(savedQuery);
                    CopyQueries(query, savedQuery);
                }
                else if (selectedDataSource != null)
                {
                    query.AddDataSource(selectedDataSource);

                    // LoadDataSource is raised only for a newly checked node, not for one already
                    // sent.
                    if (IsSelectionChanged())
                    {
                        OnLoadDataSource(query.DataConnection.Name, selectedDataSource);
                    }
                }

                UpdateSelectionState();
            }

            // Marking the selection as sent happens before this in the else branch, so a later
            // UpdateQuery with the same node takes the copy path.
            TitleUpdate(query.PrimaryDataSource);
        }

        protected void DataConnectionUpdateQuery(Query query)
        {
            // Retrieve data connection. This is blocking call.
            if (DataConnectionSelected != null)
            {
                // Only the connection name is copied into the query, plus RefersTo when a
                // reference was picked. Without a selected connection the open query's connection
                // is kept; with neither, the query's connection is left untouched.
                query.DataConnection = GetQueryDataConnection(DataConnectionSelected);
                if (!string.IsNullOrEmpty(DataConnectionRefersTo))
                {
                    query.DataConnection.Attributes["RefersTo"] = DataConnectionRefersTo;
                }
            }
            else if (_query != null && _query.DataConnection != null)
            {
                query.DataConnection = _query.DataConnection;
            }
        }

        protected virtual void UpdateSelectionState()
        {
            // Records the checked node as the last one sent to the host.
            LastSelectedItem = SelectedItem;
        }

        protected virtual bool IsSelectionChanged()
        {
            // Compares the current list instances that both properties return, so it is true when
            // a different node is checked, or when one of the two is null and the other is not.
            return SelectedItem != LastSelectedItem;
        }

        protected void CopyQueries(Query target, Query source)
        {
            // Rebuilds target from source. Data sources and columns are cleared. The primary data
            // source is re-created from type, name and RefersTo only, and the journal header from
            // type and name only. Output fields are cleared and source's OutputObjects assigned.
            // Attributes are added only where target lacks the key, so a target ReportTitle "A"
            // stays "A" when source has "B".
            target.ClearDataSources();
            target.Columns = new List<Column>();

            // A new DataSource carries over only type, name and RefersTo; the source's other data
            // source settings are not taken.
            DataSource primaryDataSource = new DataSource(source.PrimaryDataSource.DataSourceType, source.PrimaryDataSource.Name);
            primaryDataSource.RefersTo = source.PrimaryDataSource.RefersTo;
            target.AddDataSource(ObjectCopier.Clone(primaryDataSource));

            // The journal header is copied only when source has one; otherwise target's current
            // header is left as it is.
            if (source.JournalHeaderDataSource != null)
            {
                DataSource journalHeaderDataSource = new DataSource(source.JournalHeaderDataSource.DataSourceType, source.JournalHeaderDataSource.Name);
                target.JournalHeaderDataSource = ObjectCopier.Clone(journalHeaderDataSource);
            }

            // Output fields are cleared before source's output objects are assigned, so none of
            // target's old output remains.
            target.ClearAllOutputFields();
            target.OutputObjects = source.OutputObjects;

            // Existing target attributes take precedence over those of source.
            foreach (KeyValuePair<AtlasQueryAttributeName, string> attr in source.Attributes)
            {
                if (!target.Attributes.ContainsKey(attr.Key))
                {
                    target.Attributes[attr.Key] = attr.Value;
                }
            }
        }

        /// <summary>
        /// Gets the selected data source.
        /// </summary>
        /// <param name="savedQuery">
        /// Saved query object.
        /// </param>
        /// <returns>
        /// Selected data source information.
        /// </returns>
        protected virtual DataSource GetSelectedDataSource(out Query savedQuery)
        {
            // Returns the data source for the checked node, and the saved query through
            // savedQuery. For a query node, the primary data source node supplies the data source,
            // which is null if that node isn't in the tree. For a cache node of the host's query
            // type, the cache's saved query is used; for any other cache only its data source is.
            // With no checked node both results are null.
            DataSource ds = null;
            savedQuery = null;

            if (SelectedItem != null)
            {
                // QueryTVI is checked first, so any query-backed node takes this branch.
                if (SelectedItem is QueryTVI)
                {
                    savedQuery = ((QueryTVI)SelectedItem).Query;
                    DataSourceTVI dsNode = FindNode_DataSource(savedQuery.PrimaryDataSource.Name);
                    if (dsNode != null)
                    {
                        ds = dsNode.DataSource;
                    }
                }
                else if (SelectedItem is DataSourceTVI)
                {
                    ds = ((DataSourceTVI)SelectedItem).DataSource;
                }
                else if (SelectedItem is CacheTVI)
                {
                    CacheTVI cache = (CacheTVI)SelectedItem;
                    // Example: a TopN host with a TopN cache selected loads that cache's query; a
                    // ReportList host with the same cache just gets its data source.
                    if (_host.QueryType == cache.SavedQuery.QueryType)
                    {
                        savedQuery = cache.SavedQuery;
                        ds = cache.SavedQuery.PrimaryDataSource;
                    }
                    else
                    {
                        ds = ((CacheTVI)SelectedItem).DataSource;
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Attempts to load the user's default query for the given data source.
        /// </summary>
        /// <param name="connectionName">The connection name.</param>
        /// <param name="dataSource">Contains data source name.</param>
        protected virtual void OnLoadDataSource(string connectionName, DataSource dataSource)
        {
            // Loads the user's default saved query for this data source and host query type
            // through LoadSavedQuery, if one is configured and its file loads. Otherwise the open
            // query is dropped and LoadDataSource is raised with a clone of the data source in
            // place of the node's own object.
            bool hasDefaultQuery = false;

            // Check for user configured default query
            if (_dataSourceEntries != null && _dataSourceEntries.DataSources != null)
            {
                // Entries are matched by exact data source name; the first match wins.
                string dataSourceName = dataSource.Name;
                var entry = _dataSourceEntries.DataSources.Where(x => x.Name.Equals(dataSourceName)).FirstOrDefault();
                if (entry != null)
                {
                    AtlasSavedQuery defaultQuery = entry.GetDefaultQuery(_host.QueryType);

                    if (defaultQuery != null)
                    {
                        Query query = AtlasUserControlIO.LoadQuery(defaultQuery.QueryName, defaultQuery.IsShared, DataConnectionSelected);

                        if (query != null)
                        {
                            OnLoadSavedQuery(query);
                            hasDefaultQuery = true;
                        }
                    }
                }
            }

            // The event is skipped, not queued, when nothing subscribes.
            if (!hasDefaultQuery)
            {
                _query = null;
                // Handlers receive a clone rather than the tree node's own DataSource object.
                DataSource newDataSourceToCopy = ObjectCopier.Clone(dataSource);

                if (_loadDataSource != null)
                {
                    _loadDataSource(connectionName, newDataSourceToCopy);
                }
            }
        }

        /// <summary>
        /// Invokes LoadSavedQuery event. Upon triggered, the primary window host shall instantiate appropriate user control suitable for the query type.
        /// </summary>
        /// <param name="savedQuery">Saved query.</param>
        protected virtual void OnLoadSavedQuery(Query savedQuery)
        {
            // Every data source of the query has to resolve to an AOT on the query's connection.
            // If one does not, the selection is cleared and the first pane is shown (when this
            // pane isn't the current content), and an error box appears. A valid query becomes the
            // open query, switches an upload host's mode, gets its labels resolved and field
            // errors reported, and is passed to handlers as a clone.
            string errorMessage;
            var queryIsValid = this.ValidateQuery(savedQuery, out errorMessage);
            if (queryIsValid)
            {
                _query = savedQuery;
                // Only hosts that implement IUploadUserControl have their upload mode switched to
                // the query's type.
                var uploadControl = _host as IUploadUserControl;
                if (uploadControl != null)
                {
                    uploadControl.ChangeUploadMode(_query != null ? _query.QueryType : _host.QueryType);
                }

                // Labels are resolved on the open query object before the clone is taken, so both
                // carry them.
                AtlasQueryHelper.ResolveQueryLabels(savedQuery, _host.Client);
                ValidateQuery(savedQuery);

                // Copy to ensure there are not temporal items added, regardless where query is coming from.
                savedQuery = ObjectCopier.Clone(savedQuery);

                // Journal lines flags on the data source nodes are cleared before handlers build
                // their view of the new query.
                if (_loadSavedQuery != null)
                {
                    foreach (DataSourceTVI tvi in _datasourceNodes)
                    {
                        tvi.IsJournalLines = false;
                    }
                    _loadSavedQuery(savedQuery);
                }
            }
            else
            {
                // Leaves the pane only when it isn't the current navigation content.
                if (_host.NavigationPane.SelectedContent != this)
                {
                    SelectedItem = null;
                    _host.NavigationPane.SelectedIndex = 0;
                }
                MessageBox.Show(errorMessage, "Error loading saved query", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void ValidateQuery(Query savedQuery)
        {
            // Validates the query's fields against the connection; the true argument is passed
            // straight to the validator.
            List<AtlasQueryValidatorError> errorMessages = AtlasQueryValidator.GetInstance(_host.Client).ValidateQuery(savedQuery, true);
            if (AtlasQueryValidatorErrorHelper.HasErrors(errorMessages))
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // Queued with BeginInvoke, so the box appears after the current handler
                    // returns. Layout: error-loading text, a line break, the fields-to-remove
                    // text, two line breaks, then the validator's error list.
                    MessageBox.Show(
                        string.Format("{0}{2}{1}{2}{2}{3}",
                            STR_ERROR_LOADING_FILE,
                            STR_FIELDS_TO_REMOVE,
                            Environment.NewLine,
                            AtlasQueryValidatorErrorHelper.ErrorString(errorMessages)
                    ),
                    STR_ERROR_LOADING_FILE, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }));
            }
        }

        private bool ValidateQuery(Query savedQuery, out string errorMessage)
        {
            // Checks the data sources in order and stops at the first without an AOT, naming it in
            // errorMessage. A lookup that throws is reported and counts as missing; a query with
            // no data sources is valid.
            bool isValid = true;
            errorMessage = string.Empty;

            foreach (DataSource ds in savedQuery.DataSources)
            {
                Aot aot = null;
                // The exception is shown but not rethrown, so the loop carries on with aot still
                // null.
                try
                {
                    aot = AOTCache.GetAot(_host.Client, savedQuery.DataConnection.Name, ds.Name);
                }
                catch (Exception ex)
                {
                    ReportException(ex);
                }
                if (aot == null)
                {
                    isValid = false;
                    errorMessage = string.Format("'{0}' is an invalid datasource.", ds.Name);
                    break;
                }
            }

            return isValid;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Writes the exception to the event log, then shows its message and the method where it
        /// was thrown.
        /// </summary>
        private static void ReportException(Exception ex)
        {
            AtlasEventLog.Write(ex);
            MessageBox.Show(string.Format("Exception: '{0}' at '{1}'", ex.Message, ex.TargetSite),
                "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        internal virtual void TreeViewItem_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keeps one checked node in the tree. Checking a node unchecks the previous one,
                // bolds the new one and makes it SelectedItem. When the user unchecks the current
                // node it is checked again, so the check can only move, never be cleared. Trace: A
                // is current and the user unchecks A; _selectedDSCheckBox is A, so A is
                // re-checked, and the Checked event that follows finds sender equal to
                // _selectedDSCheckBox and only re-highlights.
                CheckBox sendingCheckbox = sender as CheckBox;
                if (sendingCheckbox != null)
                {
                    TreeViewItem parentTreeItem = AtlasUserControlHelper.ExtractTreeViewItem(sendingCheckbox);

                    if (sendingCheckbox.IsChecked == true)
                    {
                        // The field is cleared before the old box is unchecked, so the uncheck
                        // event this causes finds null and only removes the old highlight.
                        if ((sendingCheckbox != _selectedDSCheckBox) && (_selectedDSCheckBox != null))
                        {
                            CheckBox uncheckPrevious = _selectedDSCheckBox;
                            _selectedDSCheckBox = null;
                            uncheckPrevious.IsChecked = false;
                        }
                        HighlightTreeNode(parentTreeItem, true);
                        _selectedDSCheckBox = sendingCheckbox;
                        SelectedItem = parentTreeItem;
                    }
                    else
                    {
                        // A null field means this uncheck came from the branch above, so only the
                        // highlight is removed.
                        if (_selectedDSCheckBox == null)
                        {
                            HighlightTreeNode(parentTreeItem, false);
                        }
                        else
                        {
                            _selectedDSCheckBox = sendingCheckbox;
                            sendingCheckbox.IsChecked = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        private TreeViewItem SelectDefaultNode()
        {
            // Takes the checked node, or the first enabled checkable node in the filtered tree.
            // For a data source node the user's default saved query for it is checked instead when
            // it has a node. Checking goes through TreeViewItem_Checked, which updates
            // SelectedItem. Returns the starting node, not the default query node.
            TreeViewItem tvi = SelectedItem ?? FindFirstCheckableTreeViewItem(CollectionViewSource.GetDefaultView(this._dataSourceTreeNodes));

            if (tvi != null)
            {
                DataSource ds = null;
                bool isDatasource = false;
                TreeViewItem node = null;
                if (tvi is DataSourceTVI)
                {
                    ds = (tvi as DataSourceTVI).DataSource;
                    isDatasource = true;
                }
                else if (tvi is CacheTVI)
                {
                    ds = (tvi as CacheTVI).DataSource;
                }
                else if (tvi is SavedQueryTVI)
                {
                    node = tvi as SavedQueryTVI;
                }

                // Only a data source node looks for a default saved query; cache and saved query
                // nodes are checked as they are.
                if (isDatasource)
                {
                    AtlasSavedQuery defaultQuery = GetActiveUserDataSourceSettings().GetDefaultSavedQuery(_host.QueryType, _host.Client.ConfigName(), DataConnectionSelected.ConnectionName, ds.Name);

                    if (defaultQuery != null)
                    {
                        string queryName = defaultQuery.QueryName;
                        bool isShared = defaultQuery.IsShared;
                        node = FindNode_SavedQuery(queryName, isShared);
                    }
                }

                // A SavedQueryTVI start node is checked directly through this branch.
                if (node != null)
                {
                    SelectTreeViewItem(node);
                }
                else
                {
                    SelectTreeViewItem(tvi);
                }
            }
            return tvi;
        }

        private static void SelectTreeViewItem(TreeViewItem tvi)
        {
            // Checks the node's header checkbox, which fires TreeViewItem_Checked and so moves the
            // single selection.
            CheckBox parentCheckBox = AtlasUserControlHelper.ExtractHeaderCheckBox(tvi);
            parentCheckBox.IsChecked = true;
        }

        public void InitDataSources()
        {
        }

        public void InitUserSettings()
        {
            // Runs once: the first call stores the host's settings and copies the saved view
            // options into the View menu checks. It then seeds the MRU list from the settings kept
            // for the host's query type (an empty list if none) and rebuilds the MRU menu.
            if (_userSettings == null)
            {
                _userSettings = _host.UserSettings;

                miView_ShowPrivate.IsChecked = GetActiveUserDataSourceSettings().ShowPrivateQueries;
                miView_ShowShared.IsChecked = GetActiveUserDataSourceSettings().ShowSharedQueries;
                miView_ShowCache.IsChecked = GetActiveUserDataSourceSettings().ShowCache;
                miView_ShowSystemNames.IsChecked = GetActiveUserDataSourceSettings().ShowSystemNames;
                miView_ShowAll.IsChecked = GetActiveUserDataSourceSettings().IsShowAll;
                // Seeded with the stored list for the host's query type.
                SetMostRecentDataSource(GetActiveUserDataSourceSettings().MostRecent.ContainsKey(_host.QueryType) ? GetActiveUserDataSourceSettings().MostRecent[_host.QueryType] : new List<string>());

                PopulateMostRecentDataSourceList();
            }
        }

        private void InitContextMenu()
        {
            // Replaces the data source menu; InitDataSourceMenu fills it.
            _dataSourceMenu = new ContextMenu();
        }

        private void SavedQueryMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Prepares the saved query menu for the focused node each time it opens. The
            // drill-down default item is shown only for ReportList and ReportSummary queries and
            // is checked when the node equals the stored drill-down query. The make-default item
            // is checked when the node is the user's default query.
            try
            {
                ((ContextMenu)sender).Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

                // Nothing is changed when the focused node isn't a saved query.
                SavedQueryTVI savedQueryTvi = FocusedTreeViewItem as SavedQueryTVI;
                if (savedQueryTvi != null)
                {
                    MenuItem mi = FindMenuItem(AtlasUserContentControlDataSource.MENU_QUERY_SETDRILLDOWNDEFAULT, _savedQueryMenu.Items);
                    if (mi != null)
                    {
                        Query query = savedQueryTvi.Query;
                        // Drill-down defaults exist only for list and summary reports.
                        if (query.QueryType == QueryType.ReportList || query.QueryType == QueryType.ReportSummary)
                        {
                            mi.Visibility = Visibility.Visible;
                            mi.IsChecked = savedQueryTvi.IsEqual(_userSettings.ReportSettings.GetDrillDownQuery(_host.Client.ConfigName(), query.DataConnection.Name, savedQueryTvi.DataSourceName));
                        }
                        else
                        {
                            mi.Visibility = Visibility.Collapsed;
                        }
                    }
                    // Found by header, like every item FindMenuItem looks up, so the header has to
                    // stay unique within the menu.
                    MenuItem defaultQuery = FindMenuItem(AtlasUserContentControlDataSource.MENU_QUERY_MAKEDEFAULT, _savedQueryMenu.Items);
                    if (defaultQuery != null)
                    {
                        defaultQuery.IsChecked = IsDefaultSavedQuery(savedQueryTvi);
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        private bool IsDefaultSavedQuery(SavedQueryTVI tvi)
        {
            // The default is stored per host query type, config, connection and data source name;
            // the node is compared with that stored entry.
            AtlasSavedQuery defaultUserQueryEntry = GetActiveUserDataSourceSettings().GetDefaultSavedQuery(_host.QueryType, _host.Client.ConfigName(), DataConnectionSelected.ConnectionName, tvi.DataSourceName);
            bool isDefault = false;
            if (defaultUserQueryEntry != null)
            {
                isDefault = tvi.IsEqual(defaultUserQueryEntry);
            }
            return isDefault;
        }

        private bool IsShowAllDataSources()
        {
            return miView_ShowAll.IsChecked;
        }

        private static MenuItem FindMenuItem(string menuHeader, ItemCollection subMenuItems)
        {
            // Returns the first MenuItem whose header equals menuHeader; separators and other
            // objects are skipped, and null is returned when nothing matches.
            foreach (object mi in subMenuItems)
            {
                if ((mi is MenuItem) && (menuHeader.Equals(((MenuItem)mi).Header)))
                {
                    return (MenuItem)mi;
                }
            }
            return null;
        }

        protected virtual void InitDataSourceMenu()
        {
            // Creates the menu shared by data source and cache nodes: browse, refresh, delete
            // cache and show system names. ContextMenu_Clicked tells them apart by header text.
            InitContextMenu();
            MenuItem mi = new MenuItem { Header = MENU_BROWSE_TABLE };
            mi.Click += ContextMenu_Clicked;
            _dataSourceMenu.Items.Add(mi);
            mi.Icon = ClientUtility.IconGet(IMAGE_BROWSE);
            mi = new MenuItem { Header = MENU_REFRESH_TABLE };
            mi.Click += ContextMenu_Clicked;
            _dataSourceMenu.Items.Add(mi);
            mi = new MenuItem { Header = MENU_DELETE_CACHE };
            mi.Click += ContextMenu_Clicked;
            _dataSourceMenu.Items.Add(mi);

            // Kept in a field so its check can follow the current setting whenever the menu is
            // shown.
            mi = new MenuItem {Header = AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES};
            _menuShowSystemNames = mi;
            mi.Icon = ClientUtility.IconGet(IMAGE_DATASOURCE_SYSTEMNAME);
            mi.Click += ContextMenu_Clicked;
            _dataSourceMenu.Items.Add(mi);

            // IsVisibleChanged fires both when the menu opens and when it closes.
            _dataSourceMenu.IsVisibleChanged += DataSourceMenu_VisibleChanged;
        }

        private void DataSourceMenu_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Syncs the system-names check with the settings and shows delete-cache only when
                // a cache node has focus and the host provides a DeleteCache delegate.
                string menuShowSystemName = AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES;
                _menuShowSystemNames.IsChecked = GetActiveUserDataSourceSettings().ShowSystemNames;
                _menuShowSystemNames.Header = menuShowSystemName;

                CacheTVI cacheTVI = FocusedTreeViewItem as CacheTVI;
                // Looked up by the resolved label that InitDataSourceMenu used as header.
                MenuItem miDeleteCache = FindMenuItem(AtlasUserContentControlDataSource.MENU_DELETE_CACHE, ((ContextMenu)sender).Items);
                if (miDeleteCache != null)
                {
                    miDeleteCache.Visibility = cacheTVI != null && _host.DeleteCache != null ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        private void InitSavedQueryMenu()
        {
            // Builds the saved query menu and the in-document template menu. Most items are
            // identified in ContextMenu_Clicked by header text, and the five field items by
            // reference.
            _savedQueryMenu = new ContextMenu();

            _savedQueryMenu.Opened += SavedQueryMenu_Opened;

            // Make-default and drill-down items are checkable, so the menu has already toggled
            // IsChecked when Click runs, and ContextMenu_Clicked passes the new state on.
            MenuItem mi = new MenuItem { Header = AtlasUserContentControlDataSource.MENU_QUERY_MAKEDEFAULT };
            mi.Click += ContextMenu_Clicked;
            _savedQueryMenu.Items.Add(mi);
            mi.IsCheckable = true;
            mi = new MenuItem { Header = AtlasUserContentControlDataSource.MENU_QUERY_SETDRILLDOWNDEFAULT };
            mi.Click += ContextMenu_Clicked;
            mi.IsCheckable = true;
            _savedQueryMenu.Items.Add(mi);
            mi = new MenuItem { Header = AtlasUserContentControlDataSource.MENU_QUERY_BROWSE };
            mi.Click += ContextMenu_Clicked;
            _savedQueryMenu.Items.Add(mi);
            Separator separator = new Separator();
            _savedQueryMenu.Items.Add(separator);
            mi = new MenuItem { Header = AtlasContentControlMenuString.MENU_EXPORT };
            mi.Click += ContextMenu_Clicked;
            _savedQueryMenu.Items.Add(mi);
            mi = new MenuItem { Header = AtlasUserContentControlDataSource.MENU_QUERY_RENAME };
            mi.Click += ContextMenu_Clicked;
            Image img = new Image();
            img.Source = (ImageSource)ClientUtility.ImageGet("rename");
            mi.Icon = img;
            _savedQueryMenu.Items.Add(mi);
            mi = new MenuItem { Header = AtlasContentControlMenuString.MENU_DELETE };
            mi.Click += ContextMenu_Clicked;
            img = new Image();
            img.Source = (ImageSource)ClientUtility.ImageGet("cross");
            mi.Icon = img;
            _savedQueryMenu.Items.Add(mi);
            mi = new MenuItem { Header = AtlasUserContentControlDataSource.MENU_ITEM_DUPLICATE };
            mi.Click += ContextMenu_Clicked;
            _savedQueryMenu.Items.Add(mi);

            separator = new Separator();
            _savedQueryMenu.Items.Add(separator);

            // Click handlers are added to the field items here, and this runs once from the
            // constructor; a second call would attach another handler to the same items.
            miContext_CopyQueryToShared.Click += ContextMenu_Clicked;
            img = new Image();
            img.Source = (ImageSource)ClientUtility.ImageGet("copyshared");
            miContext_CopyQueryToShared.Icon = img;
            _savedQueryMenu.Items.Add(miContext_CopyQueryToShared);

            miContext_MoveQueryToShared.Click += ContextMenu_Clicked;
            _savedQueryMenu.Items.Add(miContext_MoveQueryToShared);

            miContext_CopyQueryToPrivate.Click += ContextMenu_Clicked;
            img = new Image();
            img.Source = (ImageSource)ClientUtility.ImageGet("copyPrivate");
            miContext_CopyQueryToPrivate.Icon = img;
            _savedQueryMenu.Items.Add(miContext_CopyQueryToPrivate);

            miContext_MoveQueryToPrivate.Click += ContextMenu_Clicked;
            _savedQueryMenu.Items.Add(miContext_MoveQueryToPrivate);

            _savedQueryMenu.Items.Add(new Separator());

            miContext_QueryProperties.Click += ContextMenu_Clicked;
            miContext_QueryProperties.Icon = ClientUtility.IconGet("properties");
            _savedQueryMenu.Items.Add(miContext_QueryProperties);

            // Template nodes in designer modes get this menu with delete and duplicate.
            _inDocMenu = new ContextMenu();
            mi = new MenuItem { Header = AtlasContentControlMenuString.MENU_DELETE };
            mi.Click += ContextMenu_Clicked;
            img = new Image();
            img.Source = (ImageSource)ClientUtility.ImageGet("cross");
            mi.Icon = img;
            _inDocMenu.Items.Add(mi);

            mi = new MenuItem { Header = AtlasUserContentControlDataSource.MENU_ITEM_DUPLICATE };
            mi.Click += ContextMenu_Clicked;
            _inDocMenu.Items.Add(mi);
        }
        #endregion

        #region Events - Data Source Context menus
        private void ContextMenu_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Dispatches a context menu click by parent menu and header text. Items are added
                // straight to their ContextMenu, so Parent is that menu. Data source commands need
                // a focused data source or cache node. Template commands need a focused template
                // node, and saved query commands a focused saved query node; without one the click
                // does nothing.
                MenuItem clicked = (MenuItem)sender;
                string menuHeader = clicked.Header as string;
                // The cast works only for items whose parent is a ContextMenu, which holds for
                // every item built in this class.
                ContextMenu parentMenu = (ContextMenu)clicked.Parent;
                DataSourceTVI dataSourceTVI = FocusedTreeViewItem as DataSourceTVI;
                CacheTVI cacheTVI = FocusedTreeViewItem as CacheTVI;
                DataSource dataSource = null;
                if (dataSourceTVI != null)
                {
                    dataSource = dataSourceTVI.DataSource;
                }
                else if (cacheTVI != null)
                {
                    dataSource = cacheTVI.DataSource;
                }

                // Commands of the data source menu act on the focused data source or on a cache's
                // data source.
                if (parentMenu == _dataSourceMenu)
                {
                    if ((dataSource != null) && (menuHeader != null))
                    {
                        if (menuHeader.Equals(AtlasUserContentControlDataSource.MENU_BROWSE_TABLE))
                        {
                            BrowseDataSource(DataConnectionSelected.ConnectionName, dataSource);
                        }
                        else if (menuHeader.Equals(AtlasUserContentControlDataSource.MENU_REFRESH_TABLE))
                        {
                            // Clears the validator's AOT cache, then reloads the table or view
                            // definition with the final argument true; other data source types
                            // only get the cache cleared.
                            AtlasQueryValidator.GetInstance(_host.Client).ClearAotCache();
                            if (dataSource.DataSourceType == DataSourceType.Table)
                            {
                                _host.Client.AotTable(DataConnectionSelected.ConnectionName, dataSource.Name, true);
                            }
                            if (dataSource.DataSourceType == DataSourceType.View)
                            {
                                _host.Client.AotView(DataConnectionSelected.ConnectionName, dataSource.Name, true);
                            }

                        }
                        else if (menuHeader.Equals(MENU_DELETE_CACHE))
                        {
                            // The cache is removed from the host's list and the tree rebuilt only
                            // when the host reports a successful delete.
                            if (_host.DeleteCache(dataSource.Name))
                            {
                                _host.DataSourceList[DataConnectionSelected.ConnectionName].Caches.Remove(dataSource);
                                RebuildDataSourceTree();
                            }

                        }
                        else if (menuHeader.Equals(MENU_PROPERTIES))
                        {
                            string dsName = dataSource.Name;
                            MessageBox.Show(string.Format("DataSource: {0} - {1}", clicked.Header, dsName), "Not Implemented");
                        }
                        else if (menuHeader.Equals(AtlasContentControlMenuString.MENU_SHOW_SYSTEM_NAMES))
                        {
                            this.Event_View_ShowSystemName();
                        }
                        else
                        {
                            MessageBox.Show(string.Format("DataSource ERROR: {0}", clicked.Header), "Not Implemented");
                        }
                    }
                }
                else if (parentMenu == _inDocMenu)
                {
                    // Template commands apply only when the focused node is an in-document
                    // template.
                    UploadTemplateTVI uploadTemplateTVI = FocusedTreeViewItem as UploadTemplateTVI;
                    if (uploadTemplateTVI != null)
                    {
                        if (menuHeader.Equals(AtlasContentControlMenuString.MENU_DELETE))
                        {
                            Event_Template_DeleteInDocument(uploadTemplateTVI);
                        }
                        else if (menuHeader.Equals(AtlasUserContentControlDataSource.MENU_ITEM_DUPLICATE))
                        {
                            Event_Template_Duplicate(uploadTemplateTVI);
                        }
                    }
                }
                else if (parentMenu == _savedQueryMenu)
                {
                    // Saved query commands act on the focused saved query node, not on the checked
                    // one.
                    SavedQueryTVI savedQueryTvi = FocusedTreeViewItem as SavedQueryTVI;
                    if (savedQueryTvi != null)
                    {
                        if (menuHeader != null)
                        {
                            if (menuHeader.Equals(AtlasUserContentControlDataSource.MENU_QUERY_MAKEDEFAULT))
                            {
                                // The item's check has already been toggled, so its state is the
                                // new default setting.
                                bool isDefault = clicked.IsChecked;
                                this.SetDefaultSavedQuery(savedQueryTvi, isDefault);
                            }
                            else if (menuHeader.Equals(AtlasContentControlMenuString.MENU_EXPORT))
                            {
                                this.Event_Query_Export(savedQueryTvi);
                            }
                            else if (menuHeader.Equals(AtlasUserContentControlDataSource.MENU_QUERY_RENAME))
                            {
                                savedQueryTvi.SetEditMode(true);
                            }
                            else if (menuHeader.Equals(AtlasContentControlMenuString.MENU_DELETE))
                            {
                                this.Event_Query_Delete(savedQueryTvi);
                            }
                            else if (menuHeader.Equals(AtlasUserContentControlDataSource.MENU_ITEM_DUPLICATE))
                            {
                                this.Event_Query_Duplicate(savedQueryTvi);
                            }
                            else if (menuHeader.Equals(AtlasUserContentControlDataSource.MENU_QUERY_BROWSE))
                            {
                                this.BrowseSavedQuery(savedQueryTvi.Query);
                            }
                            else if (menuHeader.Equals(AtlasUserContentControlDataSource.MENU_QUERY_SETDRILLDOWNDEFAULT))
                            {
                                this.SetDrillDownQuery(savedQueryTvi, clicked.IsChecked);
                            }
                            else if (clicked == miContext_CopyQueryToShared)
                            {
                                this.Event_Query_CopyToShared(savedQueryTvi);
                            }
                            else if (clicked == miContext_MoveQueryToShared)
                            {
                                this.Event_Query_MoveToShared(savedQueryTvi);
                            }
                            else if (clicked == miContext_CopyQueryToPrivate)
                            {
                                this.Event_Query_CopyToPrivate(savedQueryTvi);
                            }
                            else if (clicked == miContext_MoveQueryToPrivate)
                            {
                                this.Event_Query_MoveToPrivate(savedQueryTvi);
                            }
                            else if (clicked == miContext_QueryProperties)
                            {
                                Event_Query_Properties();
                            }
                            else
                            {
                                MessageBox.Show(string.Format("Saved Queries ERROR: {0}", clicked.Header), "Not Implemented");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void SetDefaultSavedQuery(SavedQueryTVI savedQueryTvi, bool isDefault)
        {
            // Public entry point for toolbar and command use; the work is in
            // SetAsDefaultSavedQuery.
            this.SetAsDefaultSavedQuery(isDefault, savedQueryTvi);
        }

        public void SetDrillDownQuery(SavedQueryTVI savedQueryTvi, bool isSetDrillDown)
        {
            // Sets or clears the report drill-down query for the node's data source, keyed by
            // config, selected connection and primary data source name. Menu checks are synced
            // first, and the node flags move from the previous drill-down query to this one. A
            // null node does nothing.
            if (savedQueryTvi != null)
            {
                // FindMenuItem returns null if the header is missing, and the next line reads from
                // the result.
                MenuItem menuItem = FindMenuItem(AtlasUserContentControlDataSource.MENU_QUERY_SETDRILLDOWNDEFAULT, _savedQueryMenu.Items);
                if (menuItem.IsChecked != isSetDrillDown)
                {
                    menuItem.IsChecked = isSetDrillDown;
                }
                if (this.miQuery_QueryDefault.IsChecked != isSetDrillDown)
                {
                    this.miQuery_QueryDefault.IsChecked = isSetDrillDown;
                }
                Query query = savedQueryTvi.Query;
                // Setting: the flag is taken off the node of the previous drill-down query before
                // this node becomes the drill-down query.
                if (isSetDrillDown)
                {
                    AtlasSavedQuery previousDefaultQuery = _userSettings.ReportSettings.GetDrillDownQuery(_host.Client.ConfigName(), query.DataConnection.Name, query.PrimaryDataSource.Name);
                    if (previousDefaultQuery != null)
                    {
                        SavedQueryTVI defaultQueryTVI = FindNode_SavedQuery(previousDefaultQuery.QueryName, previousDefaultQuery.IsShared);
                        if (defaultQueryTVI != null)
                        {
                            defaultQueryTVI.IsDrillDownDefaultQuery = false;
                        }
                    }
                    _userSettings.ReportSettings.SetDrillDownQuery(_host.Client.ConfigName(), DataConnectionSelected.ConnectionName, query.PrimaryDataSource.Name, savedQueryTvi.SavedQueryInfo);
                    savedQueryTvi.IsDrillDownDefaultQuery = true;
                }
                else
                {
                    // Clearing stores null for this data source.
                    _userSettings.ReportSettings.SetDrillDownQuery(_host.Client.ConfigName(), DataConnectionSelected.ConnectionName, query.PrimaryDataSource.Name, null);
                    savedQueryTvi.IsDrillDownDefaultQuery = false;
                }
            }
        }

        private void SetAsDefaultSavedQuery(bool isDefault, SavedQueryTVI savedQueryTVI)
        {
            if (savedQueryTVI != null)
            {
                // File name and data source name come from the focused node, which must be a
                // SavedQueryTVI for the casts to succeed.
                AtlasSavedQuery asq = savedQueryTVI.SavedQueryInfo;
                string filename = ((SavedQueryTVI)FocusedTreeViewItem).GetFileName(false);
                string dsName = ((SavedQueryTVI)FocusedTreeViewItem).DataSourceName;
                // Setting: the flag is taken off the previous default's node, and the new default
                // is stored and flagged only when the node has a non-empty file name. Clearing
                // stores null for this data source.
                if (isDefault)
                {
                    AtlasSavedQuery previousDefaultQuery = GetActiveUserDataSourceSettings().GetDefaultSavedQuery(savedQueryTVI.QueryType, _host.Client.ConfigName(), DataConnectionSelected.ConnectionName, savedQueryTVI.DataSourceName);
                    if (previousDefaultQuery != null)
                    {
                        SavedQueryTVI defaultQueryTVI = FindNode_SavedQuery(previousDefaultQuery.QueryName, previousDefaultQuery.IsShared);
                        if (defaultQueryTVI != null)
                        {
                            defaultQueryTVI.IsDefaultSavedQuery = false;
                        }
                    }
                    // A node without a file name does not become the default, though the previous
                    // default's flag has already been cleared.
                    if (filename != string.Empty)
                    {
                        GetActiveUserDataSourceSettings().SetDefaultQuery(_host.QueryType, _host.Client.ConfigName(), DataConnectionSelected.ConnectionName, dsName, asq);
                        savedQueryTVI.IsDefaultSavedQuery = true;
                    }
                }
                else
                {
                    // The default is stored per host query type, config, connection and data
                    // source.
                    savedQueryTVI.IsDefaultSavedQuery = false;
                    GetActiveUserDataSourceSettings().SetDefaultQuery(_host.QueryType, _host.Client.ConfigName(), DataConnectionSelected.ConnectionName, dsName, null);
                }
            }
        }

        private void BrowseDataSource(string connectionName, DataSource datasource)
        {
            // Opens the drill-down viewer on a throwaway query that holds just the connection name
            // and this data source, with the data source's default drill-down query. The wait
            // cursor is shown while it runs.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            Query query = new QueryImpl();
            query.DataConnection = new CyriRen.Atlas40.AtlasCommon.Type.DataConnection() { Name = connectionName };
            query.AddDataSource(datasource);
            DrillDownViewer.ShowDrillDown(_host.Client, _userSettings, query, AtlasUserControlIO.GetDefaultDrillDownQuery(_host.Client, query), false);
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        public void BrowseSavedQuery(Query savedQuery)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            // Cloned so the viewer works on a copy and not on the node's own query.
            savedQuery = ObjectCopier.Clone(savedQuery);
            DrillDownViewer.ShowDrillDown(_host.Client, _userSettings, savedQuery, null, false);
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion

        #region Events - Data Source Toolbar
        public void Event_Menu_Open()
        {
            try
            {
                // Lets the user pick a data source settings file and loads it; cancelling the
                // dialog changes nothing.
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = STRING_FILTER_DIALOG_EXTENSION;
                dialog.InitialDirectory = AtlasDataSourceSettings.DefaultSaveDirectory;
                if (dialog.ShowDialog() == false)
                    return;
                LoadDataSourceSettings(dialog.FileName);
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Menu_Print()
        {
        }

        public void Event_Menu_Export()
        {
            try
            {
                // Writes the current data source settings to the chosen file.
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.Filter = STRING_FILTER_DIALOG_EXTENSION;
                dialog.InitialDirectory = AtlasDataSourceSettings.DefaultSaveDirectory;
                if (dialog.ShowDialog() == false)
                    return;
                string filename = dialog.FileName;
                DataSourceEntries.Save(filename);
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Menu_Refresh()
        {
            try
            {
                // Reloads the first MRU settings file stored for the config and the connection
                // name shown in the combo box; with an empty MRU list nothing happens.
                string mostRecentDataSource = string.Empty;
                if (GetActiveUserDataSourceSettings().DataSourceMRU(_host.Client.ConfigName(), lstDataConnection.Text).Count > 0)
                {
                    mostRecentDataSource = GetActiveUserDataSourceSettings().DataSourceMRU(_host.Client.ConfigName(), lstDataConnection.Text)[0];
                }

                if (!string.IsNullOrEmpty(mostRecentDataSource))
                {
                    LoadDataSourceSettings(mostRecentDataSource);
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Menu_RunDesigner()
        {
            try
            {
                // Opens the designer modally on the current settings; the file it reports is
                // reloaded only when it returns settings.
                AtlasDataSourceDesigner designer = new AtlasDataSourceDesigner(_host.Client, DataConnectionSelected, DataSourceEntries, AtlasDataSourceSettings.CurrentDataSourceLocation);

                designer.ShowDialog();

                string savedFileName = designer.LoadedFileName;

                // When the designer returns no settings, the tree is left as it was.
                if (designer.DataSourceSettings != null)
                {
                    LoadDataSourceSettings(savedFileName);
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Menu_Properties()
        {
        }
        #endregion

        #region Events - Menu - GroupBy
        public void Event_GroupBy(object sender)
        {
            try
            {
                // Keeps exactly one Group By item checked and rebuilds the tree under the chosen
                // grouping.
                MenuItem clicked = (MenuItem)sender;
                // The guard absorbs the nested group commands raised by unchecking the other items
                // below.
                if (!_isGroupProcess)
                {
                    _isGroupProcess = true;
                    // A checked item becomes the stored grouping; GetGroupName gives an empty name
                    // for any item without an AtlasGroupId, such as miGroupBy_TableName.
                    if (clicked.IsChecked)
                    {
                        GetActiveUserDataSourceSettings().LastSelectedGroup = GetGroupName(clicked);

                        foreach (MenuItem item in miGroupBy.Items)
                        {
                            if (item != clicked)
                            {
                                item.IsChecked = false;
                            }
                        }
                    }
                    else
                    {
                        // Unchecking the active item falls back to the table-name grouping, so one
                        // item stays checked.
                        miGroupBy_TableName.IsChecked = true;
                    }

                    // PopulateTree rebuilds groups from the checked item, and SelectMostRecent
                    // then restores MRU highlighting and the checked node.
                    PopulateTree();

                    SelectMostRecent();

                    _isGroupProcess = false;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }
        #endregion

        #region Events - Menu - Saved Query        
        public void Event_Query_Open()
        {
            try
            {
                // Opens a query file of the host's type, moves it onto the selected connection,
                // opens it as the edited query, and sends it to the host.
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                string fileExt = AtlasUserControlIO.GetFileExtension(_host.QueryType.ToString());
                dialog.Filter = string.Format("Atlas {0} Queries (*.{1})|*.{1}", _host.QueryType, fileExt);
                Query loadedQuery = null;
                // GetValueOrDefault(false) treats a null dialog result as a cancel.
                if (dialog.ShowDialog().GetValueOrDefault(false) == true)
                {
                    // Load query
                    loadedQuery = AtlasUserControlIO.LoadQuery(dialog.FileName);
                    // Set only these values
                    if (loadedQuery != null)
                    {
                        // Only the connection name is set; the connection the file was saved with
                        // is replaced.
                        loadedQuery.DataConnection = new CyriRen.Atlas40.AtlasCommon.Type.DataConnection() { Name = DataConnectionSelected.ConnectionName };
                        // Do query update
                        DataSourceQueryUpdated(loadedQuery);

                        // Load Saved Query
                        OnLoadSavedQuery(loadedQuery);
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Query_Export(SavedQueryTVI source)
        {
            try
            {
                if (source != null)
                {
                    // Suggests the node's file name and saves the node's in-memory query to the
                    // chosen path.
                    Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                    string fileExt = AtlasUserControlIO.GetFileExtension(_host.QueryType.ToString());
                    dialog.Filter = string.Format("Atlas {0} Queries (*.{1})|*.{1}", _host.QueryType, fileExt);
                    SavedQueryTVI savedQuerySource = source;
                    // GetFileName(false) supplies the suggested file name.
                    dialog.FileName = savedQuerySource.GetFileName(false);
                    if (dialog.ShowDialog().GetValueOrDefault(false) == true)
                    {
                        string saveFileName = dialog.FileName;
                        Query loadedQuery = savedQuerySource.Query;
                        AtlasUserControlIO.SaveFile(saveFileName, loadedQuery);
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Query_Rename()
        {
            MessageBox.Show("Rename!");
        }

        public void Event_Query_Delete(SavedQueryTVI source)
        {
            try
            {
                if (source != null)
                {
                    SavedQueryTVI savedQuerySource = source;
                    // Deletes the file in the node's own scope, checks its data source node so
                    // that the selection leaves the deleted query, and rebuilds the saved query
                    // list.
                    AtlasUserControlIO.DeleteSavedQuery(savedQuerySource.QueryFilename, savedQuerySource.IsShared, DataConnectionSelected);

                    // The data source node is found by name before the rebuild, while the lists
                    // are unchanged.
                    DataSourceTVI tvi = FindNode_DataSource(savedQuerySource.DataSourceName);
                    SelectTreeViewItem(tvi);
                    RefreshList_SavedQueries();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Template_DeleteInDocument(UploadTemplateTVI tvi)
        {
            try
            {
                // The host decides whether the template is deleted; without its delegate, the node
                // or the node's query nothing happens.
                if (_host.DeleteInDocumentTemplate != null && tvi != null && tvi.Query != null)
                {
                    if(_host.DeleteInDocumentTemplate(tvi.Query))
                    {
                        // The template is removed from the host's list only on success, but the
                        // tree is rebuilt either way.
                        _host.InDocumentTemplates.Remove(tvi.Query);
                    }
                    PopulateTree();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        private void Event_Template_Duplicate(UploadTemplateTVI templateTvi)
        {
            // Asks for a new title in a small modal window and saves a clone of the template under
            // it. The text box starts with the node's title. Enter and the OK button both accept
            // and Escape cancels; an empty title shows a message and keeps the window open. On
            // accept the clone is saved through the host's IUploadSaveTemplate delegate, added to
            // the host's template list and the tree rebuilt.
            Query templateToDuplicate = templateTvi.Query;
            Window duplicateWindow = new Window();
            duplicateWindow.WindowStyle = WindowStyle.ToolWindow;
            duplicateWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            duplicateWindow.Title = AtlasLabelResource.GetLabel("@LBL242");
            duplicateWindow.Width = 320;
            duplicateWindow.Height = 80;
            // getXY supplies the window's left and top, index 0 and index 1.
            duplicateWindow.Left = _host.getXY()[0];
            duplicateWindow.Top = _host.getXY()[1];

            // Pre-filled with the node's title so the user edits rather than retypes it.
            TextBox txtNewName = new TextBox
            {
                Margin = new Thickness(2),
                Height = 23,
                Text = templateTvi.Title
            };
            // Set by the closures below; read after ShowDialog returns to tell accept from cancel.
            bool isOk = false;
            string newTitle = templateToDuplicate.ReportTitle+"_Copy";

            // Enter repeats the OK button's checks so both ways of accepting behave alike.
            duplicateWindow.KeyDown += (s,v)=>
            {
                if(v.Key==Key.Escape)
                    {
                        duplicateWindow.Close();
                    }
                if(v.Key==Key.Return)
                {
                    if(string.IsNullOrEmpty(txtNewName.Text))
                        {
                            MessageBox.Show(AtlasLabelResource.GetLabel("@LBL89"));
                            return;
                        }
                        isOk = true;
                        newTitle = txtNewName.Text;
                        duplicateWindow.Close();
                }

            };
            // Content comes from a label resource.
            Button okButton = new Button
            {
                Content = AtlasLabelResource.GetLabel("@LBL38"),
                Height = 23
            };
            okButton.Click += delegate(object buttonSender, RoutedEventArgs buttonArgument)
            {
                if(string.IsNullOrEmpty(txtNewName.Text))
                {
                    MessageBox.Show(AtlasLabelResource.GetLabel("@LBL89"));
                    return;
                }
                isOk = true;
                newTitle = txtNewName.Text;
                duplicateWindow.Close();
            };
            Grid grid = new Grid();
            // First column takes the remaining width via a "*" length; if conversion doesn't yield
            // a GridLength it falls back to Auto. The button column sizes to its content.
            grid.ColumnDefinitions.Add(new ColumnDefinition 
                        { Width = new GridLengthConverter().ConvertFromString("*") as GridLength? ?? GridLength.Auto }
            );
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            duplicateWindow.Content = grid;
            grid.Children.Add(txtNewName);
            grid.Children.Add(okButton);
            Grid.SetColumn(okButton, 1);
            // Focus and select-all are set before the window opens, so typed text replaces the
            // suggested title.
            txtNewName.Focus();
            txtNewName.SelectAll();
            duplicateWindow.ShowDialog();
            
            // Closing without accepting leaves isOk false and nothing is saved.
            if (isOk)
            {
                // The clone gets the new title; the original template is left unchanged.
                Query duplicateTemplate = ObjectCopier.Clone(templateToDuplicate);
                duplicateTemplate.ReportTitle = newTitle;
            
                // Saving, adding to the host's list and rebuilding happen only when the host
                // offers a save delegate.
                if (_host is IUploadSaveTemplate && ((IUploadSaveTemplate)_host).SaveInDocumentTemplate != null)
                {
                    ((IUploadSaveTemplate)_host).SaveInDocumentTemplate(duplicateTemplate);
                    _host.InDocumentTemplates.Add(duplicateTemplate);
                    PopulateTree();
                }
            }
        }

        public void Event_Query_CopyToShared(SavedQueryTVI source)
        {
            try
            {
                if (source != null)
                {
                    // Saves the node's query in the shared scope under its report title and the
                    // host type's name, keeps the private copy, then rebuilds the saved query
                    // list.
                    Query query = source.Query;
                    // The type name used is the host's query type, not the query's own.
                    AtlasUserControlIO.SaveQuery(query, query.Attributes[AtlasQueryAttributeName.ReportTitle], ((QueryType)_host.QueryType).ToString(), true, DataConnectionSelected);
                    RefreshList_SavedQueries();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Query_MoveToShared(SavedQueryTVI source)
        {
            try
            {
                if (source != null)
                {
                    SavedQueryTVI savedQuerySource = source;
                    Query query = savedQuerySource.Query;
                    // Save comes before delete: if saving to the shared scope throws, fails or is
                    // declined, the private file stays.
                    if (AtlasUserControlIO.SaveQuery(query, query.Attributes[AtlasQueryAttributeName.ReportTitle], ((QueryType)_host.QueryType).ToString(), true, DataConnectionSelected))
                    {
                        AtlasUserControlIO.DeleteSavedQuery(savedQuerySource.QueryFilename, false, DataConnectionSelected);
                    }

                    // The data source node is checked whether the save succeeded or not, so the
                    // selection leaves the moved query before the list is rebuilt.
                    DataSourceTVI tvi = FindNode_DataSource(savedQuerySource.DataSourceName);
                    SelectTreeViewItem(tvi);

                    RefreshList_SavedQueries();
                }
                else
                {
                    throw new Exception("Event_Query_MoveToShared: Item is not a SavedQueryTVI");
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Query_MoveToPrivate(SavedQueryTVI source)
        {
            try
            {
                if (source != null)
                {
                    SavedQueryTVI savedQuerySource = source;
                    Query query = savedQuerySource.Query;
                    // Save comes before delete: if saving to the private scope throws, fails or is
                    // declined, the shared file stays.
                    if (AtlasUserControlIO.SaveQuery(query, query.Attributes[AtlasQueryAttributeName.ReportTitle], ((QueryType)_host.QueryType).ToString(), false, DataConnectionSelected))
                    {
                        AtlasUserControlIO.DeleteSavedQuery(savedQuerySource.QueryFilename, true, DataConnectionSelected);
                    }
                    
                    // Same as the shared move: the data source node is checked and the list
                    // rebuilt regardless of the save result.
                    DataSourceTVI tvi = FindNode_DataSource(savedQuerySource.DataSourceName);
                    SelectTreeViewItem(tvi);

                    RefreshList_SavedQueries();
                }
                else
                {
                    throw new Exception("Event_Query_MoveToPrivate: Item is not a SavedQueryTVI");
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Query_CopyToPrivate(SavedQueryTVI source)
        {
            try
            {
                if (source != null)
                {
                    Query query = source.Query;
                    // Saves a private copy under the report title and the host type's name; the
                    // shared file stays.
                    AtlasUserControlIO.SaveQuery(query, query.Attributes[AtlasQueryAttributeName.ReportTitle], ((QueryType)_host.QueryType).ToString(), false, DataConnectionSelected);
                    RefreshList_SavedQueries();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_Query_SetupLocations()
        {
        }

        public void Event_Query_RunDesigner()
        {
        }

        public void Event_Query_Properties()
        {
            try
            {
                // Opens the properties dialog for the focused saved query, then rebuilds the saved
                // query list so edits made there show up.
                if (FocusedTreeViewItem != null)
                {
                    if (FocusedTreeViewItem is SavedQueryTVI)
                    {
                        Query query = ((SavedQueryTVI)FocusedTreeViewItem).Query;
                        if (query != null)
                        {
                            AtlasSavedQuery savedQuery = ((SavedQueryTVI)FocusedTreeViewItem).SavedQueryInfo;
                            SavedQueryProperties property = new SavedQueryProperties(_host, query, savedQuery);
                            property.ShowDialog();
                            // Rebuilds saved queries only, not in-document templates.
                            this.BuildList_SavedQueries();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }
        #endregion

        #region Events - SavedQuery Context menu
        public void Event_Query_Duplicate(SavedQueryTVI clicked)
        {
            try
            {
                if (clicked != null)
                {
                    // Reloads the query from its file rather than using the node's copy, adds " -
                    // Copy" to the title (for example "Sales" becomes "Sales - Copy") and saves it
                    // in the same scope under the query's own type.
                    SavedQueryTVI savedQuery = clicked as SavedQueryTVI;
                    // A file that can't be loaded gives null; nothing is saved, but the list is
                    // still rebuilt.
                    Query query = AtlasUserControlIO.LoadQuery(savedQuery.QueryFilename, savedQuery.IsShared, DataConnectionSelected);
                    if (query != null)
                    {
                        // The new title is also the save name, so the copy lands in a new file
                        // beside the original.
                        query.Attributes[AtlasQueryAttributeName.ReportTitle] = query.Attributes[AtlasQueryAttributeName.ReportTitle] + " - Copy";
                        AtlasUserControlIO.SaveQuery(query, query.Attributes[AtlasQueryAttributeName.ReportTitle], query.QueryType.ToString(), savedQuery.IsShared, DataConnectionSelected);
                    }
                    RefreshList_SavedQueries();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }
        #endregion

        #region Events - Menu - View
        public void Event_View_PrivateQueries()
        {
            try
            {
                // The scope options need only a filter refresh, because FilterQueries reads them
                // from the settings each time it runs.
                GetActiveUserDataSourceSettings().ShowPrivateQueries = miView_ShowPrivate.IsChecked;
                RefreshDataSourceTreeFilter();
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_View_SharedQueries()
        {
            try
            {
                GetActiveUserDataSourceSettings().ShowSharedQueries = miView_ShowShared.IsChecked;
                RefreshDataSourceTreeFilter();
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_View_Cache()
        {
            try
            {
                GetActiveUserDataSourceSettings().ShowCache = miView_ShowCache.IsChecked;
                RefreshDataSourceTreeFilter();
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_View_ShowAll()
        {
            try
            {
                // Show-all changes which nodes are attached to the root, so the tree is rebuilt
                // rather than just filtered.
                GetActiveUserDataSourceSettings().IsShowAll = IsShowAllDataSources();
                RebuildDataSourceTree();
                SelectMostRecent();
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }
        public void Event_View_Include(QueryType queryType, object menuSender)
        {
            try
            {
                // Adds or removes a query type from the saved query filter and rebuilds the list.
                // If the checked saved query dropped out, its data source node is checked instead.
                // The host's own type is put back by BuildList_SavedQueries even if removed here.
                bool isChecked = ((MenuItem)menuSender).IsChecked;
                TreeViewItem lastSelected = SelectedItem;

                // The list holds a type at most once.
                if (isChecked)
                {
                    if (!_savedQueryFilter.Contains(queryType))
                        _savedQueryFilter.Add(queryType);
                }
                else
                {
                    _savedQueryFilter.Remove(queryType);
                }
                RefreshList_SavedQueries();

                // The new list holds different node objects, so reference containment tells
                // whether the old node survived the rebuild.
                if (lastSelected != null && lastSelected is SavedQueryTVI && !_savedQueryNodes.Contains(lastSelected as SavedQueryTVI))
                {
                    DataSourceTVI tvi = FindNode_DataSource(((SavedQueryTVI)lastSelected).DataSourceName);
                    SelectTreeViewItem(tvi);
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_View_ShowSystemName()
        {
            try
            {
                // Toggles the stored setting, mirrors it into the menu check, then notifies
                // bindings. IsShowSystemName reads the menu check, so that must be set before the
                // notification.
                GetActiveUserDataSourceSettings().ShowSystemNames = !GetActiveUserDataSourceSettings().ShowSystemNames;
                miView_ShowSystemNames.IsChecked = GetActiveUserDataSourceSettings().ShowSystemNames;
                // Anything bound to IsShowSystemName re-reads it.
                NotifyPropertyChanged("IsShowSystemName");
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void Event_View_SortBySystemName()
        {
            try
            {
                // BuildList_Group sorts by name or label according to IsSortBySystemName, so a
                // repopulate applies the new order.
                PopulateTree();
                SelectMostRecent();
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public bool IsSortBySystemName
        {
            get
            {
                // Read by BuildList_Group to choose the sort key.
                return miView_SortBySystemName.IsChecked;
            }
        }
        #endregion

        private void LoadDataSourceSettings(string filename)
        {
            // Loads the settings file, creating empty settings if needed. When a combo item is
            // selected, the file is recorded as that connection's data source, added to the MRU
            // list and the user settings saved. It then rebuilds everything through the overload
            // below.
            DataSourceEntries = AtlasDataSourceSettings.LoadOrCreate(filename);

            // Index -1 means nothing is selected, so the file is not recorded against any
            // connection.
            if (!lstDataConnection.SelectedIndex.Equals(-1))
            {
                DataConnectionSelected.DataSource = filename;
                AtlasDataSourceSettings.CurrentDataConnection = DataConnectionSelected.ConnectionName;

                // Only a non-empty file name is added to the MRU list and saved.
                if (!string.IsNullOrEmpty(filename) && _host != null && _host.UserSettings != null)
                {
                    GetActiveUserDataSourceSettings().AddDataSourceMRU(_host.Client.ConfigName(), DataConnectionSelected.ConnectionName, filename);
                    _host.UserSettings.SaveSettings();
                }
            }

            // DataConnectionSelected is read here even when the combo has no selection.
            LoadDataSourceSettings(DataConnectionSelected.ConnectionName, DataSourceEntries);
        }

        private void LoadDataSourceSettings(string connectionName, AtlasDataSourceSettings dsSettings)
        {
            // Uses the given settings, takes the host's cache list for the connection when it has
            // one, and rebuilds the Group By menu, the tree, the MRU highlighting and the MRU menu
            // in that order.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            DataSourceEntries = dsSettings;
            // Without a host entry for the connection, the settings keep their own cache list.
            if (_host.DataSourceList.ContainsKey(connectionName))
            {
                DataSourceEntries.Caches = _host.DataSourceList[connectionName].Caches;
            }

            // The Group By menu is rebuilt first because BuildList_Group reads its checked item
            // during the rebuild.
            PopulateGroupByList(DataSourceEntries.Groups);

            RebuildDataSourceTree();

            SelectMostRecent();

            PopulateMostRecentDataSourceList();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        protected static void HighlightTreeNode(TreeViewItem tvi, bool isHighlight)
        {
            // Bold italic marks the checked node; normal weight and style remove the mark. A null
            // node is ignored.
            if (tvi != null)
            {
                if (!isHighlight)
                {
                    AtlasUserControlHelper.ExtractHeaderTextBlock(tvi).FontWeight = System.Windows.FontWeights.Normal;
                    AtlasUserControlHelper.ExtractHeaderTextBlock(tvi).FontStyle = System.Windows.FontStyles.Normal;
                }
                else
                {
                    AtlasUserControlHelper.ExtractHeaderTextBlock(tvi).FontWeight = System.Windows.FontWeights.Bold;
                    AtlasUserControlHelper.ExtractHeaderTextBlock(tvi).FontStyle = System.Windows.FontStyles.Italic;
                }
            }
        }

        public string GetDataSourceLabel(DataSource ds)
        {
            // Returns the label only when UpdateDataSourceLabel reports that it resolved one; a
            // data source whose AOT isn't found returns null even though its Label has been set to
            // its name.
            string label = null;
            if (this.UpdateDataSourceLabel(ds))
            {
                label = ds.Label;
            }
            return label;
        }

        public bool UpdateDataSourceLabel(DataSource ds)
        {
            // A label already present is kept and counts as done. Otherwise the AOT's "Label"
            // attribute is used, or the name when the attribute is missing, and the result is
            // done. Without an AOT (no connection, connection unavailable, or no match) the name
            // becomes the label and the result is not done. Example: "CustTrans" with an empty
            // label and an AOT without "Label" gets Label "CustTrans" and returns true.
            bool done = true;
            if (string.IsNullOrEmpty(ds.Label)) // there's no label in the data source settings
            {
				done = false;
                // The AOT is looked up only when a connection is selected and available.
                Aot aot = DataConnectionSelected == null || _host.Client.DataConnectionAvailable(DataConnectionSelected.ConnectionName) == false ? null : _host.Client.AotByName(DataConnectionSelected.ConnectionName, ds.Name);
				if (aot != null)
				{
                    string label;
                    if (!aot.Attributes.TryGetValue("Label", out label)) // there's no label attribute in the aot instance
					{
						ds.Label = ds.Name; // use the dataSource name
					}
					else
					{
						ds.Label = label; // use the label
					}
					done = true;
				}
				else
				{
					ds.Label = ds.Name; // handles the case of aot not found
				}
            }
            return done;
        }

        private void FilterDataSources(string filter)
        {
            // Lower-cased so FilterQueries can match against lower-cased labels.
            filter = filter.ToLower();
            _currentSearchText = filter;
            RefreshDataSourceTreeFilter();
        }

        private void txtSearchFor_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                // An empty box gives an empty filter, which every label contains.
                string filter = string.Empty;
                if (txtSearchFor.Text.Length > 0)
                {
                    filter = txtSearchFor.Text;
                }

                FilterDataSources(filter);

            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }


        public void FilterDataSources_SavedQueries(ItemsControl item)
        {
            // The argument isn't read; the whole tree is re-filtered.
            RefreshDataSourceTreeFilter();
        }

        private bool FilterQueries(object obj)
        {
            // Visibility rules for one node. A saved query shows if its scope is enabled or it is
            // checked, a cache if caches are enabled or it is checked, and data source and
            // template nodes pass the type test. The node also has to contain the search text in
            // its visible label unless it is checked. Any node with a visible child is shown,
            // which is how group and root nodes become visible.
            bool showShared = GetActiveUserDataSourceSettings().ShowSharedQueries;
            bool showPrivate = GetActiveUserDataSourceSettings().ShowPrivateQueries;
            bool showCache = GetActiveUserDataSourceSettings().ShowCache;
            bool display = false, isChecked = false;
            TreeViewItem tvi = (TreeViewItem)obj;
            {
                // Only these three types carry a header checkbox whose state is read here.
                if (obj is SavedQueryTVI || obj is DataSourceTVI || obj is CacheTVI)
                {
                    CheckBox cb = AtlasUserControlHelper.ExtractHeaderCheckBox(obj as TreeViewItem);
                    isChecked = cb.IsChecked.Value;
                }

                if (obj is SavedQueryTVI)
                {
                    var query = obj as SavedQueryTVI;
                    // A checked query stays visible even when its scope is hidden.
                    display = (query.IsShared && showShared) || (!query.IsShared && showPrivate) || (isChecked);
                }
                else if (obj is CacheTVI)
                {
                    // Cache nodes follow the cache option unless checked.
                    display = (showCache) || (isChecked);
                }
                else if (obj is DataSourceTVI)
                {
                    // Data source and template nodes always pass the type test; search and
                    // children still apply.
                    display = true;
                }
                else if (obj is UploadTemplateTVI)
                {
                    display = true;
                }

                    // If this node matches the search (or is checked), the search text is cleared
                    // while its children are filtered, so everything under a matching node passes
                    // the search test. Example: search "cust" matches data source "Customer", and
                    // all its saved queries show, subject only to the scope options.
                    bool currentVisible = isChecked;
                    string temp = _currentSearchText;
                    string label = ExtractVisibleLabelString(tvi).ToLower();
                    currentVisible = currentVisible || label.Contains(_currentSearchText);
                    // Clearing here lasts until the text is restored below, after the children are
                    // filtered.
                    if (currentVisible)
                    {
                        _currentSearchText = string.Empty;
                    }
                    display = display && currentVisible;

                // Filtering recurses through each child collection using this same method.
                if (tvi.Items != null)
                {
                    // Setting null first forces the children to be re-filtered when the same
                    // filter is already installed.
                    if (tvi.Items.Filter == null)
                    {
                        tvi.Items.Filter = FilterQueries;
                    }
                    else
                    {
                        tvi.Items.Filter = null;
                        tvi.Items.Filter = FilterQueries;
                    }

                    // IsEmpty reflects the filtered children, so a node is kept when at least one
                    // child is shown.
                    display = display || (!tvi.Items.IsEmpty);
                }

                // Restores the search text for the node's siblings.
                _currentSearchText = temp;
            }            

            return display;
        }

        private static string ExtractVisibleLabelString(TreeViewItem treeViewItem)
        {
            // Joins the text of the visible TextBlocks in a Grid header, each followed by a space,
            // after a leading space, then drops the last character. Blocks "A" and "B" give " A
            // B". A header that isn't a Grid gives an empty string.
            StringBuilder sb = new StringBuilder(" ");

            if (treeViewItem != null && treeViewItem.Header is Grid)
            {
                Grid grid = (Grid)treeViewItem.Header;

                foreach (object obj in grid.Children)
                {
                    if (obj is TextBlock)
                    {
                        bool txtVisible = ((TextBlock)obj).Visibility == Visibility.Visible;
                        if (txtVisible)
                        {
                            sb.AppendFormat("{0} ", ((TextBlock)obj).Text);
                        }
                    }
                }
            }

            // Removes the one trailing space; the leading space remains.
            return sb.ToString().Substring(0, sb.Length - 1);
        }

        public void UpdateDataSourceFiltering()
        {
            // Re-applies the tree filter.
            FilterDataSources_SavedQueries(trvDataSource);
        }

        #region used to build tree
        public void BuildDatasourceNodes()
        {
            // Rebuilds all node objects with a wait cursor.
            this.Cursor = Cursors.Wait;
            // Children are detached from the old data source nodes first, because a WPF element
            // can have only one logical parent and the caches and queries are attached again to
            // the new nodes.
            ClearChildNodes_DataSource();

            // Data source nodes must exist before caches and saved queries, which attach under
            // them.
            BuildList_DataSource();
            BuildList_Cache();
            BuildList_SavedQueries();
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Populates the tree.
        /// </summary>
        public void PopulateTree()
        {
            // Empties the root and refills it from the current node lists in reporting or upload
            // layout, then re-applies the filter.
            _dataSourceTreeNodes.Clear();

            // The mode set by SetDataSourcePaneMode picks the layout.
            if (_isPopulateTreeForReporting)
            {
                PopulateTree_Reporting();
            }
            else
            {
                PopulateTree_Upload();
            }

            // The filter is re-applied to the refilled root.
            RefreshDataSourceTreeFilter();
        }

        private void PopulateTree_Reporting()
        {
            BuildList_Group();
            AttachGroupNodesToTreeRoot();
        }

        public void AttachGroupNodesToTreeRoot()
        {
            // Adds every group header to the root. Ungrouped data sources are added too when there
            // are no groups or show-all is on. A node already in the root is skipped.
            bool groupHasNodes = false;
            if (_groupNodes.Count > 0)
            {
                groupHasNodes = true;
                foreach (TreeViewItem node in _groupNodes)
                {
                    _dataSourceTreeNodes.Add(node);
                }
            }

            // With groups present and show-all off, data sources outside any group don't appear.
            if (!groupHasNodes || IsShowAllDataSources())
            {
                foreach (TreeViewItem node in _ungroupedDataSources)
                {
                    // Avoids adding the same node to the root twice.
                    if (!_dataSourceTreeNodes.Contains(node))
                    {
                        _dataSourceTreeNodes.Add(node);
                    }
                }
            }
        }

        public void RebuildDataSourceTree()
        {
            // New node objects must exist before PopulateTree attaches them.
            BuildDatasourceNodes();
            PopulateTree();
        }

        private void Datasource_DoubleClicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Double-clicking the focused node checks it, marks it as new so the host will
                // load it, and moves to the next pane. Data source nodes without checkboxes ignore
                // the double-click.
                TreeViewItem tvi = sender as TreeViewItem;
                // Uncheckable data source nodes can't be committed this way; other node types can.
                if (_isDataSourceNodesCheckable || !(tvi is DataSourceTVI))
                {
                    // Only the focused node reacts, so parent nodes receiving the bubbled event do
                    // nothing.
                    if (FocusedTreeViewItem == tvi)
                    {
                        // Clearing LastSelectedItem makes IsSelectionChanged true even when the
                        // same node is double-clicked again.
                        ResetSelectionState();
                        SelectedItem = tvi; //added to ensure the tree view item associated with a data source is selected
                        SelectTreeViewItem(tvi);
                        NodeDoubleClicked(tvi);
                        // Stops the event from bubbling to the parent nodes, which carry the same
                        // handler.
                        e.Handled = true;
                    }

                }
            }

            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        protected virtual void ResetSelectionState()
        {
            LastSelectedItem = null;
        }

        protected virtual void NodeDoubleClicked(TreeViewItem node)
        {
            // Templates go to the confirmation pane, or to the next pane when the host can't
            // switch there. Other nodes go to the next pane.
            if (node is UploadTemplateTVI)
            {
                if (!_host.SwitchToPane(AtlasContentControlType.Confirmation))
                {
                    _host.NavigationPane.SelectedIndex += 1;
                }
            }
            else
            {
                // Moving to the next pane hides this control, and that commits the selection (see
                // the IsVisibleChanged handler).
                _host.NavigationPane.SelectedIndex += 1;
            }
        }

        private void TreeViewItem_Focused(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marked handled so parent nodes, which also listen for GotFocus, don't take over
                // FocusedTreeViewItem.
                FocusedTreeViewItem = sender as TreeViewItem;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        /// <summary>
        /// SavedQuery TreeviewItem edit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SavedQueryTreeViewItem_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter commits a rename and Escape cancels it. Both close the edit box and show
                // the text again; only Enter saves and rebuilds the list. When the sender isn't a
                // SavedQueryTVI, Enter only closes the editor and rebuilds the list.
                if (e.Key == Key.Return)
                {
                    TextBox tvEdit = AtlasUserControlHelper.ExtractHeaderTextBox((TreeViewItem)sender);
                    TextBlock tbDisplay = AtlasUserControlHelper.ExtractHeaderTextBlock((TreeViewItem)sender);
                    SavedQueryTVI savedQueryTVI = (TreeViewItem)sender as SavedQueryTVI;
                    if (savedQueryTVI != null)
                    {
                        // The query is saved under the new title before the old file is deleted,
                        // so a failed or declined save keeps the existing file. A title giving the
                        // same file name, or one that differs only in case (the same file on a
                        // case-insensitive file system), was saved over the old file, so it stays.
                        string oldFilename = savedQueryTVI.QueryFilename;
                        string queryName = tvEdit.Text;
                        Query q = AtlasUserControlIO.LoadQuery(oldFilename, savedQueryTVI.IsShared, DataConnectionSelected);
                        q.Attributes[AtlasQueryAttributeName.ReportTitle] = queryName;
                        bool isSaved = AtlasUserControlIO.SaveQuery(q, q.Attributes[AtlasQueryAttributeName.ReportTitle], q.QueryType.ToString(), savedQueryTVI.IsShared, DataConnectionSelected);
                        bool isShared = savedQueryTVI.IsShared;
                        // Builds the expected file name by replacing each run of invalid file name
                        // characters with "~"; "a/b" becomes "a~b".
                        string newFilename = string.Join("~", queryName.Split(Path.GetInvalidFileNameChars()));
                        if (isSaved && !newFilename.Equals(savedQueryTVI.GetFileName(false), StringComparison.OrdinalIgnoreCase))
                        {
                            AtlasUserControlIO.DeleteSavedQuery(oldFilename, isShared, DataConnectionSelected);
                        }
                    }
                    // The editor is closed and the list rebuilt even when nothing was saved.
                    tvEdit.Visibility = Visibility.Collapsed;
                    tbDisplay.Visibility = Visibility.Visible;
                    RefreshList_SavedQueries();
                }
                // Restore the name by not saving
                else if (e.Key == Key.Escape)
                {
                    // Escape only swaps the views back; the title text block still shows the old
                    // name.
                    TextBox tvEdit = AtlasUserControlHelper.ExtractHeaderTextBox((TreeViewItem)sender);
                    TextBlock tbDisplay = AtlasUserControlHelper.ExtractHeaderTextBlock((TreeViewItem)sender);
                    tvEdit.Visibility = Visibility.Collapsed;
                    tbDisplay.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        /// <summary>
        /// Saved Query Context menu Rename
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SavedQueryTreeViewItem_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Leaving the edit box cancels the rename without saving. The header TextBlock is
                // found through TextBox to Grid to TreeViewItem, so the box must sit directly in
                // the header Grid.
                TextBox tvEdit = ((TextBox)sender);
                TextBlock tbDisplay = AtlasUserControlHelper
                    .ExtractHeaderTextBlock((TreeViewItem)((Grid)tvEdit.Parent).Parent);

                // Shows the label again and hides the editor.
                tvEdit.Visibility = Visibility.Collapsed;
                tbDisplay.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public TreeViewItem NodeCreate_DataSource(DataSource ds)
        {
            // Builds a data source node and adds it to _datasourceNodes. A node that is usable,
            // with the data source menu and mouse and focus handlers, needs a selected, available
            // connection on which the AOT exists. Otherwise the node is marked unusable and gets
            // no menu or handlers.
            DataSourceTVI tvi = null;
            // The AOT lookup decides whether the data source exists on the selected connection.
            if ((DataConnectionSelected != null) && (_host.Client.DataConnectionAvailable(DataConnectionSelected.ConnectionName)) && (AOTCache.GetAot(_host.Client, DataConnectionSelected.ConnectionName, ds.Name) != null))
            {
                // The label is filled in before the node is built so the header shows it.
                if (string.IsNullOrEmpty(ds.Label))
                {
                    this.GetDataSourceLabel(ds);
                }

                tvi = DataSourceTVI.NodeCreate(ds, IMAGE_DATASOURCE_LEAF, new RoutedEventHandler(TreeViewItem_Checked), this, _isDataSourceNodesCheckable);
                // All data source nodes share one menu; ContextMenu_Clicked reads
                // FocusedTreeViewItem to know which node it is for.
                tvi.ContextMenu = _dataSourceMenu;
                tvi.MouseDown += new MouseButtonEventHandler(TreeViewItem_MouseDown);
                tvi.GotFocus += new RoutedEventHandler(TreeViewItem_Focused);
                tvi.MouseDoubleClick += new MouseButtonEventHandler(Datasource_DoubleClicked);

                _datasourceNodes.Add(tvi);
            }
            else
            {
                // handles the case the dataSource is associated with a config that is currently unavailable
                this.UpdateDataSourceLabel(ds);

                // The unusable node is still listed, so lookups and grouping find it.
                tvi = DataSourceTVI.NodeCreate(ds, IMAGE_DATASOURCE_LEAF, new RoutedEventHandler(TreeViewItem_Checked), this, _isDataSourceNodesCheckable);
                tvi.SetUsable(false);
                _datasourceNodes.Add(tvi);
            }

            return tvi;
        }

        public bool IsShowSystemName
        {
            get
            {
                // Read from the View menu check, which Event_View_ShowSystemName updates before
                // raising the change notification.
                return miView_ShowSystemNames.IsChecked;
            }
        }

        /// <summary>
        /// Focuses the node under the mouse (so FocusedTreeViewItem and the context menu refer to
        /// it) and handles the event so parent nodes don't take focus.
        /// </summary>
        private void TreeViewItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((TreeViewItem)sender).Focus();
            e.Handled = true;
        }

        private void BuildList_DataSource()
        {
            // Creates a node for each data source in the settings. A data source whose node comes
            // back null is removed from the host's list and from the settings.
            _datasourceNodes.Clear();
            foreach (DataSource ds in DataSourceEntries.GetDataSources())
            {
                TreeViewItem node = NodeCreate_DataSource(ds);
                if (node == null)
                {
                    // no dataSource node was created meaning the node config/user doesn't exist so we get rid of it
                    _host.DataSourceList[DataConnectionSelected.ConnectionName].RemoveDataSource(ds);
                    DataSourceEntries.RemoveDataSource(ds);
                }
            }
        }

        public static int CompareDataSourceNames(Object x, Object y)
        {
            // Orders by Name with the culture-sensitive string CompareTo; used when sorting by
            // system name.
            return ((DataSource)x).Name.CompareTo(((DataSource)y).Name);
        }

        public static int CompareDataSourceLabels(Object x, Object y)
        {
            // Orders by Label in the same way; a null Label on the left-hand object throws.
            return ((DataSource)x).Label.CompareTo(((DataSource)y).Label);
        }

        public DataSourceTVI FindNode_DataSource(string dsName)
        {
            // First node whose IsEqual accepts the name; null when none.
            DataSourceTVI node = _datasourceNodes.Find(new Predicate<DataSourceTVI>(delegate(DataSourceTVI tvi)
            {
                return tvi.IsEqual(dsName);
            }));

            return node;
        }

        public DataSourceTVI FindNode_DataSource(DataSourceTVI ds)
        {
            // Returns the list's node that matches the given node's data source name, which may be
            // a newer instance.
            DataSourceTVI node = _datasourceNodes.Find(new Predicate<DataSourceTVI>(delegate(DataSourceTVI tvi)
            {
                return tvi.IsEqual(ds.DataSource.Name);
            }));

            return node;
        }

        public void ClearChildNodes_DataSource()
        {
            // Detaches all children from each data source node so they can be attached to other
            // parents.
            foreach (DataSourceTVI node in _datasourceNodes)
            {
                node.Items.Clear();
            }
        }

        public static TreeViewItem NodeCreate_Group(string groupName, List<TreeViewItem> groupingList)
        {
            // Returns null for an empty group name, which BuildList_Group uses to send a data
            // source to the ungrouped list. Otherwise it builds an expanded header with the group
            // icon and italic name and adds it to groupingList when one is given.
            TreeViewItem node = null;
            if (!string.IsNullOrEmpty(groupName))
            {
                TextBlock labelTextBlock = new TextBlock { Text = groupName };
                labelTextBlock.FontStyle = FontStyles.Italic;
                labelTextBlock.Margin = AtlasUserControlHelper.TreeViewItemLabelMargin;
                labelTextBlock.Padding = AtlasUserControlHelper.TreeViewItemLabelPadding;

                node = new TreeViewItem();
                Image img = ClientUtility.IconGet(IMAGE_DATASOURCE_GROUPBY);
                Grid header = AtlasUserControlHelper.CreateGridFromElements(img, labelTextBlock);
                node.Header = header;
                node.IsExpanded = true;

                // With a null list the node is still created but not recorded.
                if (groupingList != null)
                {
                    groupingList.Add(node);
                }
            }

            return node;
        }

        public int DataSourceCompare(DataSource dataSource1, DataSource dataSource2)
        {
            // Compares two data sources by the visible label text of their nodes; returns 0 when
            // either node is missing.
            int ret = 0;
            DataSourceTVI nodeDataSource1 = this.FindNode_DataSource(dataSource1.Name);
            DataSourceTVI nodeDataSource2 = this.FindNode_DataSource(dataSource2.Name);
            if ((nodeDataSource1 != null) && (nodeDataSource2 != null))
            {
                string leftElement = ExtractVisibleLabelString(nodeDataSource1);
                string rightElement = ExtractVisibleLabelString(nodeDataSource2);
                // Culture-sensitive comparison of the joined header text.
                ret = leftElement.CompareTo(rightElement);
            }

            return ret;
        }

        /// <summary>
        /// Builds the group list.
        /// </summary>
        public void BuildList_Group()
        {
            // Groups the data sources under the checked grouping. Sub-groups come first in the
            // definition's order, then the remaining groups in dictionary order. Each group's data
            // sources are sorted by name or label and their nodes attached under a new header, or,
            // for an empty group key, to the ungrouped list.
            ClearChildNodes_Group();

            // Get group name
            string gName = string.Empty;
            // The checked Group By item gives the grouping; with none checked, or the table-name
            // item, the name is empty.
            MenuItem menuItem = FindGroupMenuItem_ByChecked(true);
            if (menuItem != null)
            {
                gName = GetGroupName(menuItem);
            }

            // Both the grouping and its definition come from the settings, keyed by the group
            // name.
            Dictionary<string, List<DataSource>> groups = DataSourceEntries.GroupDataSources(gName);
            AtlasGroupId groupDefinition = DataSourceEntries.GetGroupDefinition(gName);

            // Build sorted list of group ordering
            List<KeyValuePair<string, List<DataSource>>> groupsOrdered = new List<KeyValuePair<string, List<DataSource>>>();

            // Example: sub-groups [B, A] and groups {A, C, B} give B, A, then C. Sub-groups with
            // no data sources are skipped.
            if (groupDefinition != null)
            {
                groupsOrdered.AddRange(
                    groupDefinition.SubGroups
                                   .Where(groups.ContainsKey)
                                   .Select(subGroup => new KeyValuePair<string, List<DataSource>>(subGroup, groups[subGroup])));
            }

            // Groups the definition doesn't list keep dictionary enumeration order; with no
            // definition every group lands here.
            groupsOrdered.AddRange(
                groups.Where(
                    entry => groupDefinition == null || !groupDefinition.SubGroups.Contains(entry.Key))
                );

            // Both lists are rebuilt from scratch on every call.
            _groupNodes.Clear();
            _ungroupedDataSources.Clear();

            foreach (KeyValuePair<string, List<DataSource>> entry in groupsOrdered)
            {
                // An empty key gives a null header.
                TreeViewItem header = NodeCreate_Group(entry.Key, _groupNodes);
                // Sorting happens in place on the list returned by GroupDataSources.
                if (IsSortBySystemName)
                {
                    entry.Value.Sort(CompareDataSourceNames);
                }
                else
                {
                    entry.Value.Sort(CompareDataSourceLabels);
                }
                foreach (DataSource ds in entry.Value)
                {
                    // Data sources without a node are left out of the tree.
                    TreeViewItem nodeDS = FindNode_DataSource(ds.Name);
                    if (nodeDS != null)
                    {
                        // Nodes with a group go under its header; the rest are collected for the
                        // root.
                        if (header != null)
                        {
                            AtlasUserControlHelper.AddTreeNodeToBranch(header.Items, nodeDS);
                        }
                        else
                        {
                            _ungroupedDataSources.Add(nodeDS);
                        }
                    }
                }
            }
        }

        public void ClearChildNodes_Group()
        {
            // Detaches data source nodes from the old group headers before BuildList_Group creates
            // new headers for them.
            foreach (TreeViewItem node in _groupNodes)
            {
                node.Items.Clear();
            }
        }

        public string GetGroupName(MenuItem menuItem)
        {
            // Only items carrying an AtlasGroupId have a name; any other item, or null, gives an
            // empty string.
            string name = string.Empty;

            if ((menuItem != null) && (menuItem.DataContext is AtlasGroupId))
            {
                name = ((AtlasGroupId)menuItem.DataContext).Id;
            }

            return name;
        }

        public SavedQueryTVI NodeCreate_SavedQuery(AtlasSavedQuery savedQuery, DataConnection connection, RoutedEventHandler savedQueryCheckedCallback, RoutedEventHandler savedQueryLostFocusCallback)
        {
            // Reuses the node already in _savedQueryNodes with the same name and scope, so a
            // refresh keeps existing node objects.
            SavedQueryTVI node = FindNode_SavedQuery(savedQuery.QueryName, savedQuery.IsShared);
            if (node == null)
            {
                // The factory may return null, in which case no handlers are attached and the
                // caller skips the query.
                node = SavedQueryTVI.CreateSavedQueryNode(savedQuery, _isShowSavedQueryNodeTitle, connection, savedQueryCheckedCallback, savedQueryLostFocusCallback, _host.Client);
                if (node != null)
                {
                    // Enter and Escape in the rename box are handled here, and double-click, focus
                    // and mouse-down behave as for data source nodes.
                    node.KeyDown += new KeyEventHandler(SavedQueryTreeViewItem_KeyDown);
                    node.ContextMenu = _savedQueryMenu;
                    node.MouseDoubleClick += new MouseButtonEventHandler(Datasource_DoubleClicked);
                    node.GotFocus += new RoutedEventHandler(TreeViewItem_Focused);
                    node.MouseDown += new MouseButtonEventHandler(TreeViewItem_MouseDown);
                }
            }

            return node;
        }

        public SavedQueryTVI FindNode_SavedQuery(string queryName, bool isShared)
        {
            // First node matching name and scope.
            SavedQueryTVI node = _savedQueryNodes.Find(new Predicate<SavedQueryTVI>(delegate(SavedQueryTVI tvi)
            {
                return tvi.IsEqual(queryName, isShared);
            }));

            return node;
        }

        public SavedQueryTVI FindNode_SavedQuery(Query query, bool isShared)
        {
            // First node matching the query and scope.
            SavedQueryTVI node = _savedQueryNodes.Find(new Predicate<SavedQueryTVI>(delegate(SavedQueryTVI tvi)
            {
                return tvi.IsEqual(query, isShared);
            }));

            return node;
        }

        public SavedQueryTVI FindNode_SavedQuery(SavedQueryTVI query)
        {
            // First node equal to the given node.
            SavedQueryTVI node = _savedQueryNodes.Find(new Predicate<SavedQueryTVI>(delegate(SavedQueryTVI tvi)
            {
                return tvi.IsEqual(query);
            }));

            return node;
        }

        public void RefreshList_SavedQueries()
        {
            // Upload modes also rebuild the in-document templates.
            this.BuildList_SavedQueries();

            if (!_isPopulateTreeForReporting)
            {
                BuildList_InDocumentTemplates();
            }
        }

        /// <summary>
        /// Builds the queries list.
        /// </summary>
        public void BuildList_SavedQueries()
        {
            // Rebuilds the saved query nodes for every type in the filter, reusing existing nodes,
            // and sorts them by file name. It then attaches each to its data source node and, once
            // user settings are loaded, rebuilds each data source node's children with MRU,
            // default and drill-down markers.
            if (!_savedQueryFilter.Contains(_host.QueryType))
                _savedQueryFilter.Insert(0, _host.QueryType);
            // Build SavedQueryList
            List<SavedQueryTVI> savedQueryNodes = new List<SavedQueryTVI>();

            // Traverse saved query filter to get list of saved queries
            foreach (QueryType queryType in _savedQueryFilter)
            {
                // Each entry's list is processed whatever its key.
                Dictionary<bool, List<AtlasSavedQuery>> savedQueryList = AtlasUserControlIO.GetSavedQueryList(queryType.ToString(), queryType, string.Empty, DataConnectionSelected);

                // Populate nodes
                foreach (KeyValuePair<bool, List<AtlasSavedQuery>> savedQueryListEntry in savedQueryList)
                {
                    foreach (AtlasSavedQuery sq in savedQueryListEntry.Value)
                    {
                        SavedQueryTVI node = NodeCreate_SavedQuery(sq, DataConnectionSelected, new RoutedEventHandler(TreeViewItem_Checked), new RoutedEventHandler(SavedQueryTreeViewItem_LostFocus));

                        // Add tvi to saved query list if not null
                        if (node != null)
                        {
                            savedQueryNodes.Add(node);
                        }
                    }
                }
            }

            // The previous list is kept until here so NodeCreate_SavedQuery could reuse its nodes
            // while the new list was built.
            _savedQueryNodes.Clear();
            _savedQueryNodes = savedQueryNodes;

            // Sorting before attaching gives each data source node its queries in file-name order.
            SortNodes_SavedQueries();

            // Old query links are dropped so a removed query doesn't stay under its data source.
            foreach (DataSourceTVI dsNode in _datasourceNodes)
            {
                dsNode.ClearSavedQueries();
            }

            // Remove existing temporal tvi if queries list has changed
            while (_queryGroupList.Count > 0)
            {
                // Takes the first entry each time, since every pass removes it from the list.
                TreeViewItem node = _queryGroupList[0];
                ((ItemsControl)node.Parent).Items.Remove(node);
                _queryGroupList.Remove(node);
            }

            // A query whose data source has no node is not attached anywhere.
            foreach (SavedQueryTVI node in _savedQueryNodes)
            {
                DataSourceTVI parentNode = GetSavedQueryDataSourceNode(node);
                if (parentNode != null)
                {
                    parentNode.AddSavedQuery(node);
                }
            }

            // Query type labels are shown only when more than one type is listed; [ReportList]
            // alone gives false, [ReportList, PivotTable] gives true.
            bool isShowQueryType = _savedQueryFilter.Count > 1;

            // Children are built only when user settings are loaded, because defaults and
            // drill-downs come from them.
            if (_userSettings != null)
            {
                DataConnection dataConnection = DataConnectionSelected;

                // Default drill-down queries of all EDT settings, passed to every data source
                // node.
                List<AtlasSavedQuery> allDrillDownEntries = new List<AtlasSavedQuery>();
                foreach (var eDTSetting in _userSettings.EDTSettings.EDTSettings.Values)
                {
                    allDrillDownEntries.Add(eDTSetting.DefaultDrillDownQuery);
                }

                foreach (DataSourceTVI datasourceNode in _datasourceNodes)
                {
                    // MRU marking applies only in modes that show recent data sources.
                    bool isRecent = _isDisplayMostRecentDataSources && MostRecentDataSources.Contains(datasourceNode.DataSource.Name);
                    AtlasSavedQuery drillDownQuery = _userSettings.ReportSettings.GetDrillDownQuery(_host.Client.ConfigName(), dataConnection.ConnectionName, datasourceNode.DataSource.Name);
                    AtlasSavedQuery defaultQuery = GetActiveUserDataSourceSettings().GetDefaultSavedQuery(_host.QueryType, _host.Client.ConfigName(), dataConnection.ConnectionName, datasourceNode.DataSource.Name);
                    datasourceNode.BuildChildren(isShowQueryType, isRecent, defaultQuery, drillDownQuery, allDrillDownEntries);
                }
            }
        }

        protected virtual DataSourceTVI GetSavedQueryDataSourceNode(SavedQueryTVI savedQueryTvi)
        {
            // Finds the parent node by the saved query's data source name; overridable.
            string dataSourceName = savedQueryTvi.DataSourceName;
            return FindNode_DataSource(dataSourceName);
        }

        public void SortNodes_SavedQueries()
        {
            // Culture-sensitive comparison of file names. List.Sort is not stable, so the order of
            // equal names is not fixed.
            _savedQueryNodes.Sort(
                delegate(SavedQueryTVI tvi1, SavedQueryTVI tvi2)
                {
                    string fileName1 = tvi1.GetFileName(false);
                    string fileName2 = tvi2.GetFileName(false);
                    return fileName1.CompareTo(fileName2);
                }
            );
        }

        private CacheTVI NodeCreate_Cache(KeyValuePair<DataSource, Query> cacheDS)
        {
            // TopN icon for caches whose query is missing or of any type other than Cache; Cache
            // icon otherwise.
            string imageName = cacheDS.Value != null && cacheDS.Value.QueryType == QueryType.Cache ? IMAGE_DATASOURCE_CACHE : IMAGE_DATASOURCE_TOPN;
            // Header is an unchecked checkbox with the cache's icon and label; checking goes
            // through TreeViewItem_Checked like other nodes.
            CacheTVI tvi = new CacheTVI(cacheDS.Value, cacheDS.Key)
            {
                Header = AtlasUserControlHelper.CheckBoxImageText(false, imageName, cacheDS.Key.Label, false, new RoutedEventHandler(TreeViewItem_Checked))
            };
            
            // Same focus, menu, mouse and double-click wiring as data source nodes, so cache nodes
            // share the data source menu.
            tvi.GotFocus += new RoutedEventHandler(TreeViewItem_Focused);
            tvi.ContextMenu = _dataSourceMenu;
            tvi.MouseDown += new MouseButtonEventHandler(TreeViewItem_MouseDown);
            tvi.MouseDoubleClick += new MouseButtonEventHandler(Datasource_DoubleClicked);

            _cacheNodes.Add(tvi);
            return tvi;
        }

        private void BuildList_Cache()
        {
            // Rebuilds the cache nodes from the settings and attaches each to the node of its
            // query's primary data source. Only caches whose query's connection matches the
            // selected one are used.
            _cacheNodes.Clear();

            // Old cache links on the data source nodes are cleared before new ones are attached.
            foreach (DataSourceTVI node in _datasourceNodes)
            {
                node.ClearCaches();
            }

            foreach (KeyValuePair<DataSource, Query> cacheDS in DataSourceEntries.Caches)
            {
                //check the datasource's query's config with the selected config
                string queryDataConnName = cacheDS.Value.DataConnection.Name ?? string.Empty;
                // Names are compared ignoring case, with a null name treated as empty.
                string selectedDataConnName = DataConnectionSelected.ConnectionName ?? string.Empty;
                // Caches from other connections are skipped.
                var dataConnectionMatch = queryDataConnName.Equals(selectedDataConnName, StringComparison.InvariantCultureIgnoreCase);
                // Cache and TopN hosts list only caches of their own type; other hosts list all
                // caches of the connection.
                var isReportingQueryType = _host.QueryType.Equals(QueryType.Cache) || _host.QueryType.Equals(QueryType.TopN);
                if (dataConnectionMatch) 
                {
                    // Example: a TopN host shows only TopN caches, a ReportList host shows every
                    // cache.
                    if(!isReportingQueryType || (cacheDS.Value.QueryType==_host.QueryType))
                    {
                        CacheTVI nodeCache = NodeCreate_Cache(cacheDS);
                        DataSourceTVI parentDS = FindNode_DataSource(cacheDS.Value.PrimaryDataSource.Name);

                        // A cache whose data source has no node is still kept in _cacheNodes but
                        // isn't shown in the tree.
                        if (parentDS != null)
                        {
                            parentDS.AddCache(nodeCache);
                        }
                    }
                }
            }
        }

        private CacheTVI FindNode_Cache(DataSource cacheName)
        {
            // Returns the cache node that IsEqual matches against the given data source; null when
            // none.
            return _cacheNodes.Find(new Predicate<CacheTVI>(delegate(CacheTVI tvi)
            {
                return tvi.IsEqual(cacheName);
            }));
        }

        private CacheTVI FindNode_Cache(CacheTVI cacheTVI)
        {
            return _cacheNodes.Find(new Predicate<CacheTVI>(delegate(CacheTVI tvi)
            {
                return tvi.IsEqual(cacheTVI);
            }));
        }

        public void PopulateMostRecentDataSourceList()
        {
            // Rebuilds the MRU entries of miMenu from the settings files recorded for this config
            // and connection (an empty connection name when none is selected).
            _mostRecentDSSettings = GetActiveUserDataSourceSettings().DataSourceMRU(_host.Client.ConfigName(), DataConnectionSelected != null ? DataConnectionSelected.ConnectionName : string.Empty);

            // Removes the items generated last time before adding new ones.
            foreach (MenuItem curMenu in _mostRecentDSMenuItems)
            {
                miMenu.Items.Remove(curMenu);
            }
            _mostRecentDSMenuItems.Clear();

            // Numbering starts at 1 and doubles as the insert offset after the separator.
            int count = 1;
            int separatorIndex = miMenu.Items.IndexOf(miMenu_RecentDSSeparator);
            foreach (string recentFile in _mostRecentDSSettings)
            {
                // Header is the number and the file name without folder; a file "a.cfg" first in
                // the list shows "1 - a.cfg".
                string nextMenuHeader = string.Format("{0} - {1}", count, Path.GetFileName(recentFile));
                MenuItem mi = new MenuItem { Header = nextMenuHeader, DataContext = recentFile };
                mi.Click += MenuEvent_LoadDataSourceSettings;
                _mostRecentDSMenuItems.Add(mi);
                // Inserted right after the separator in MRU order.
                miMenu.Items.Insert(separatorIndex + count, mi);
                count++;
            }

            // The separator is hidden when there are no entries.
            miMenu_RecentDSSeparator.Visibility = (_mostRecentDSMenuItems.Count == 0) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void MenuEvent_LoadDataSourceSettings(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is MenuItem)
                {
                    // The full path is stored in DataContext and loaded on click.
                    string mostRecent = ((MenuItem)sender).DataContext as string;
                    LoadDataSourceSettings(mostRecent);
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public List<DataSource> DataSourceList
        {
            // Data sources listed in the current settings.
            get { return DataSourceEntries.GetDataSources(); }
        }

        public void AddDataSource(DataSource ds)
        {
            // Adds a settings entry with name, label, type name and id. The label comes from
            // GetDataSourceLabel and is null when no AOT was found.
            DataSourceEntries.DataSources.Add(new DataSourceEntry(ds.Name, GetDataSourceLabel(ds), ((DataSourceType)ds.DataSourceType).ToString(), ds.Id));
        }
        public AtlasUserDataSource GetActiveUserDataSourceSettings()
        {
            // Reporting mode uses the DataSource settings and upload modes UploadDataSource; both
            // require the host's UserSettings.
            if (!_isUploadMode)
            {
                return _host.UserSettings.DataSource;
            }
            return _host.UserSettings.UploadDataSource;
        }

        public List<string> MostRecentDataSources
        {
            get
            {
                // List of recent data source names, newest first.
                return _mostRecentDataSources;
            }
            set
            {
                _mostRecentDataSources = value;
            }
        }

        public TreeViewItem FocusedTreeViewItem
        {
            // Node targeted by context and toolbar commands. Setting a saved query node updates
            // the copy and move items for its scope, and any non-null node is selected in the
            // tree.
            get { return _treeItemSelection; }
            set
            {
                _treeItemSelection = value;
                // Other node types leave the copy and move items as they were.
                if (_treeItemSelection is SavedQueryTVI)
                {
                    UpdateQueryMenuVisibility(((SavedQueryTVI)_treeItemSelection).IsShared);
                }

                // A null node clears the field without changing the tree selection.
                if (_treeItemSelection != null)
                {
                    _treeItemSelection.IsSelected = true;
                }
            }
        }

        private void UpdateQueryMenuVisibility(bool isShared)
        {
            // Shared queries offer only copy or move to private, private queries only copy or move
            // to shared, in both the context menu and the toolbar menu.
            if (isShared)
            {
                miContext_CopyQueryToShared.Visibility = Visibility.Collapsed;
                miContext_MoveQueryToShared.Visibility = Visibility.Collapsed;
                miContext_CopyQueryToPrivate.Visibility = Visibility.Visible;
                miContext_MoveQueryToPrivate.Visibility = Visibility.Visible;
                miQuery_CopyShared.Visibility = Visibility.Collapsed;
                miQuery_MoveShared.Visibility = Visibility.Collapsed;
                miQuery_CopyPrivate.Visibility = Visibility.Visible;
                miQuery_MovePrivate.Visibility = Visibility.Visible;
            }
            else
            {
                miContext_CopyQueryToShared.Visibility = Visibility.Visible;
                miContext_MoveQueryToShared.Visibility = Visibility.Visible;
                miContext_CopyQueryToPrivate.Visibility = Visibility.Collapsed;
                miContext_MoveQueryToPrivate.Visibility = Visibility.Collapsed;
                miQuery_CopyShared.Visibility = Visibility.Visible;
                miQuery_MoveShared.Visibility = Visibility.Visible;
                miQuery_CopyPrivate.Visibility = Visibility.Collapsed;
                miQuery_MovePrivate.Visibility = Visibility.Collapsed;
            }
        }

        public void SetMostRecentDataSource(string newMostRecent)
        {
            // Puts the name in front and cuts the list to MostRecentLimit. An existing copy isn't
            // removed: ["A", "B"] plus "A" with limit 5 gives ["A", "A", "B"].
            int maxCount = GetActiveUserDataSourceSettings().MostRecentLimit;

            // Inserts into the current list before taking the range.
            MostRecentDataSources.Insert(0, newMostRecent);
            // GetRange yields a new list, so the property then holds that new list.
            MostRecentDataSources = MostRecentDataSources.GetRange(0, Math.Min(MostRecentDataSources.Count, maxCount));
        }

        public void SetMostRecentDataSource(List<string> newMostRecentList)
        {
            // Puts the whole list in front, keeping its order, then cuts to the limit; with limit
            // 3, [X] plus [A, B, C] gives [A, B, C].
            int maxCount = GetActiveUserDataSourceSettings().MostRecentLimit;
            MostRecentDataSources.InsertRange(0, newMostRecentList);
            MostRecentDataSources = MostRecentDataSources.GetRange(0, Math.Min(MostRecentDataSources.Count, maxCount));
        }

        public void SelectMostRecent()
        {
            // Select most recently edited node
            if (_isDisplayMostRecentDataSources)
            {
                // Moves the recent data source nodes to the top of the root with the last-edit
                // prefix. It then checks the default node, expands its parents and re-applies the
                // filter.
                List<string> mostRecent = MostRecentDataSources;

                // The old highlight is removed first; SelectDefaultNode checks a node again below.
                if (SelectedItem != null)
                {
                    HighlightTreeNode(SelectedItem, false);
                }

                int loops = 0;
                // Walks at most MostRecentLimit names; names without a node are skipped.
                for (int count = GetActiveUserDataSourceSettings().MostRecentLimit, index = 0; index < Math.Min(count, mostRecent.Count); index++)
                {
                    TreeViewItem node = FindNode_DataSource(mostRecent[index]);
                    if (node != null)
                    {
                        // Each found node is inserted at position 0 in turn, so with A before B in
                        // the list, B ends above A.
                        SetAsLastEdit(node, loops);
                        loops++;
                    }
                }
            }

            // SelectDefaultNode runs in every mode, not only when MRU is shown.
            TreeViewItem tvi = SelectDefaultNode();
            // Expands the ancestors so the checked node is visible.
            this.ExpandTreeViewItemPath(tvi);
            RefreshDataSourceTreeFilter();
        }

        public void SetAsLastEdit(TreeViewItem tvi, int index)
        {
            // Adds the last-edit prefix to the node's label and moves the node from its group to
            // the top of the root. Text after the last ':' is kept, so "P :Cust" stays "P :Cust"
            // after a second call, and a label "a:b" becomes "P :b".
            TextBlock txt = AtlasUserControlHelper.ExtractHeaderTextBlock(tvi);
            // Splitting on ':' drops any earlier prefix, together with any part of the label
            // before a colon.
            string[] txtSplit = txt.Text.Split(new char[] { ':' });
            txt.Text = STRING_LASTEDIT_PREFIX  + txtSplit[txtSplit.Length - 1].Trim();

            // The node is taken out of its group header so it can sit at the root.
            ItemsControl parentBranch = tvi.Parent as ItemsControl;

            if (parentBranch != null)
            {
                parentBranch.Items.Remove(tvi);
            }


            // Remove before Insert leaves the node in the root once, at index 0.
            _dataSourceTreeNodes.Remove(tvi);
            _dataSourceTreeNodes.Insert(0, tvi);
        }

        private void ExpandTreeViewItemPath(TreeViewItem tvi)
        {
            // Expands each TreeViewItem ancestor in turn and stops at the first parent that isn't
            // one.
            if (tvi != null && tvi.Parent != null && tvi.Parent is TreeViewItem)
            {
                ((TreeViewItem)tvi.Parent).IsExpanded = true;
                ExpandTreeViewItemPath(tvi.Parent as TreeViewItem);
            }
        }

        private static TreeViewItem FindFirstCheckableTreeViewItem(System.ComponentModel.ICollectionView items)
        {
            // Depth-first, parents before children: returns the first enabled node that is
            // checkable and implements IAtlasCheckableTreeViewItem, or null.
            TreeViewItem result = null;
            foreach (TreeViewItem item in items)
            {
                // Every item is cast to TreeViewItem, so the views passed in must hold only tree
                // items.
                if (item is IAtlasCheckableTreeViewItem && item.IsEnabled && ((IAtlasCheckableTreeViewItem)item).IsCheckable)
                {
                    result = item;
                }
                // Children are searched through their ItemCollection, which is itself a filtered
                // view, so hidden children are skipped.
                if (result == null)
                {
                    result = FindFirstCheckableTreeViewItem(item.Items);
                }
                if (result != null)
                {
                    break;
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Raised through NotifyPropertyChanged; Event_View_ShowSystemName raises it for
        /// IsShowSystemName.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        public void NotifyPropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void miQuery_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same setup as SavedQueryMenu_Opened, for the toolbar Saved Query submenu:
                // drill-down default only for ReportList and ReportSummary, both checks reflecting
                // the stored settings.
                SavedQueryTVI savedQueryTvi = FocusedTreeViewItem as SavedQueryTVI;
                if (savedQueryTvi != null && savedQueryTvi.Query != null)
                {
                    Query query = savedQueryTvi.Query;
                    if (query.QueryType == QueryType.ReportList || query.QueryType == QueryType.ReportSummary)
                    {
                        miQuery_DrillDownDefault.Visibility = Visibility.Visible;
                        miQuery_DrillDownDefault.IsChecked = savedQueryTvi.IsEqual(_userSettings.ReportSettings.GetDrillDownQuery(_host.Client.ConfigName(), query.DataConnection.Name, savedQueryTvi.DataSourceName));
                    }
                    else
                    {
                        miQuery_DrillDownDefault.Visibility = Visibility.Collapsed;
                    }
                    miQuery_QueryDefault.IsChecked = IsDefaultSavedQuery(savedQueryTvi);
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        #region control methods for saved query and templates

        public void PopulateTree_Upload()
        {
            // Data source groups are rebuilt only without a runtime licence; with one, the
            // create-templates branch is filled from whatever _groupNodes and
            // _ungroupedDataSources already hold.
            if (!AtlasLicence.IsRuntimeLicence(_host.Client))
            {
                BuildList_Group();
            }
            // Roots are attached before templates are built, because templates attach under
            // _tviUploadEditDocumentTemplates.
            AttachGroupNodesToTreeRoot_Upload();
            this.BuildList_InDocumentTemplates();
        }

        private void BuildList_InDocumentTemplates()
        {
            //order the query templates by data source
            var dsToTVIList = new Dictionary<string, DataSourceTVI>();
            // Builds the edit-templates branch from the host's in-document templates. A template
            // on another connection is skipped when more than one connection exists, and its node
            // is unchecked if selected. Each listed template goes under a non-checkable data
            // source node, built once per data source key, for its primary and journal header data
            // sources.
            foreach (Query q in _host.InDocumentTemplates)
            {
                // With a single connection every template is listed, whatever connection it names.
                if (
                    (_host.Client.DataConnections().Count > 1) &&
                    (q.DataConnection != null) &&
                    (DataConnectionSelected != null) &&
                    (!DataConnectionSelected.AreEqual(q.DataConnection.Name))
                    )
                {
                    // A hidden template can't stay the checked item.
                    UploadTemplateTVI uploadTemplateTVI = FindNode_UploadTemplate(q);
                    if (SelectedItem == uploadTemplateTVI)
                    {
                        SelectedItem = null;
                    }
                }
                else
                {
                    // Only templates whose type is in the saved query filter are listed.
                    if (_savedQueryFilter.Contains(q.QueryType))
                    {
                        string templateTitle;
                        q.Attributes.TryGetValue(AtlasQueryAttributeName.ReportTitle, out templateTitle);

                        // Journal templates get a node for the header data source as well as the
                        // primary one.
                        List<DataSource> dss = new List<DataSource>();
                        dss.Add(q.PrimaryDataSource);
                        if (q.JournalHeaderDataSource != null)
                        {
                            dss.Add(q.JournalHeaderDataSource);
                        }

                        // This data source's node receives the template; by default it is the
                        // primary one.
                        DataSource queryDataSource = GetQueryDataSource(q);
                        DataSourceTVI queryNode = null;
                        foreach (DataSource dsOnQuery in dss)
                        {
                            DataSourceTVI dsTvi;
                            // One node per data source key, shared by every template on that data
                            // source.
                            if (!dsToTVIList.TryGetValue(dsOnQuery.Key, out dsTvi))
                            {
                                dsTvi = (DataSourceTVI)this.NodeCreate_DataSource(new DataSource(dsOnQuery.DataSourceType, dsOnQuery.Name));
                                // These nodes group templates and can't be checked themselves.
                                dsTvi.IsCheckable = false;
                                dsToTVIList.Add(dsOnQuery.Key, dsTvi);
                                if (dsTvi.IsEqual(queryDataSource))
                                {
                                    queryNode = dsTvi;
                                }
                            }
                            else if (dsTvi.IsEqual(queryDataSource))
                            {
                                queryNode = dsTvi;
                            }
                        }

                        // Falls back to the main tree's node for the data source.
                        if (queryNode == null)
                        {
                            queryNode = FindNode_DataSource(queryDataSource.Name);
                        }

                        // Reuses the template node with the same title if one exists.
                        UploadTemplateTVI node = NodeCreate_UploadTemplate(q);
                        queryNode.AddSavedQuery(node);
                        AtlasUserControlHelper.AddTreeNodeToBranch(queryNode.Items, node);
                        queryNode.IsExpanded = true;
                    }
                }
            }
            // Query type labels are shown when more than one type is filtered.
            bool isShowQueryType = _savedQueryFilter.Count > 1;
            // The branch is emptied and refilled from this call's data source nodes.
            _tviUploadEditDocumentTemplates.Items.Clear();

            foreach (DataSourceTVI dsTvi in dsToTVIList.Values)
            {
                // Each is inserted at index 0, so the branch lists them in reverse order of
                // creation.
                AtlasUserControlHelper.InsertTreeNodeToBranch(_tviUploadEditDocumentTemplates.Items, dsTvi, 0);
                dsTvi.BuildChildren(isShowQueryType, false, null, null, null);
            }
        }

        protected virtual DataSource GetQueryDataSource(Query query)
        {
            // Primary data source by default; overridable for queries whose templates belong under
            // another data source.
            return query.PrimaryDataSource;
        }

        private UploadTemplateTVI NodeCreate_UploadTemplate(Query template)
        {
            // Reuses a node with the same title. Otherwise it creates one with rename, focus,
            // mouse and double-click handlers, plus the in-document menu in designer modes only.
            UploadTemplateTVI node = FindNode_UploadTemplate(template);
            if (node == null)
            {
                node = UploadTemplateTVI.CreateUploadTemplateNode(template, new RoutedEventHandler(TreeViewItem_Checked), new RoutedEventHandler(SavedQueryTreeViewItem_LostFocus));
                node.KeyDown += new KeyEventHandler(SavedQueryTreeViewItem_KeyDown);
                // Runtime modes get no context menu, so templates can't be deleted or duplicated
                // there.
                if (_dataSourcePaneMode == DataSourcePaneMode.JournalUploadDesigner || _dataSourcePaneMode == DataSourcePaneMode.TableUploadDesigner)
                {
                    node.ContextMenu = _inDocMenu;
                }
                else
                {
                    node.ContextMenu = null;
                }
                node.MouseDoubleClick += new MouseButtonEventHandler(Datasource_DoubleClicked);
                node.GotFocus += new RoutedEventHandler(TreeViewItem_Focused);
                node.MouseDown += new MouseButtonEventHandler(TreeViewItem_MouseDown);
                _uploadTemplateNodes.Add(node);
            }

            return node;
        }

        private UploadTemplateTVI FindNode_UploadTemplate(Query template)
        {
            // Matches on title against the template's ReportTitle attribute, so templates with
            // equal titles share one node.
            return _uploadTemplateNodes.Find(new Predicate<UploadTemplateTVI>(delegate(UploadTemplateTVI match)
            {
                return match.Title.Equals(template.Attributes[AtlasQueryAttributeName.ReportTitle]);
            }));
        }

        private UploadTemplateTVI FindNode_UploadTemplate(UploadTemplateTVI templateTVI)
        {
            // Matches on title only.
            return _uploadTemplateNodes.Find(new Predicate<UploadTemplateTVI>(delegate(UploadTemplateTVI match)
            {
                return match.Title.Equals(templateTVI.Title);
            }));
        }

        public void AttachGroupNodesToTreeRoot_Upload()
        {
            // Root layout for upload modes: the edit-templates branch, then the
            // create-using-template branch. The latter is emptied and refilled with group headers,
            // plus ungrouped data sources when there are no groups or show-all is on.
            _dataSourceTreeNodes.Add(_tviUploadEditDocumentTemplates);
            _dataSourceTreeNodes.Add(_tviUploadCreateTemplates);

            _tviUploadEditDocumentTemplates.IsExpanded = true;

            // Emptied so data source nodes from the last populate can be attached again.
            _tviUploadCreateTemplates.Items.Clear();
            bool groupHasNodes = false;
            if (_groupNodes.Count > 0)
            {
                groupHasNodes = true;
                foreach (TreeViewItem node in _groupNodes)
                {
                    AtlasUserControlHelper.AddTreeNodeToBranch(_tviUploadCreateTemplates.Items, node);
                }
            }

            // Same rule for ungrouped data sources as in the reporting layout.
            if (!groupHasNodes || IsShowAllDataSources())
            {
                foreach (TreeViewItem node in _ungroupedDataSources)
                {
                    AtlasUserControlHelper.AddTreeNodeToBranch(_tviUploadCreateTemplates.Items, node);
                }
            }
        }
    
        private void InitializeUploadRootNodes()
        {
            // Creates the two bold, expanded root headers of the upload tree from their labels.
            this._tviUploadEditDocumentTemplates = new TreeViewItem { IsExpanded = true };
            TextBlock editBlock = new TextBlock { Margin = AtlasUserControlHelper.TreeViewItemLabelMargin, Padding = AtlasUserControlHelper.TreeViewItemLabelPadding, Text = STR_EDIT_DOCUMENT_TEMPLATES, FontWeight = FontWeights.Bold };
            this._tviUploadEditDocumentTemplates.Header = AtlasUserControlHelper.CreateGridFromElements(editBlock);

            this._tviUploadCreateTemplates = new TreeViewItem { IsExpanded = true };
            editBlock = new TextBlock { Margin = AtlasUserControlHelper.TreeViewItemLabelMargin, Padding = AtlasUserControlHelper.TreeViewItemLabelPadding, Text = STR_CREATE_USING_TEMPLATE, FontWeight = FontWeights.Bold };
            this._tviUploadCreateTemplates.Header = AtlasUserControlHelper.CreateGridFromElements(editBlock);
        }

        private void InDocumentTestData()
        {
            // Replaces the host's template list with one Insert template on the CustTrans table
            // that has a single AccountNum range field.
            _host.InDocumentTemplates = new List<Query>();

            Query queryAppend = new QueryImpl();
            queryAppend.AddDataSource(new DataSource(DataSourceType.Table, "CustTrans", "Customer Transactions", 0));
            queryAppend.QueryType = QueryType.Insert;
            queryAppend.Attributes.Add(AtlasQueryAttributeName.ReportTitle, "Fake template append");

            FieldString fieldCompany = new FieldString("TestCompany", queryAppend.PrimaryDataSource, "AccountNum");
            queryAppend.PrimaryDataSource.RangeFields.Add(fieldCompany.Key, fieldCompany);

            _host.InDocumentTemplates.Add(queryAppend);
        }

        #endregion

        private void JournalSelectionChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox datasource = (CheckBox)sender;
                // The header and lines checkboxes act as a pair: checking one unchecks the other,
                // and unchecking the checked one re-checks it, so exactly one stays checked. The
                // guard ignores the events these changes raise.
                if (!_isProcessingJournalSelectionCheck)
                {
                    _isProcessingJournalSelectionCheck = true;

                    // IsChecked.Value assumes the checkbox isn't three-state.
                    if (datasource.IsChecked.Value)
                    {
                        if ((datasource == lblHeaderLabel) && (lblLinesLabel != null))
                        {
                            lblLinesLabel.IsChecked = false;
                        }
                        if ((datasource == lblLinesLabel) && (lblHeaderLabel != null))
                        {
                            lblHeaderLabel.IsChecked = false;
                        }
                    }
                    else
                    {
                        // Re-checks the box the user tried to clear.
                        datasource.IsChecked = true;
                    }
                    _isProcessingJournalSelectionCheck = false;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        public void SelectionChanged(bool isAtlasQuery)
        {
            // Called when the selection is not an Atlas query: the open query's output objects are
            // cleared, except for pivot tables.
            if ((!isAtlasQuery) && (_query != null))
            {
                // Pivot tables keep their output objects.
                if (_query.QueryType != QueryType.PivotTable)
                {
                    _query.OutputObjects.Clear();
                }
            }
        }

        private void lstDataConnection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Pushes the combo's selection into the property, whose guard ignores calls it caused
            // itself. A user-chosen connection starts without a reference.
            this.DataConnectionSelected = (DataConnection)this.lstDataConnection.SelectedItem;
            // Cleared after the property is set; callers that keep a reference set it again
            // afterwards.
            this.DataConnectionRefersTo = string.Empty;
        }

        private void LoadDataSources()
        {
            // Loads the settings file recorded for the current config and selected connection.
            LoadDataSourceSettings(GetActiveUserDataSourceSettings().ConnectionDataSource(_host.Client.ConfigName(), DataConnectionSelected));
        }

        /// <summary>
        /// Reference text chosen through reference editing; DataConnectionUpdateQuery copies it
        /// into the query's RefersTo attribute when it isn't empty.
        /// </summary>
        private string DataConnectionRefersTo { get; set; }

        private void cmdRefEdit_Click(object sender, RoutedEventArgs e)
        {
            // Opens reference editing with the current reference; an empty result means cancel.
            string initialText = DataConnectionRefersTo;
            string newText = ReferenceHelper.PerformReferenceEdit(_host, initialText, string.Empty);
            if (!newText.Equals(string.Empty))
            {
                // The first character of the returned text is dropped before it is resolved and
                // stored.
                newText = newText.Substring(1);
                string connectionName = ClientUtility.ResolveValue(newText, false);
                // Selects the connection with the resolved name, or clears the selection when none
                // matches; SingleOrDefault throws when more than one does.
                this.lstDataConnection.SelectedItem = this.lstDataConnection.ItemsSource.Cast<object>().Where(item => ((DataConnection)item).AreEqual(connectionName)).SingleOrDefault();
                // Stored after the selection change, which would otherwise clear it.
                this.DataConnectionRefersTo = newText;
            }
        }

        private CyriRen.Atlas40.AtlasCommon.Type.DataConnection GetQueryDataConnection(DataConnection connection)
        {
            // Only the connection name is carried into the query's connection object.
            return new CyriRen.Atlas40.AtlasCommon.Type.DataConnection()
                { 
                    Name = connection.ConnectionName 
                };
        }

        private AtlasDataSourceSettings DataSourceEntries
        {
            // Creates empty settings on first read, so reading this property never gives null.
            get { return _dataSourceEntries ?? (_dataSourceEntries = new AtlasDataSourceSettings()); }
            set { _dataSourceEntries = value; }
        }

        /// <summary>
        /// Static, so it is shared by every instance in the process: the DataConnectionSelected
        /// setter writes it, and the constructor reads it to restore the connection.
        /// </summary>
        public static string LastSelectedConnectionName { get; set; }
    }
}
