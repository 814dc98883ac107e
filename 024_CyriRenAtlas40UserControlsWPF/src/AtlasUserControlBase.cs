using DevComponents.WpfRibbon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using System.Linq;
using System;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using System.Diagnostics;
using CyriRen.Atlas40.AtlasCommonClient;
using System.ServiceModel;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using System.Windows.Threading;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// The base class for user controls in  the Atlas WPF.
    /// </summary>
    public class AtlasUserControlBase : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// the label used to indicate that the formula was updated rather than inserted.
        /// </summary>
        protected static readonly string UpdateLabel = AtlasLabelResource.GetLabel("@LBL243");

        /// <summary>
        /// the label used to indicate that the formula will be inserted.
        /// </summary>
        protected static readonly string InsertLabel = AtlasLabelResource.GetLabel("@LBL163");

        /// <summary>
        /// the label used to indicate that the formula will be saved.
        /// </summary>
        protected static readonly string SaveLabel = AtlasLabelResource.GetLabel("@LBL70");
        /// <summary>
        /// used to track the current host type.
        /// </summary>
        protected HostTypes _hostType = HostTypes.Worksheet;

        /// <summary>
        /// list of buttons in button group and the cmd associated with the click
        /// </summary>
        protected  Dictionary<CommandButton, System.Windows.Controls.Button> _commandButton = new Dictionary<CommandButton, System.Windows.Controls.Button>();

        /// <summary>
        /// the internal container for navigation pane
        /// </summary>
        NavigationPane _navigationPane = new NavigationPane();

        Dictionary<AtlasContentControlType, IAtlasUserContentControl> _contentControls = new Dictionary<AtlasContentControlType, IAtlasUserContentControl>();

        // layout grid for whole page
        Grid _mainGrid = new Grid();
        Grid _buttonGrid = new Grid();
        /// <summary>
        /// The ribbon is shared by every instance of this type.
        /// </summary>
        static Ribbon _ribbon = new Ribbon();
        protected string _queryId = "";
        // delegate that defines the prototype functionality that retrieves control value on user content controls
        public delegate string GetControlValueDelegate(string controlName);
        //delegate for collapse and expanded events
        public delegate void AtlasUserControlBaseCollapse();
        public delegate void AtlasUserControlBaseExpanded();
        public event AtlasUserControlBaseCollapse Collapse;
        public event AtlasUserControlBaseExpanded Expanded;
        public TaskPaneModes TaskPaneMode
        {
            get
            {
                return taskPaneMode;
            }
            set
            {
                taskPaneMode = value;
                if (value == TaskPaneModes.InsertMode)
                {
                    // This indexes the dictionary directly, so the OK button must be registered in
                    // _commandButton before the mode is set, or a KeyNotFoundException is thrown.
                    _commandButton[CommandButton.OK].Content = InsertLabel;
                }
                else if (value == TaskPaneModes.DesignMode)
                {
                    _commandButton[CommandButton.OK].Content = SaveLabel;
                }
            }
        }
        TaskPaneModes taskPaneMode;
        /// <summary>
        /// cache for current query type and may not need when insert form is replaced by the pane
        /// </summary>
        QueryType _queryType;

        /// <summary>
        /// cache the labels associated with QueryType 
        /// </summary>
        private readonly Dictionary<QueryType, string> _queryTypeToLabel = new Dictionary<QueryType, string>();
        /// <summary>
        /// Computed once for the type. Label, Table and Balance use the enum name instead of a
        /// client label.
        /// </summary>
        private static string STR_CACHE = ClientHelper.GetQueryTypeLabel(QueryType.Cache);
        private static string STR_TOPN = ClientHelper.GetQueryTypeLabel(QueryType.TopN);
        private static string STR_LABEL = QueryType.Label.ToString();
        private static string STR_LOOKUP = ClientHelper.GetQueryTypeLabel(QueryType.Lookup);
        private static string STR_TABLE = QueryType.Table.ToString();
        private static string STR_BALANCE = QueryType.Balance.ToString();
        // method delegate for request to cache formulas
        /// <summary>
        /// method to cache formulas
        /// </summary>
        CtpCacheFormulasDelegate _ctpCacheFormulas;
        /// <summary>
        /// Delegate that return xy coordination of the custom task panel
        /// </summary>
        protected GetXY _getXy;

        static Atlas40.AtlasClientServiceAppShared.ClientServiceResilientProxy _client;

        AIState _aiState;

        /// <summary>
        /// method to initialize the reference edit button
        /// </summary>
        CtpRefEditButtonDelegate _refedit;
        /// <summary>
        /// method to initialize the reference list button
        /// </summary>
        CtpRefListButtonDelegate _refList;
        /// <summary>
        /// method to process cancel button click
        /// </summary>
        protected CtpCancelButtonDelegate _cancel;
        /// <summary>
        /// encapsulated delegate of GetControl and GetTextBoxText
        /// </summary>
        private GetControlValueDelegate _GetControlValue = null;

        /// <summary>
        /// delegate to get document custom document defaults
        /// </summary>
        /// <returns>defaults and values</returns>
        public delegate Dictionary<string, string> GetDocumentPropertiesDelegate();
        private GetDocumentPropertiesDelegate _GetDocumentProperties = null;

        private AtlasUserSettings _userSettings;
        private CyriRen.Atlas40.AtlasCommon.Client.DataConnection _dataConnectionSelected;
        /// <summary>
        /// delegate to select control; utilized by graph control to delegate select
        /// control to datasource control in content panel
        /// </summary>
        AtlasSelectControlByNameDelegate _selectControl = null;
        /// <summary>
        /// replace the older data connection name with the new (b) names. When a
        /// DataConnectionSelect occurs, if the names do not match, the new name
        /// will be displayed. 
        /// </summary>
        protected DataConnectionNameReplaceAll _dataConnectionNameReplaceAll = null;

        //delegate for refresh controls event 
        public delegate void AtlasUserControlBaseRefreshControlEvent(AtlasCommon.Type.Query query);
        public event AtlasUserControlBaseRefreshControlEvent RefreshControlEvent;

        //delegate for query type changed
        public delegate void AtlasUserControlBaseQueryTypeChanged();
        public event AtlasUserControlBaseQueryTypeChanged QueryTypeChanged;

        //delegate for application window activate
        public delegate void AtlasUserControlBaseApplicationWindowActivate();
        public event AtlasUserControlBaseApplicationWindowActivate HostWindowActivate;        


        /// <summary>
        /// public constructor for AtlasUserControlBase
        /// </summary>
        public AtlasUserControlBase()
        {
            // remove UI elements from navigation pane
            NavigationPaneHelper.HideExpansion(_navigationPane);
            NavigationPaneHelper.HidePaneCustomization(_navigationPane);
            // The field is static, so every new instance reassigns the proxy that all instances
            // return from Client.
            _client = Atlas40.AtlasClientServiceAppShared.ClientService.Client(false);
            // create the navigation pane and main grid
            _ribbon.LicenseKey = "RIBBON-LICENSE-KEY-PLACEHOLDER";
            _mainGrid.RowDefinitions.Add(new RowDefinition());
            _mainGrid.RowDefinitions.Add(new RowDefinition());
            // Row 0 takes the remaining height for the navigation pane, and row 1 sizes itself to
            // the buttons.
            _mainGrid.RowDefinitions[1].Height = GridLength.Auto;
            _mainGrid.Children.Add(_navigationPane);
            Grid.SetRow(_navigationPane, 0);
            _navigationPane.Collapsed += new RoutedEventHandler(NavigationPane_Collapsed);
            _navigationPane.Expanded += new RoutedEventHandler(NavigationPane_Expanded);
            // The handlers are attached before the pane is expanded, so a change raised by this
            // assignment reaches them.
            _navigationPane.IsExpanded = true;
            // Any theme not listed below merges no skin, so the pane keeps its default look.
            ColourThemeSet();
            _mainGrid.Children.Add(_buttonGrid);
            Grid.SetRow(_buttonGrid, 1);
            Content = _mainGrid;
            // When the host window is activated, the selected pane's content is refreshed.
            HostWindowActivate += new AtlasUserControlBaseApplicationWindowActivate(ContentRefresh);
            // populate dictionary with labels for query types
            _queryTypeToLabel.Add(QueryType.SimpleList,ContentControl.AtlasUserContentControlReportColumnSelection.SIMPLE_LIST_STYLE);
            _queryTypeToLabel.Add(QueryType.ReportSummary, ContentControl.AtlasUserContentControlReportColumnSelection.SUMMARY_STYLE);
            _queryTypeToLabel.Add(QueryType.CrossTab, ContentControl.AtlasUserContentControlReportColumnSelection.CROSS_TAB_STYLE);
            _queryTypeToLabel.Add(QueryType.PivotTable, ContentControl.AtlasUserContentControlReportColumnSelection.PIVOT_STYLE);
            _queryTypeToLabel.Add(QueryType.Cache, STR_CACHE);
            _queryTypeToLabel.Add(QueryType.TopN, STR_TOPN);
            _queryTypeToLabel.Add(QueryType.Label, STR_LABEL);
            // LabelList shares its label with Label.
            _queryTypeToLabel.Add(QueryType.LabelList, QueryType.Label.ToString());
            _queryTypeToLabel.Add(QueryType.Lookup, STR_LOOKUP);
            _queryTypeToLabel.Add(QueryType.Table, STR_TABLE);
            _queryTypeToLabel.Add(QueryType.Balance, STR_BALANCE);
            
        }

        private void NavigationPane_Collapsed(object sender, RoutedEventArgs e)
        {
            
            // The buttons stay hidden while the pane is collapsed, and their row keeps its layout
            // space.
            _buttonGrid.Visibility = System.Windows.Visibility.Hidden;
            if (UserSettings != null)
            {
                // The current large-item count is saved before it is zeroed below, so expanding
                // can restore it. The order of these two steps matters.
                UserSettings.NavigatorPaneSettings.LargeIconCount = _navigationPane.LargeItemsCount;
            }
            _navigationPane.LargeItemsCount = 0;
            OnCollapse();
        }

        private void OnCollapse()
        {
            if (Collapse != null)
            {
                Collapse();
            }
        }

        private void NavigationPane_Expanded(object sender, RoutedEventArgs e)
        {

            _buttonGrid.Visibility = System.Windows.Visibility.Visible;
            SetLargeItemsDisplayed();
            OnExpanded();
        }

        private void SetLargeItemsDisplayed()
        {
            if (UserSettings != null)
            {
                // A saved count of -1 means "show every pane as a large item". For example, with 4
                // content controls, -1 gives 4 and a saved 2 gives 2.
                _navigationPane.LargeItemsCount = UserSettings.NavigatorPaneSettings.LargeIconCount.Equals(-1) ? _contentControls.Count : UserSettings.NavigatorPaneSettings.LargeIconCount;
            }
            else
            {
                _navigationPane.LargeItemsCount = _contentControls.Count;
            }
        }

        private void OnExpanded()
        {
            if (Expanded != null)
            {
                Expanded();
            }
        }

        public string QueryTypeToLabel(QueryType queryType)
        {
            // Throws KeyNotFoundException for any query type not added in the constructor.
            return _queryTypeToLabel[queryType];
        }
        public AtlasUserControlBase(AIState aiState)
            : this()
        {
            _aiState = aiState;
        }

        public void ColourThemeSet()
        {
            switch (ClientUtility.OfficeTheme())
            {
                    // blue theme
                case OfficeTheme.Blue:
                    _navigationPane.Resources.MergedDictionaries.Add(new DevComponents.WpfRibbon.themes.BlueSkin());
                    break;
                    //silver theme
                case OfficeTheme.Silver:
                    _navigationPane.Resources.MergedDictionaries.Add(new DevComponents.WpfRibbon.themes.GraySkin());
                    break;
                    // dark theme
                case OfficeTheme.Dark:
                    _navigationPane.Resources.MergedDictionaries.Add(new DevComponents.WpfRibbon.themes.BlackSkin());
                    break;
                default:
                    break;
            }
        }                 

        protected virtual void OnHostWindowActivate()
        {
             if (HostWindowActivate != null)
             {
                 HostWindowActivate();
             }           
        }
        
        /// <summary>
        /// the pane that contains all the control panes
        /// </summary>
        public NavigationPane NavigationPane
        {
            get 
            { 
                return _navigationPane; 
            }
            set
            {
                _navigationPane = value;
            }
        }

        /// <summary>
        /// the type of the query that the control is used to create.
        /// </summary>
        public QueryType QueryType
        {
            get
            {
                return _queryType;
            }
            set
            {
                _queryType = value;
                OnQueryTypeChanged();
            }
        }

        private void OnQueryTypeChanged()
        {
            if (QueryTypeChanged != null)
            {
                QueryTypeChanged();
            }
        }
       /// <summary>
       /// Property to get and set xy coordinates of CTP
       /// </summary>
        public GetXY getXY
        {
            get
            {
                return _getXy;
            }
            set
            {
                // Assigning adds to the delegate's invocation list instead of replacing it, so
                // every handler assigned is called.
                _getXy += value;
            }
        }

        protected void ContentControlAdd(Dictionary<AtlasContentControlType,IAtlasUserContentControl> atlasUserContentControls)
        {
            // The caller's dictionary is kept as it is, not copied, and it replaces any earlier
            // set. Changes the caller makes later are seen here.
            _contentControls = atlasUserContentControls;
            foreach (AtlasContentControlType k in _contentControls.Keys)
            {
                DevComponents.WpfRibbon.PaneItem paneItem = CreatePaneItem(atlasUserContentControls[k].Title, atlasUserContentControls[k].Title, ClientUtility.ImageStringGet(atlasUserContentControls[k].ContentType.ToString(), ClientUtility.ImageSize._24, ClientUtility.ImageType.Control), ClientUtility.ImageStringGet(atlasUserContentControls[k].ContentType.ToString(), ClientUtility.ImageSize._16, ClientUtility.ImageType.Control), atlasUserContentControls[k]);
                // The index is read before the item is added, so it equals the position the pane
                // item takes. NavigationPaneSet relies on this, which holds only while the items
                // are not reordered or removed.
                atlasUserContentControls[k].IPanel = _navigationPane.Items.Count;
                atlasUserContentControls[k].PaneItem = paneItem;
                _navigationPane.Items.Add(paneItem);
            }
            // This runs after all items are added, so a -1 setting shows every pane.
            SetLargeItemsDisplayed();
        }

        protected DevComponents.WpfRibbon.PaneItem CreatePaneItem(string title, string header, string imageSource, string smallImageSource, IAtlasUserContentControl content)
        {
            return NavigationPaneHelper.CreatePaneItem(header, imageSource, smallImageSource, content);
        }        

        protected void NavigationPaneSet(IAtlasUserContentControl aucc)
        {
            (_navigationPane.Items[aucc.IPanel] as PaneItem).Content = aucc;
            aucc.PaneItem = _navigationPane.Items[aucc.IPanel] as PaneItem;
        }

        protected PaneItem NavigationPaneGet(int i)
        {
            return (PaneItem)_navigationPane.Items[i];
        }

        protected void NavigationPaneHeightSet()
        {
            int iPaneItemVisible=0;
            for (int i = 0; i < _navigationPane.Items.Count; i++)
            {
                if (((PaneItem)_navigationPane.Items[i]).Visibility.Equals(System.Windows.Visibility.Visible))
                {
                    ++iPaneItemVisible;
                }
            }
           // Only visible items are counted. For example, 5 items with 2 collapsed gives 3 large
           // items.
           _navigationPane.LargeItemsCount=iPaneItemVisible;

        }

        protected void ButtonsAdd(Dictionary<CommandButton, System.Windows.Controls.Button> commandButton)
        {
            foreach (CommandButton key in commandButton.Keys)
            {
                // Each button gets a new column at the end. Calling this again without
                // ButtonsClear adds more columns, and _commandButton is not updated here.
                commandButton[key].MinWidth = 45;
                commandButton[key].Margin = new Thickness(2, 2, 0, 2);
                _buttonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                _buttonGrid.Children.Add(commandButton[key]);
                // Count - 1 is the column just added.
                Grid.SetColumn(commandButton[key], _buttonGrid.ColumnDefinitions.Count - 1);
            }
        }

        protected void ButtonsClear()
        {
            // Only the grid is emptied; the _commandButton entries stay.
            _buttonGrid.ColumnDefinitions.Clear();
            _buttonGrid.Children.Clear();
        }

        /// <summary>
        /// Common protocol used by various control host to process the query ab its content.
        /// 
        /// This usually refreshes the controls with the new query if present in the ui specific object
        /// model (Excel, VSTO, StdAlone, Word).
        /// 
        /// When opening a mht, the hosting element can create a document scoped content control and hence callback.
        /// 
        /// </summary>
        /// <param name="query"></param>
        public void QueryUpdated(Atlas40.AtlasCommon.Type.Query query)
        {
            // This setter does more than store the value. It also sets DataConnectionValid and,
            // when user settings exist, copies the connection paths into them and re-initializes
            // AtlasUserControlIO.
            DataConnectionSelected = Client.GetDataConnection(query.DataConnection.Name);

            // The control may have had a modification from the system (data source) or
            // from another attempt to cache a formula. We can't infer that the content
            // panel's content needs to be refresh. Trust the content panel itself and
            // commit to the problem here. 

            // If the mode is now Update, then the button name needs to reflect this.
            if (TaskPaneMode == TaskPaneModes.InsertMode)
            {
                System.Windows.Controls.Button btn = null;
                // TryGetValue lets a panel without an OK button take the update. Only the label
                // changes; TaskPaneMode stays InsertMode.
                if (this._commandButton.TryGetValue(CommandButton.OK, out btn))
                {
                    btn.Content = UpdateLabel;
                }
            }

            // update the UI state if the cell has been changed or it has been removed.
            if (string.IsNullOrEmpty(this._queryId) || !query.Attributes.ContainsKey(AtlasCommon.Type.AtlasQueryAttributeName.Id) || !query.Attributes[AtlasCommon.Type.AtlasQueryAttributeName.Id].Equals(this._queryId))
            {
                // Content controls are refreshed when no query id is recorded yet, when the query
                // carries no Id attribute, or when its Id differs from the recorded one. A query
                // whose Id matches the recorded one skips both loops, but RefreshControlEvent is
                // still raised below.
                foreach (var key in _contentControls.Keys)
                {
                    _contentControls[key].QueryUpdated(query);
                }

                // Every content control receives the query in the loop above before any of them
                // refreshes, so a refresh can rely on the other panes already holding the new
                // query.
                foreach (var key in _contentControls.Keys)
                {
                    _contentControls[key].ContentRefresh();
                }                
                // An empty value means the next QueryUpdated refreshes the panes whatever its Id
                // attribute holds.
                _queryId = (query.Attributes.ContainsKey(Atlas40.AtlasCommon.Type.AtlasQueryAttributeName.Id)) ? query.Attributes[Atlas40.AtlasCommon.Type.AtlasQueryAttributeName.Id] : string.Empty;
            }
            if (RefreshControlEvent != null)
            {
                RefreshControlEvent(query);
            }     }    

        /// <summary>
        /// returns the query data connection if it exists, otherwise validate with the ServerDataConnectionSelect to get updated by the user
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        protected bool ValidateQueryDataConnection(Atlas40.AtlasCommon.Type.Query query)
        {
            bool isValid = true;
            // The result starts as true and turns false only when no connection with the query's
            // name exists. The dialog below is modal, so its handlers run, and may set it back to
            // true, before the method returns.
            DataConnectionSelected = Client.GetDataConnection(query.DataConnection.Name);
            if (DataConnectionSelected == null)
            {   // A data connection with this name does not exist, it was deleted or renamed
                // on this workstation; the user has to be informed.
                isValid = false;
                DataConnectionSelect dataconnectionSelect = new DataConnectionSelect();
                dataconnectionSelect.OnDataConnectionSelectUpdate += (string connectionName) =>
                {
                    query.DataConnection = new Atlas40.AtlasCommon.Type.DataConnection() { Name = connectionName };
                    // The query gets a new DataConnection object holding only the chosen name, and
                    // the selection is looked up again by that name.
                    DataConnectionSelected = Client.GetDataConnection(query.DataConnection.Name);
                    isValid = true;
                };
                dataconnectionSelect.OnDataConnectionReplaceAll += (string oldName, string newName) =>
                {
                    query.DataConnection = new Atlas40.AtlasCommon.Type.DataConnection() { Name = newName };
                    DataConnectionSelected = Client.GetDataConnection(query.DataConnection.Name);
                    isValid = true;
                    // The handler runs only after the query and the selection have been switched
                    // to the new name.
                    DataConnectionNameReplaceAll(oldName,newName);
                };
                // Replace-all is offered only when a handler is assigned, so the handler call
                // above never runs without one.
                dataconnectionSelect.ReplaceAllEnabled = this.DataConnectionNameReplaceAll != null;
                dataconnectionSelect.DataConnections = Client.DataConnections();
                dataconnectionSelect.MissingConnectionName = query.DataConnection.Name;
                // If the dialog closes without a selection event, the method returns false and
                // DataConnectionSelected stays null.
                dataconnectionSelect.ShowDialog();
            }
            else if (!query.DataConnection.Name.Equals(DataConnectionSelected.ConnectionName))
            {   // In all cases, the query sheet data connection should match the task panel data connection.
                // The query is renamed to the name the client returned, so the query and the panel
                // hold the same connection name afterwards.
                query.DataConnection = new Atlas40.AtlasCommon.Type.DataConnection() { Name = DataConnectionSelected.ConnectionName };
            }

            return isValid;
        }

        /// <summary>
        /// helper function to refresh UI content on IAtlasUserContentControl;
        /// this refreshes everytime the content panel receives control
        /// </summary>
        private void ContentRefresh()
        {
            // -1 means no pane is selected. Only the selected pane is refreshed, and its content
            // must implement IAtlasUserContentControl.
            if (!NavigationPane.SelectedIndex.Equals(-1))
            {
                ((IAtlasUserContentControl)(_navigationPane.Items[NavigationPane.SelectedIndex] as PaneItem).Content).ContentRefresh();
            }
        }

        public void ApplicationWindowActivate()
        {
            ContentRefresh();
        }

        /// <summary>
        /// update displayed pane based on selected paneType
        /// </summary>
        /// <param name="paneType"></param>
        /// <returns></returns>
        public bool SwitchToPane(AtlasContentControlType paneType)
        {
            bool switchPane = false;
            foreach (var item in NavigationPane.Items)
            {
                // Items whose content is not a content control are skipped. The first match is
                // selected, and false means nothing changed.
                if (((PaneItem)item).Content is IAtlasUserContentControl)
                {
                    if (((IAtlasUserContentControl)((PaneItem)item).Content).ContentType == paneType)
                    {
                        NavigationPane.SelectedItem = item;
                        switchPane = true;
                        break;
                    }
                }
            }
            return switchPane;
        }

        public void ApplicationSelectionChange()
        {
            // Clearing the recorded id makes the next QueryUpdated refresh every pane. The OK
            // label goes back to the insert text.
            _queryId = string.Empty;
            if (_commandButton.ContainsKey(CommandButton.OK))
            {
                _commandButton[CommandButton.OK].Content = InsertLabel;
            }
            foreach (var cc in _contentControls.Values)
            {
                if (cc is ISelectionChangedListener)
                {
                    ((ISelectionChangedListener)cc).SelectionChanged(false);
                }
            }
        }


        public CtpCacheFormulasDelegate CachedFormulas
        {
            get
            {
                return _ctpCacheFormulas;
            }
            set
            {
                _ctpCacheFormulas = value;
            }
        }

        /// <summary>
        /// encapsulates the delegate GetControl or the GetTextBoxText.
        /// </summary>
        public GetControlValueDelegate GetControlValue
        {
            get { return _GetControlValue; }
            set { _GetControlValue = value; }
        }

        /// <summary>
        /// encapsulates the program that returns custom document properties.
        /// </summary>
        public GetDocumentPropertiesDelegate GetDocumentProperties
        {
            get { return _GetDocumentProperties; }
            set { _GetDocumentProperties = value; }
        }
        public Grid MainGrid
        {
            get
            {
                return _mainGrid;
            }
            set
            {
                _mainGrid = value;
            }
        }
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
        public CtpRefEditButtonDelegate RefEdit
        {
            get
            {
                return _refedit;
            }
            set
            {
                _refedit = value;
            }
        }
        public CtpRefListButtonDelegate RefList
        {
            get
            {
                return _refList;
            }
            set
            {
                _refList = value;
            }
        }
        public CyriRen.Atlas40.AtlasClientServiceAppShared.ClientServiceResilientProxy Client
        {
            [DebuggerStepThrough]
            get
            {
                return _client;
            }
        }
        internal void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // At least one handler must be assigned through Cancel, or this call throws a
            // NullReferenceException.
            _cancel();
        }
        public CtpCancelButtonDelegate Cancel
        {
            get
            {
                return _cancel;
            }
            set
            {
                // Handlers are combined, not replaced, and cmdCancel_Click calls all of them in
                // turn.
                _cancel += value;
            }
        }
        /// <summary>
        /// get aistate of the content panel
        /// </summary>
        public AIState AddInState
        {
            get
            {
                return this._aiState;
            }
        }
        
        public virtual Dictionary<string, AtlasDataSourceSettings> DataSourceList
        {
            get
            {
                return _dataSourceList;
            }
            set
            {
                _dataSourceList = value;
            }
        }
        /// <summary>
        /// Data source names are matched regardless of case.
        /// </summary>
        Dictionary<string, AtlasDataSourceSettings> _dataSourceList = new Dictionary<string, AtlasDataSourceSettings>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// the sharable user settings from the current addin.
        /// </summary>
        public virtual AtlasUserSettings UserSettings
        {
            get { return _userSettings; }
            set 
            { 
                _userSettings = value;
                // Setting the settings applies the current connection's paths to them as well.
                UserSettingsDataConnectionSavedQueryPaths();
            }
        }

        /// <summary>
        /// Returns the connection selected by the ServerDataConnectionSelect control
        /// </summary>
       public CyriRen.Atlas40.AtlasCommon.Client.DataConnection DataConnectionSelected
        {
            get
            {
                return _dataConnectionSelected;
            }
            set
            {
                _dataConnectionSelected = value;
                // Validity follows the null state of the connection alone.
                DataConnectionValid = !(value == null);
                // Reseting this value will force an update of the user settings.
                UserSettingsDataConnectionSavedQueryPaths();
            }
        }

        void UserSettingsDataConnectionSavedQueryPaths()
        {
            // The the two paths can vary from data connection to connection, a controlled place where
            // the report or document creator can set either would be the right place. So only if the
            // data connection item is set, force it.
            if (DataConnectionSelected != null && UserSettings != null)
            {
                UserSettings.GeneralSettings.LocalCustomPath = DataConnectionSelected.LocalCustomPath;
                UserSettings.GeneralSettings.SharedPath = DataConnectionSelected.SharedPath;
                // Initialize runs after both paths are written, so it picks up the connection's
                // values.
                AtlasUserControlIO.Initialize(UserSettings);
            }
        }
        /// <summary>
        /// encapsulates the delegate SelectControl
        /// </summary>
        public AtlasSelectControlByNameDelegate SelectControl
        {
            get { return _selectControl; }
            set { _selectControl = value; }
        }

        /// <summary>
        /// a list of the templates that potencially exist inside a paragraph or within the
        /// document. As the document is opened, the list is populated and then maintained
        /// in the Document object. Future opening the control, must check this collection first.
        /// </summary>
        public List<Atlas40.AtlasCommon.Type.Query> InDocumentTemplates
        {
            get
            {
                return _inDocumentTemplates;
            }
            set
            {
                _inDocumentTemplates = value;
            }
        }
        /// <summary>
        /// a list of the templates that potencially exist inside a paragraph or within the
        /// document. As the document is opened, the list is populated and then maintained
        /// in the Document object. Future opening the control, must check this collection first.
        /// </summary>
        private List<Atlas40.AtlasCommon.Type.Query> _inDocumentTemplates = new List<Atlas40.AtlasCommon.Type.Query>();

        /// <summary>
        /// Specifies the function to delete a query template from the document or cell.
        /// </summary>
        public delegate bool QueryFunctionDelegate(Atlas40.AtlasCommon.Type.Query template);
        public QueryFunctionDelegate DeleteInDocumentTemplate { get; set; }

        /// <summary>
        /// The modes for which the folder ribbon interface must display items.
        /// </summary>
        public enum TaskPaneModes
        {
            /// <summary>
            /// When inserting the object, the folder must display the insert button.
            /// </summary>
            InsertMode,
            /// <summary>
            /// When designing or removing, the folder must display saved and 
            /// close buttons, or remove selection context.
            /// </summary>
            DesignMode
        }

        /// <summary>
        /// Specifies the function to delete content.
        /// </summary>
        public AtlasControlNameTypeDelegate DeleteContent { get; set; }

        public delegate bool BooleanStringDelegate(string name);
        public BooleanStringDelegate DeleteCache { get; set; }

        protected internal bool DataConnectionValid
        {
            get { return _dataConnectionValid; }
            set { _dataConnectionValid = value; }
        }
        /// <summary>
        /// The value is true until a connection is first assigned.
        /// </summary>
        private bool _dataConnectionValid = true;

        protected void BindCommandToButton(Button elem, CommandModel cmd)
        {
            elem.Command = cmd.Command;
            // The button passes itself as the command parameter. CommandTarget routes the command
            // to the bindings on this control.
            elem.CommandParameter = elem;
            elem.CommandTarget = this;
            CreateCommandBinding.SetCommand(this, cmd);
        }

        /// <summary>
        /// enumerates the buttons and their cmd that are available in this content panel
        /// </summary>
        protected enum CommandButton
        {
            Save,
            OK,
            Apply,
            Cancel,
            Favorites,
        }

        public Func<List<AtlasCommon.Type.Query>> GetQueriesAtSelection { get; set; }

        public DataConnectionNameReplaceAll DataConnectionNameReplaceAll { 
            get {
                return _dataConnectionNameReplaceAll;
            }
            set {
                _dataConnectionNameReplaceAll = value;
            }
        }
    }
}
