/*
 * Hosts a ribbon window that shows drill-down query results as document tabs and keeps them in
 * step with a DrillDownModel. The model's events create tabs (kept in _drillDowns by query name),
 * refresh their grids, rename them and report reference errors. Activating a grid row feeds that
 * row's values back into the model and reruns the other visible tabs. Three side panes, for
 * editing, saving and query properties, are built on demand, cached by pane type and docked on the
 * left, each wrapping a control created once in Initialize. Ribbon commands print the active grid,
 * copy its result as text and HTML, and paste it into new or open Excel, Word or PowerPoint files,
 * while a runtime-only license disables the editing commands and keeps the side panes out of the
 * dock.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Printing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Resources;
using System.Xml;
using DevComponents.WpfRibbon.themes;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DockManager;
using Infragistics.Windows.DockManager.Events;
using Infragistics.Windows.Reporting;
using Infragistics.Windows.Ribbon;
using Infragistics.Windows.Ribbon.Events;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Word;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;
using Application = System.Windows.Application;
using DataTable = System.Data.DataTable;
using ResourceDictionary = System.Windows.ResourceDictionary;
using Window = System.Windows.Window;

#endregion

// ReSharper disable InconsistentNaming
namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    /// <summary>
    /// Interaction logic for DrillDownViewer.xaml
    /// </summary>
    public partial class DrillDownViewer : XamRibbonWindow
    {
        /// <summary>
        /// Resolves the label IDs below into display text once per process. C# runs the static
        /// field initializers before this body wherever they appear in the class, so the ID fields
        /// are already set here. If the returned dictionary lacks any of these IDs, its indexer
        /// throws KeyNotFoundException, which surfaces as a TypeInitializationException on first
        /// use of the class.
        /// </summary>
        static DrillDownViewer()
        {
            Dictionary<string, string> dictionary = AtlasLabelResource.GetLabels(new List<string>
            {
                STR_CLOSE_ID,
                STR_COPY_ID,
                STR_MODIFY_ID,
                STR_REFRESH_ID,
                STR_SAVE_AS_ID,
                STR_PRINT_ID,
                STR_PROPERTIES_ID,
                STR_EXIT_ID,
                STR_EXPORT_ID,
                STR_QUERY_ID,
                STR_REPORTING_ID,
                STR_HOME_ID
            });

            STR_CLOSE = dictionary[STR_CLOSE_ID];
            STR_COPY = dictionary[STR_COPY_ID];
            STR_MODIFY = dictionary[STR_MODIFY_ID];
            STR_REFRESH = dictionary[STR_REFRESH_ID];
            STR_SAVE_AS = dictionary[STR_SAVE_AS_ID];
            STR_PRINT = dictionary[STR_PRINT_ID];
            STR_PROPERTIES = dictionary[STR_PROPERTIES_ID];
            STR_EXIT = dictionary[STR_EXIT_ID];
            STR_EXPORT = dictionary[STR_EXPORT_ID];
            STR_QUERY = dictionary[STR_QUERY_ID];
            STR_REPORTING = dictionary[STR_REPORTING_ID];
            STR_HOME = dictionary[STR_HOME_ID];
        }

        /// <summary>
        /// Label resource IDs passed to AtlasLabelResource.GetLabels; each has a matching public
        /// text field below, filled by the static constructor.
        /// </summary>
        private static string STR_CLOSE_ID = "@LBL341";
        private static string STR_COPY_ID = "@LBL368";
        private static string STR_MODIFY_ID = "@LBL241";
        private static string STR_REFRESH_ID = "@LBL133";
        private static string STR_SAVE_AS_ID = "@LBL330";
        private static string STR_PRINT_ID = "@LBL52";
        private static string STR_PROPERTIES_ID = "@LBL397";
        private static string STR_EXIT_ID = "@LBL344";
        private static string STR_EXPORT_ID = "@LBL113";
        private static string STR_QUERY_ID = "@LBL399";
        private static string STR_REPORTING_ID = "@LBL299";
        private static string STR_HOME_ID = "@LBL208";
        /// <summary>
        /// Display captions, public so other code can read them; they hold null until the static
        /// constructor has run.
        /// </summary>
        public static string STR_CLOSE;
        public static string STR_COPY;
        public static string STR_MODIFY;
        public static string STR_REFRESH;
        public static string STR_SAVE_AS;
        public static string STR_PRINT;
        public static string STR_PROPERTIES;
        public static string STR_EXIT;
        public static string STR_EXPORT;
        public static string STR_QUERY;
        public static string STR_REPORTING;
        public static string STR_HOME;



        /// <summary>
        /// Keys for the left-docked side panes; each value selects one factory call in
        /// GetSplitContentPane and comes back as PaneType when a pane closes.
        /// </summary>
        public enum DrillDownPaneTypes
        {
            EditQuery,
            SaveQuery,
            QueryProperties
        }

        /// <summary>
        /// Side panes currently open, by type. An entry exists from the first GetSplitContentPane
        /// call until CloseSplitContentPane removes it; a later request then builds a new pane.
        /// </summary>
        private readonly Dictionary<DrillDownViewer.DrillDownPaneTypes, DrillDownSplitContentPane> _drillDownSplitPanes = new Dictionary<DrillDownPaneTypes, DrillDownSplitContentPane>();
        /// <summary>
        /// Drill-down tabs keyed by the query's GetName(); the model event handlers look tabs up
        /// here by that name, so names must be unique within the window.
        /// </summary>
        private readonly Dictionary<string, DrillDownContentPane> _drillDowns = new Dictionary<string, DrillDownContentPane>();
        private DrillDownModel _drillDownModel;
        private readonly ClientServiceResilientProxy _client;
        private readonly AtlasUserSettings _userSettings;
        private readonly DataConnection _dataConnection;
        /// <summary>
        /// Inner controls of the side panes, created once in Initialize and reused whenever a
        /// closed pane is rebuilt.
        /// </summary>
        private AtlasQueryEditorPane _cntModifyQueryPane;
        private SaveQueryDialogControl _cntSavedQueryControl;
        private SavedQueryPropertiesControl _cntSavedQueryPropertiesControl;

        /// <summary>
        /// Validates the query before any window is built; only an error-free query opens a viewer,
        /// and ShowDialog blocks the caller until the user closes it. Otherwise the validator's
        /// error text is shown with the version number in the title.
        /// </summary>
        public static void ShowDrillDown(ClientServiceResilientProxy client, AtlasUserSettings userSettings, Query query,Query defaultDrillDownQuery, bool isInDocumentDrillDown)
        {

            List<AtlasQueryValidatorError> errors = AtlasQueryValidator.GetInstance(client).ValidateQuery(query, false);
            if (!AtlasQueryValidatorErrorHelper.HasErrors(errors))
            {
                // The viewer uses the client's connection looked up by the query's connection
                // name.
                var drillDown = new DrillDownViewer(client, userSettings, client.GetDataConnection(query.DataConnection.Name));
                drillDown.AddDrillDownQuery(query,defaultDrillDownQuery, isInDocumentDrillDown);
                drillDown.ShowDialog();
                
            }
            else
            {
                MessageBox.Show(
                        AtlasQueryValidatorErrorHelper.ErrorString(errors),
                        string.Format("Atlas {0}", AtlasVersion.VersionNumber()),
                        MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Order matters: model events are hooked before any query is set, InitializeComponent must
        /// run before Initialize touches named XAML elements, and stored window settings are
        /// applied last, over the XAML defaults.
        /// </summary>
        public DrillDownViewer(ClientServiceResilientProxy client, AtlasUserSettings userSettings, DataConnection dataConnection)
        {
            this.Cursor = Cursors.Wait;
            _client = client;
            _userSettings = userSettings;
            _dataConnection = dataConnection;
            _drillDownModel = new DrillDownModel(_client, _userSettings);
            _drillDownModel.NotifyDrillDownHeaderModifiedEvent +=
                OnHeaderModified;
            _drillDownModel.NotifyEDTDrillDownQueryAddedEvent +=
                OnEDTDrillDownQueryAdded;
            _drillDownModel.NotifyDrillDownQueryAddedEvent += OnDrillDownQueryAdded;
            _drillDownModel.NotifyDrillDownExecutedEvent += OnDrillDownExecuted;
            _drillDownModel.NotifyDrillDownErrorEvent += OnDrillDownError;
            InitializeComponent();
            Initialize();

            //Hide for runtime license
            if (Control_RunTimeClientLic() == true)
            {
                this.cmdModify.IsEnabled = false;
                this.cmdSaveAs.IsEnabled = false;
                this.cmdProperties.IsEnabled = false;

                this.cmdModify.Click -= Event_Modify;
                this.cmdSaveAs.Click -= Event_SaveAs;
                this.cmdProperties.Click -= Event_Properties; 
            }
            DrillDownViewerSettings.RestoreSettings(this);
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Listens for tab changes and builds the side-pane controls; the save control gets
        /// OnQuerySaved as its callback, and the PowerPoint command starts disabled.
        /// </summary>
        private void Initialize()
        {

            docGroupHost.SelectionChanged +=
                DrillDownTabSelectionChanged;
            _cntModifyQueryPane = new AtlasQueryEditorPane(_client);
            _cntSavedQueryControl = new SaveQueryDialogControl(_client, _dataConnection, OnQuerySaved);
            _cntSavedQueryPropertiesControl = new SavedQueryPropertiesControl(_client, _userSettings, false, new ReportingQueryPropertiesPreview());
            this.cmdPowerPoint.IsEnabled = false;
        }

        /// <summary>
        /// Closes the save pane whatever saveOK holds; the save pane must be open, since
        /// CloseSplitContentPane indexes the cache directly.
        /// </summary>
        private void OnQuerySaved(bool saveOK)
        {
            CloseSplitContentPane(DrillDownPaneTypes.SaveQuery);
        }

        /// <summary>
        /// Builds the drill-down query from the source query and the default drill-down query and
        /// hands it to the model; no tab is created in this method. isInDocumentDrillDown decides
        /// whether the builder sets selected-row values.
        /// </summary>
        public void AddDrillDownQuery(Query query,Query defaultDrillDownQuery, bool isInDocumentDrillDown)
        {
            this.Cursor = Cursors.Wait;
            bool setSelectedRowValue = isInDocumentDrillDown;
            var drillDownQuery = DrillDownQueryBuilder.BuildDrillDownQuery(query,defaultDrillDownQuery, setSelectedRowValue, _client);
            _drillDownModel.SetDrillDownQuery(drillDownQuery);
            this.Cursor = Cursors.Arrow;

        }

        /// <summary>
        /// True only when the license capability equals RuntimeClientOnly; the license is fetched
        /// again on every call, nothing is cached.
        /// </summary>
        public bool Control_RunTimeClientLic()
        {
            if (GetLicenseCapability() != (int)AtlasClientServiceApp.Library.Common.Enum_LicCapabilities.RuntimeClientOnly)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same test as Control_RunTimeClientLic, against ExcelClientOnly.
        /// </summary>
        public bool Control_ExcelClientLic()
        {
            if (GetLicenseCapability() != (int)AtlasClientServiceApp.Library.Common.Enum_LicCapabilities.ExcelClientOnly)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prefers the client's license: its LicenseDoc must be XML whose first LicenseCapabilities
        /// element holds an integer that fits Int16, e.g. text "12" yields 12. With no license from
        /// the client, the value from LicUtil is used.
        /// </summary>
        private int GetLicenseCapability()
        {
            int licCapability;
            License lic = _client.GetLicense();
            if (lic != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(lic.LicenseDoc);
                licCapability = Convert.ToInt16(((XmlElement)doc.GetElementsByTagName("LicenseCapabilities")[0]).InnerText);
            }
            else
            {
                licCapability = LicUtil.GetLicCapabilities();
            }
            return licCapability;
        }



        #region UpdateGrid

        #region Event Handlers

        /// <summary>
        /// Wraps a newly added drill-down in a tab whose grid reports activated rows to
        /// GridRecordActivated, registers it by name and adds it to the document host.
        /// Dictionary.Add throws ArgumentException if a tab with that name is already registered.
        /// </summary>
        public void OnDrillDownQueryAdded(DrillDownQueryBase drillDown)
        {
            DrillDownContentPane cntPane = new DrillDownContentPane(drillDown,
                                                                    GridRecordActivated);
            _drillDowns.Add(drillDown.GetName(), cntPane);
            this.docGroupHost.Items.Add(cntPane);
        }

        /// <summary>
        /// Same as OnDrillDownQueryAdded, but EDT tabs also handle Closed, so closing one deletes
        /// its query from the model and drops it from _drillDowns; ordinary tabs have no such hook.
        /// </summary>
        public void OnEDTDrillDownQueryAdded(DrillDownQueryBase edtDrillDown)
        {
            DrillDownContentPane cntPane = new DrillDownContentPane(edtDrillDown,
                                                                    GridRecordActivated);

            cntPane.Closed += DrillDownEDTTabClosed;
            _drillDowns.Add(edtDrillDown.GetName(), cntPane);
            this.docGroupHost.Items.Add(cntPane);
        }


        /// <summary>
        /// Redraws the grid of the tab whose query just ran; the name must already be registered,
        /// or the lookup throws KeyNotFoundException.
        /// </summary>
        private void OnDrillDownExecuted(DrillDownQueryBase drillDownQuery)
        {

            string name = drillDownQuery.GetName();
            DrillDownContentPane pane = _drillDowns[name];
            pane.UpdateGrid();
            Trace.WriteLine("On drill down executed");
        }

        /// <summary>
        /// The new header is read from the tab's own query, found by the name argument; the
        /// drillDown argument is not used.
        /// </summary>
        public void OnHeaderModified(string name, DrillDownQueryBase drillDown)
        {
            DrillDownContentPane pane = _drillDowns[name];

            pane.Header = pane.DrillDownQuery.Header;
            Trace.WriteLine("Header changed");
        }
        #endregion
        #endregion

        /// <summary>
        /// Only reference errors are acted on. The edit pane is pinned first because OnModifyQuery
        /// loads a query into the editor only while that pane is pinned; then the failing query's
        /// tab is loaded. Other error types are ignored here.
        /// </summary>
        public void OnDrillDownError(DrillDownQueryBase drillDown,
                                       DrillDownError error)
        {
            if (error.ErrorType == DrillDownError.DrillDownErrorType.ReferenceError)
            {
                ContentPane modifyQueryPane = GetSplitContentPane(DrillDownPaneTypes.EditQuery);
                if (modifyQueryPane != null)
                {
                    modifyQueryPane.IsPinned = true;
                    OnModifyQuery(GetDrillDownPaneFromQuery(drillDown));
                }
                else
                {
                    throw new Exception("Failed to get drill down split pane: " + DrillDownPaneTypes.EditQuery);
                }
            }
        }


        /// <summary>
        /// Runs for each newly selected tab: sets the title to the primary data source label and
        /// connection name, e.g. "Orders - Sales", reruns the tab's query, then points the editor
        /// (if pinned), the properties control and the save control at that tab's query.
        /// </summary>
        public void OnTabSelectionChanged(DrillDownContentPane selectedTab)
        {
            SetWindowTitle(string.Format("{0} - {1}",
                                         selectedTab.DrillDownQuery.Query.
                                             PrimaryDataSource.
                                             Label,
                                         selectedTab.DrillDownQuery.Query.
                                             DataConnection.Name));

            selectedTab.DrillDownQuery.UpdateQueryResult();
            // This also creates and docks the edit pane on the first selection, since
            // OnModifyQuery asks GetSplitContentPane for it.
            OnModifyQuery(selectedTab);
            OnShowQueryProperties(selectedTab);
            OnShowSaveQuery(selectedTab);
            _cntSavedQueryPropertiesControl.SetQuery(selectedTab.DrillDownQuery.Query);
            Trace.WriteLine("Tab selection changed");
        }

        /// <summary>
        /// Model first, then the tab map; both are keyed by the same query name.
        /// </summary>
        public void OnEDTTabClosed(DrillDownContentPane selectedTab)
        {
            _drillDownModel.DeleteEDTDrillDownQuery(selectedTab.DrillDownQuery);
            _drillDowns.Remove(selectedTab.DrillDownQuery.GetName());
            Trace.WriteLine("On EDT Tab closed");
        }

        /// <summary>
        /// Requests the edit pane, building it if needed, and pushes the tab's name and query into
        /// the editor only while the pane is pinned, so an unpinned editor is left as it was. A
        /// null pane raises an exception.
        /// </summary>
        public void OnModifyQuery(DrillDownContentPane selectedTab)
        {
            {
                Trace.WriteLine("OnModifyQuery");
                ContentPane modifyQueryPane = GetSplitContentPane(DrillDownPaneTypes.EditQuery);
                if (modifyQueryPane != null)
                {               
                    if (modifyQueryPane.IsPinned)
                           _cntModifyQueryPane.QueryUpdated(selectedTab.DrillDownQuery.GetName(),
                                                            selectedTab.DrillDownQuery.Query);
                }
                else
                {
                    throw new Exception("Failed to get drill down split pane: " + DrillDownPaneTypes.EditQuery);
                }
            }
        }


        /// <summary>
        /// Applies the query to the tab, reruns it and refreshes the save and properties controls;
        /// a null tab does nothing.
        /// </summary>
        public void OnQueryModified(DrillDownContentPane selectedTab, Query query)
        {
            Trace.WriteLine("On Query Modified");
            if (selectedTab != null)
            {
                selectedTab.DrillDownQuery.UpdateQuery(query);
                selectedTab.DrillDownQuery.UpdateQueryResult();
                OnShowSaveQuery(selectedTab);
                OnShowQueryProperties(selectedTab);
            }
        }

        /// <summary>
        /// Turns a grid row activation into drill-down input. Only tabs backed by a DrillDownQuery
        /// take part; other kinds of drill-down are ignored.
        /// </summary>
        public void OnRowSelected(DrillDownContentPane selectedTab, DataRow row)
        {
            Trace.WriteLine("On Row selected");
            if (selectedTab != null && (selectedTab.DrillDownQuery is DrillDownQuery))
            {
                DrillDownQuery query = (DrillDownQuery)selectedTab.DrillDownQuery;
                // Previous selected-row values are cleared before the tab's current ones are
                // copied in, so no value from an earlier row survives.
                query.ResetSelectedRowValues();
                Dictionary<string, string> indexedRowValues =
                    selectedTab.GetSelectedRowValues();
                foreach (KeyValuePair<string, string> rowValues in indexedRowValues)
                {
                    query.SetSelectedRowValues(rowValues.Key, rowValues.Value);
                }

                // Each EDT column map reads its column from the activated row and hands the value
                // to the model with this window's connection. A column name missing from the row's
                // table makes the DataRow indexer throw ArgumentException.
                foreach (EDTColumnMap map in query.EDTNames)
                {
                    // A DBNull column value yields null, which is passed on as the EDT value;
                    // any other value is passed on as its text.
                    string value = row[map.ColumnName] is DBNull ? null : Convert.ToString(row[map.ColumnName]);
                    _drillDownModel.SetEDTDrillDownQueryValue(map.EDTName,
                                                              value, query, _dataConnection);
                }
                // Reruns every other visible tab after all values have been set; the active tab
                // and hidden tabs are not rerun.
                foreach (DrillDownContentPane pane in _drillDowns.Values)
                {
                    if (selectedTab != pane && pane.IsVisible)
                    {
                        pane.DrillDownQuery.UpdateQueryResult();
                    }
                }
            }
        }




        /// <summary>
        /// Returns the cached pane of this type, or builds it through the factory and caches it.
        /// The edit pane gets pin, unpin and update-button handlers. Under a runtime-only license a
        /// new pane is still cached but neither docked nor hooked for closing.
        /// </summary>
        private ContentPane GetSplitContentPane(DrillDownPaneTypes paneType)
        {
            DrillDownSplitContentPane pane = null;
            if (!_drillDownSplitPanes.TryGetValue(paneType, out pane))
            {
                switch (paneType)
                {
                    case DrillDownPaneTypes.EditQuery:
                        pane = DrillDownSplitPaneFactory.CreateQueryEditPane(
                            _cntModifyQueryPane.EditorPane, OnModifyQueryPane_Pinned, OnModifyQueryPane_Unpinned, cmdUpdateQuery_Click);
                        _drillDownSplitPanes[paneType] = pane;
                        break;
                    case DrillDownPaneTypes.SaveQuery:
                        pane = DrillDownSplitPaneFactory.CreateSaveQueryPane(_cntSavedQueryControl);
                        _drillDownSplitPanes[paneType] = pane;
                        break;
                    case DrillDownPaneTypes.QueryProperties:
                        pane = DrillDownSplitPaneFactory.CreateQueryPropertiesPane(_cntSavedQueryPropertiesControl);
                        _drillDownSplitPanes[paneType] = pane;
                        break;
                }
                if (!Control_RunTimeClientLic())
                {
                    pane.Closing += DrillDownSplitPaneClosing;
                    this.splitPaneDockLeft.Panes.Add(pane);
                }
            }
           
            return pane;
        }

        /// <summary>
        /// Closing from the pane's own close button goes through the same teardown that
        /// OnQuerySaved uses.
        /// </summary>
        private void DrillDownSplitPaneClosing(object sender, PaneClosingEventArgs e)
        {
            CloseSplitContentPane((sender as DrillDownSplitContentPane).PaneType);
        }

        /// <summary>
        /// Clearing Content first detaches the shared inner control from this pane, so a rebuilt
        /// pane can host it again, since a WPF element can have only one logical parent. The pane
        /// type must be in the cache, otherwise the indexer throws KeyNotFoundException.
        /// </summary>
        private void CloseSplitContentPane(DrillDownPaneTypes paneType)
        {
            ContentPane pane = _drillDownSplitPanes[paneType];
            pane.Content = null;
            _drillDownSplitPanes.Remove(paneType);
            this.splitPaneDockLeft.Panes.Remove(pane);
        }

        /// <summary>
        /// Looks a tab up by query name; throws KeyNotFoundException if none is registered.
        /// </summary>
        private DrillDownContentPane GetDrillDownPaneFromQuery(
            DrillDownQueryBase query)
        {
            return _drillDowns[query.GetName()];
        }


        /// <summary>
        /// Uses the dock manager's active pane when it is a drill-down tab, else the document
        /// host's selected tab; returns null when neither is one.
        /// </summary>
        private DrillDownContentPane GetActiveDrillDownPane()
        {
            DrillDownContentPane selectedTab =
                igDockManager.ActivePane as DrillDownContentPane;

            if (selectedTab == null)
            {
                selectedTab = docGroupHost.SelectedItem as DrillDownContentPane;
            }

            return selectedTab;
        }


        #region DrillDownViewerQueryEditor.cs
       /// <summary>
       /// Picks the dock and ribbon theme from the Office colour scheme: 1, 2 and 3 give
       /// Office2k7Blue, Office2k7Silver and Office2k7Black with BlueSkin, GraySkin and BlackSkin;
       /// any other value keeps "generic" with BlueSkin. Only the editor's resources receive the
       /// skin.
       /// </summary>
       private void XamRibbonWindow_Loaded(object sender, RoutedEventArgs e)
       {
            ResourceDictionary skin = new BlueSkin();
            string theme = "generic";
            int colorScheme = ClientUtility.OfficeTheme();

            switch (colorScheme)
            {
                case 1:
                    theme = "Office2k7Blue";
                    skin = new BlueSkin();
                    break;
                case 2:
                    theme = "Office2k7Silver";
                    skin = new GraySkin();
                    break;
                case 3:
                    theme = "Office2k7Black";
                    skin = new BlackSkin();
                    break;
            }

            igDockManager.Theme = theme;
            igRibbonBar.Theme = theme;
            _cntModifyQueryPane.EditorPane.Resources.MergedDictionaries.Add(skin);
        }

        /// <summary>
        /// Only data records carry a row; other record kinds are skipped. The record's DataItem is
        /// cast to DataRowView, whose Row goes to OnRowSelected together with the active tab.
        /// </summary>
        private void GridRecordActivated(object sender,
                                 RecordActivatedEventArgs e)
        {
            DrillDownContentPane selectedTab = GetActiveDrillDownPane();

            if (e.Record is DataRecord)
            {
                OnRowSelected(selectedTab, ((DataRowView) ((DataRecord) e.Record).DataItem).Row);
            }
        }

        /// <summary>
        /// Handler for the editor pane's update button, passed to the factory in
        /// GetSplitContentPane.
        /// </summary>
        private void cmdUpdateQuery_Click(object sender, RoutedEventArgs e)
        {
            DrillDownContentPane selectedTab = GetActiveDrillDownPane();
            UpdateQueryAndRefresh(selectedTab);

        }

        /// <summary>
        /// Hands the tab's current Query object to the editor's UpdateQuery, then reruns the tab
        /// with that same object; a null tab does nothing.
        /// </summary>
        private void UpdateQueryAndRefresh(DrillDownContentPane selectedTab)
        {
            if (selectedTab != null)
            {
                Query query = selectedTab.DrillDownQuery.Query;
                _cntModifyQueryPane.UpdateQuery(query);
                OnQueryModified(selectedTab, query);
            }
        }
        #endregion

        #region Pane Event & SaveSettings
        /// <summary>
        /// Counterpart of RestoreSettings in the constructor.
        /// </summary>
        private void DrillDownViewer_Closed(object sender, EventArgs e)
        {
            DrillDownViewerSettings.SettingsSave(this);
        }

        #endregion

        #region DrillDown Main Menu Event Methods


        private void SetWindowTitle(string windowTitle)
        {
            this.Title = windowTitle;
        }

        #region Event Handlers
        /// <summary>
        /// Each added item must be a DrillDownContentPane; the foreach cast throws
        /// InvalidCastException otherwise.
        /// </summary>
        private void DrillDownTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (DrillDownContentPane pane in e.AddedItems) OnTabSelectionChanged(pane);
        }

        /// <summary>
        /// Loads the active tab into the editor as the pane becomes pinned; OnModifyQuery would
        /// skip it while unpinned.
        /// </summary>
        private void OnModifyQueryPane_Pinned(object sender, RoutedEventArgs e)
       {
            OnModifyQuery(GetActiveDrillDownPane());
        }

        private void OnModifyQueryPane_Unpinned(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The closed EDT tab is taken from the event source.
        /// </summary>
        private void DrillDownEDTTabClosed(object sender, PaneClosedEventArgs e)
        {
            OnEDTTabClosed((DrillDownContentPane)e.Source);
        }

        private void Event_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Wraps the active tab's grid in an embedded visual section and shows a print preview in a
        /// modal window.
        /// </summary>
        private void Event_Print(object sender, RoutedEventArgs e)
        {
            Report report = new Report();
            DrillDownContentPane contentPane = GetActiveDrillDownPane();
            EmbeddedVisualReportSection pageSection = new EmbeddedVisualReportSection(contentPane.GetDrillDownGrid());

            report.Sections.Add(pageSection);

            XamReportPreview preview = new XamReportPreview();
            preview.GeneratePreview(report, false, true);

            report.ReportSettings.Margin = new Thickness(50, 50, 50, 50);
            
            Window w = new Window();
            w.Content = preview;
            w.ShowDialog();
        }

        private void Event_NewWorkSheet(object sender, RoutedEventArgs e)
        { 
        }
        
        // ***** EXCEL  START *****
        private void Event_NewWorkBook(object sender, RoutedEventArgs e)
        {
            // Only when a workbook is created is the active result copied to the clipboard and
            // pasted into it; a null workbook skips both.
            Workbook workbook = AtlasExcelAdapter.InsertNewWorkbook();
            if (workbook != null)
            {
                CopyPaneReportResult(GetActiveDrillDownPane());

                AtlasExcelAdapter.PasteReport(workbook);
            }
        }

        /// <summary>
        /// Rebuilds the workbook list on every opening: items after sepExcelStart are removed, e.g.
        /// [New, sep, Book1, Book2] shrinks to [New, sep], then one button per open workbook is
        /// added. The separator shows only when at least one workbook is open.
        /// </summary>
        private void Event_ExcelMenuOpening(object sender, ToolOpeningEventArgs e)
        {
            int index = ((MenuTool)sender).Items.IndexOf(sepExcelStart);
            while (index + 1 < ((MenuTool)sender).Items.Count)
            {
                ((MenuTool)sender).Items.RemoveAt(index + 1);
            }

            bool hasOpenWorkbooks = false;
            List<Workbook> openedWorkbooks = AtlasExcelAdapter.GetOpenWorkbooks();
            if (openedWorkbooks != null)
            {
                foreach (Workbook workbook in openedWorkbooks)
                {
                    ButtonTool buttonTool = new ButtonTool();
                    buttonTool.Caption = workbook.Name;
                    // The workbook travels in DataContext so the click handler can recover it.
                    buttonTool.DataContext = workbook;
                    buttonTool.Click += Event_ExcelWorkbookClicked;
                    ((MenuTool)sender).Items.Add(buttonTool);
                }
            }
            hasOpenWorkbooks = openedWorkbooks != null && openedWorkbooks.Count > 0;
            sepExcelStart.Visibility = hasOpenWorkbooks ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Event_ExcelWorkbookClicked(object sender, RoutedEventArgs e)
        {
            Workbook workbook = (Workbook)((ButtonTool)sender).DataContext;
            InsertReport_Excel(workbook);
        }

        /// <summary>
        /// Copies the active result, then pastes; a COMException gets one retry after 100 ms before
        /// a message naming the clipboard is shown.
        /// </summary>
        private void InsertReport_Excel(Workbook workbook)
        {
            CopyPaneReportResult(GetActiveDrillDownPane());
            try
            {
                AtlasExcelAdapter.PasteReport(workbook);
            }
            catch (COMException)
            {
                System.Threading.Thread.Sleep(100);
                try
                {
                    AtlasExcelAdapter.PasteReport(workbook);
                }
                catch (COMException)
                {
                    MessageBox.Show("Can't Access Clipboard");
                }
            }
        }
        // ***** EXCEL  END *****

        // ***** WORD  START *****
        private void Event_NewDocument(object sender, RoutedEventArgs e)
        {
            Document document = AtlasWordAdapter.InsertNewDocument();
            if (document != null)
            {
                CopyPaneReportResult(GetActiveDrillDownPane());
                AtlasWordAdapter.PasteReport(document);
            }
        }

        /// <summary>
        /// Same rebuild as the Excel menu, listing open Word documents after sepWordStart.
        /// </summary>
        private void Event_WordMenuOpening(object sender, ToolOpeningEventArgs e)
        {
            int index = ((MenuTool)sender).Items.IndexOf(sepWordStart);
            while (index + 1 < ((MenuTool)sender).Items.Count)
            {
                ((MenuTool)sender).Items.RemoveAt(index + 1);
            }

            bool hasOpenWorkbooks = false;
            List<Document> openedDocuments = AtlasWordAdapter.GetOpenDocuments();
            if (openedDocuments != null)
            {
                foreach (Document document in openedDocuments)
                {
                    ButtonTool buttonTool = new ButtonTool();
                    buttonTool.Caption = document.Name;
                    buttonTool.DataContext = document;
                    buttonTool.Click += Event_WordDocumentClicked;
                    ((MenuTool)sender).Items.Add(buttonTool);
                }
            }
            hasOpenWorkbooks = openedDocuments != null && openedDocuments.Count > 0;
            sepWordStart.Visibility = hasOpenWorkbooks ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Event_WordDocumentClicked(object sender, RoutedEventArgs e)
        {
            Document document = (Document)((ButtonTool)sender).DataContext;
            InsertReport_Word(document);
        }

        /// <summary>
        /// Same copy and single-retry paste as InsertReport_Excel, for a Word document.
        /// </summary>
        private void InsertReport_Word(Document wordDocument)
        {
            CopyPaneReportResult(GetActiveDrillDownPane());
            try
            {
                AtlasWordAdapter.PasteReport(wordDocument);
            }
            catch (COMException)
            {
                System.Threading.Thread.Sleep(100);
                try
                {
                    AtlasWordAdapter.PasteReport(wordDocument);
                }
                catch (COMException)
                {
                    MessageBox.Show("Can't Access Clipboard");
                }
            }
        }
        // ***** WORD  END *****


        // ***** PPT  START *****
        private void Event_NewPresentation(object sender, RoutedEventArgs e)
        {
            // Same as Event_NewWorkBook, for a new PowerPoint presentation.
            Presentation presentation = AtlasPowerPointAdapter.InsertNewPresentation();
            if (presentation != null)
            {
                CopyPaneReportResult(GetActiveDrillDownPane());
                AtlasPowerPointAdapter.PasteReport(presentation);
            }
        }

        /// <summary>
        /// Same rebuild as the Excel menu, listing open presentations after sepPowerPointStart.
        /// </summary>
        private void Event_PowerPointMenuOpening(object sender, ToolOpeningEventArgs e)
        {
            int index = ((MenuTool)sender).Items.IndexOf(sepPowerPointStart);
            while (index + 1 < ((MenuTool)sender).Items.Count)
            {
                ((MenuTool)sender).Items.RemoveAt(index + 1);
            }

            bool hasOpenWorkbooks = false;
            List<Presentation> openedPresentations = AtlasPowerPointAdapter.GetOpenPresentations();
            if (openedPresentations != null)
            {
                foreach (Presentation presentation in openedPresentations)
                {
                    ButtonTool buttonTool = new ButtonTool();
                    buttonTool.Caption = presentation.Name;
                    buttonTool.DataContext = presentation;
                    buttonTool.Click += Event_PowerPointPresentationClicked;
                    ((MenuTool)sender).Items.Add(buttonTool);
                }
            }
            hasOpenWorkbooks = openedPresentations != null && openedPresentations.Count > 0;
            sepPowerPointStart.Visibility = hasOpenWorkbooks ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Event_PowerPointPresentationClicked(object sender, RoutedEventArgs e)
        {
            Presentation presentation = (Presentation)((ButtonTool)sender).DataContext;
            InsertReport_PowerPoint(presentation);
        }

        /// <summary>
        /// Same copy and single-retry paste as InsertReport_Excel, for a presentation.
        /// </summary>
        private void InsertReport_PowerPoint(Presentation presentation)
        {
            CopyPaneReportResult(GetActiveDrillDownPane());
            try
            {
                AtlasPowerPointAdapter.PasteReport(presentation);
            }
            catch (COMException)
            {
                System.Threading.Thread.Sleep(100);
                try
                {
                    AtlasPowerPointAdapter.PasteReport(presentation);
                }
                catch (COMException)
                {
                    MessageBox.Show("Can't Access Clipboard");
                }
            }
        }
        // ***** PPT  END  *****

        private void Event_Copy(object sender, RoutedEventArgs e)
        {
            // Copies the active tab's result without pasting it anywhere.
            DrillDownContentPane contentPane = GetActiveDrillDownPane();
            CopyPaneReportResult(contentPane);
        }
        /// <summary>
        /// Builds two copies of the result, tab-separated text and an HTML table, both with the
        /// column captions as the first row. Every cell is followed by a tab, so columns A, B with
        /// one row 1, 2 give the lines "A\tB\t" and "1\t2\t".
        /// </summary>
        private void CopyPaneReportResult(DrillDownContentPane contentPane)
        {
            try
            {
                // The tab's current QueryResult is read as it stands; no query is run here.
                DataTable dt = contentPane.DrillDownQuery.QueryResult;
                StringBuilder sb = new StringBuilder();
                StringBuilder sbHtml = new StringBuilder();
                sbHtml.AppendLine("<html>");
                sbHtml.AppendLine(@"<table border=1>");
                sbHtml.AppendLine("<tr>");

                foreach (DataColumn column in dt.Columns)
                {
                    sbHtml.AppendFormat("<th>{0}</th>", column.Caption);
                    sb.AppendFormat("{0}\t", column.Caption);
                }
                sbHtml.AppendLine("</tr>");
                sb.AppendLine();

                foreach (DataRow row in dt.Rows)
                {
                    sbHtml.AppendLine("<tr>");
                    foreach (DataColumn column in dt.Columns)
                    {
                        sb.AppendFormat("{0}\t", row[column]);
                        sbHtml.AppendFormat("<td>{0}</td>", row[column]);
                    }
                    sbHtml.AppendLine("</tr>");
                    sb.AppendLine();
                }
                sbHtml.AppendLine("</table>");
                sbHtml.AppendLine("</html>");

                // Wraps the table in the clipboard HTML header with the default title and no
                // source URL; both formats go into one DataObject so the target application can
                // take either.
                string htmlText = GenerateHtmlClipboardText(sbHtml.ToString(), null, null);
                string plainText = sb.ToString();
                DataObject dataObject = new DataObject();
                dataObject.SetData(DataFormats.Text, plainText);
                dataObject.SetData(DataFormats.Html, htmlText);
                Clipboard.Clear();
                // One retry on COMException, then a message; any other failure, including one
                // while building the text, is caught by the outer handler, reported and written to
                // the event log.
                try
                {
                    Clipboard.SetDataObject(dataObject);
                }
                catch (COMException)
                {
                    System.Threading.Thread.Sleep(0);
                    try
                    {
                        Clipboard.SetDataObject(dataObject);
                    }
                    catch (COMException)
                    {
                        MessageBox.Show("Can't Access Clipboard");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to copy to clipboard");
                AtlasEventLog.Write(ex);
            }
        }

        /// <summary>
        /// Toggles the editor pane's pin; the first click also builds the pane.
        /// </summary>
        private void Event_Modify(object sender, RoutedEventArgs e)
        {
            ContentPane modifyQueryPane = GetSplitContentPane(DrillDownPaneTypes.EditQuery);
            modifyQueryPane.IsPinned = !modifyQueryPane.IsPinned;
        }

        /// <summary>
        /// Always pins, never unpins; Event_Properties does the same for the properties pane.
        /// </summary>
        private void Event_SaveAs(object sender, RoutedEventArgs e)
        {
            ContentPane modifyQueryPane = GetSplitContentPane(DrillDownPaneTypes.SaveQuery);
            modifyQueryPane.IsPinned = true;
        }

        private void Event_Properties(object sender, RoutedEventArgs e)
        {
            ContentPane modifyQueryPane = GetSplitContentPane(DrillDownPaneTypes.QueryProperties);
            modifyQueryPane.IsPinned = true;
        }

        private void OnShowQueryProperties(DrillDownContentPane selectedTab)
        { 
            Trace.WriteLine("OnShowQueryProperties");
            _cntSavedQueryPropertiesControl.SetQuery(selectedTab.DrillDownQuery.Query);
        }

        /// <summary>
        /// Removes AccessGroupID and ViewAccessGroupID from the value returned by
        /// ObjectCopier.Clone, so the query given to the save dialog carries neither attribute.
        /// </summary>
        private void OnShowSaveQuery(DrillDownContentPane selectedTab)
        {
            Trace.WriteLine("OnShowSaveQuery");
            Query query = ObjectCopier.Clone<Query>(selectedTab.DrillDownQuery.Query);
            query.Attributes.Remove(AtlasQueryAttributeName.AccessGroupID);
            query.Attributes.Remove(AtlasQueryAttributeName.ViewAccessGroupID);
            _cntSavedQueryControl.SetSavedQuery(new SavedQueryControlModel(query));
        }

        /// <summary>
        /// Same path as the editor's update button.
        /// </summary>
        private void Event_Refresh(object sender, RoutedEventArgs e)
        {
            DrillDownContentPane selectedTab = GetActiveDrillDownPane();
            UpdateQueryAndRefresh(selectedTab);
        }

        private void Event_CloseDrillDown(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds text in the Windows clipboard HTML format, whose header records byte offsets into
        /// the whole string. Each placeholder is eight characters and is later replaced by an
        /// eight-digit number, so the replacement shifts no offset that was measured.
        /// </summary>
        public static string GenerateHtmlClipboardText(string htmlFragment, string title, Uri sourceUrl)
        {
            if (title == null)
                title = "From Clipboard";

            var text = new StringBuilder();

            // Version is required, otherwise HTML might be ignored!
            // The rest is optional.
            var header = "Format:HTML Format\r\n" +
                         "Version:1.0\r\n" +
                         "StartHTML:<<<<<<<1\r\n" +
                         "EndHTML:<<<<<<<2\r\n" +
                         "StartFragment:<<<<<<<3\r\n" +
                         "EndFragment:<<<<<<<4\r\n" +
                         "StartSelection:<<<<<<<3\r\n" +
                         "EndSelection:<<<<<<<3\r\n";

            var htmlPreamble = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\r\n" + "<HTML><HEAD><TITLE>" + title + "</TITLE></HEAD><BODY><!--StartFragment-->";
            var htmlPostamble = "<!--EndFragment--></BODY></HTML>";

            text.Append(header);
            // SourceURL is written only when given, and before StartHTML is measured, so it counts
            // toward that offset.
            if (sourceUrl != null)
                text.AppendFormat("SourceURL:{0}", sourceUrl);

            // Offsets are UTF-8 byte counts, not character counts, so a non-ASCII character such
            // as é counts as two. With no source URL the header is 165 bytes, giving StartHTML
            // 00000165.
            var startHtml = Encoding.UTF8.GetByteCount(text.ToString());
            text.Append(htmlPreamble);
            var startFragment = Encoding.UTF8.GetByteCount(text.ToString());

            text.Append(htmlFragment);
            var endFragment = Encoding.UTF8.GetByteCount(text.ToString());

            text.Append(htmlPostamble);
            var endHtml = Encoding.UTF8.GetByteCount(text.ToString());

            // Replacement happens only after all four offsets have been measured on the text that
            // still holds the placeholders.
            text.Replace("<<<<<<<1", startHtml.ToString("00000000"));
            text.Replace("<<<<<<<2", endHtml.ToString("00000000"));
            text.Replace("<<<<<<<3", startFragment.ToString("00000000"));
            text.Replace("<<<<<<<4", endFragment.ToString("00000000"));

            return text.ToString();
        }
        #endregion

        #endregion
    }
}
// ReSharper restore InconsistentNaming
