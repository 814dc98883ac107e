/*
 * Provides the shared base for an Office add-in that hosts Atlas designer controls, batch actions
 * and custom XML lookups. Construction loads saved query paths from client settings, and
 * CreateRibbonExtensibilityObject builds and stores the ribbon. InitializeActionTasks pairs each
 * batch action template in _actionTaskFactory with a delegate in _taskPatternActions under the
 * same action name. The Show* methods build a designer control, fill its data source list and pass
 * it to ShowDesignerTaskPane, while the Insert* methods record the query type and sometimes attach
 * snapshot queries. Pane resize and dock handlers write widths and positions back into
 * UserSettings, and derived hosts supply refresh, drill-down and window access through the
 * abstract members.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using stdole;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.AtlasCommonClient.Report;
using CyriRen.Atlas40.AIBase.BatchTasks;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using System.Windows.Media;

namespace CyriRen.Atlas40.AIBase
{
    public abstract partial class AddInBase : Microsoft.Office.Tools.AddInBase, IBatchAddIn
    {
        public const string PROCESSING = " processing ";
        protected const string SnapShotCXPPrefix = "AtlasSnapShot";
        private const string PANE_ID_DESIGNER = "Designer";
        private const string PANE_ID_NAVIGATOR = "Navigator";

        private static ClientServiceResilientProxy _client;
        private bool _editModeOn;
        private bool _isNamedUser;
        private AddInMode _mode;
        private Ribbon _atlasRibbon;
        private HostAppType _hostAppType;
        private CustomTaskPaneCollection _customTaskPanes;
        private AtlasUserControlBase _currentControl;
        private PeriodResult _ledgerPeriods;
        /// <summary>
        /// Cursor into _statusProcessIndicator; ProcessIndicator advances it on every read and
        /// wraps it back to 0 once it reaches the array length.
        /// </summary>
        private int _statusProcessIndicatorIndex;
        internal AtlasUserControlBase _aucActive;
        private int _activeDocument;
        private DirectedAcyclicGraph<string> _activeDependencyTree;
        private bool _refreshingDependents;

        protected AIControlPublisher ControlPublisher;
        private AIControlListener ControlListener;

        /// <summary>
        /// Holds the mode that was current just before the latest Mode assignment.
        /// </summary>
        private AddInMode _lastActiveMode;
        protected Query _previousQuery;
        private bool _lastPaneVisible;
        private bool _isCompatibilityMode;
        private bool _validatingConnection;

        public readonly string ATLAS_BUILD_NUMBER;

        /// <summary>
        /// Forwards to ClientService.Client with the logginRequired flag unchanged; IsLoggedIn
        /// relies on this call throwing to detect that no usable session exists.
        /// </summary>
        public static ClientServiceResilientProxy Client(bool logginRequired = true)
        {
            return ClientService.Client(logginRequired);
        }

        /// <summary>
        /// Host-specific hooks for derived add-ins. Refresh is called by the Refresh batch action
        /// and by DateViewerApply, and AtlasModeChanged runs after every Mode assignment.
        /// </summary>
        public abstract bool RefreshReport(Query query);
        public abstract void ShowDrillDown();
        public abstract void Refresh();
        public abstract Dictionary<DataSource, Query> CachedFormulas();
        public abstract string RefEditSelection(string prompt, string title);
        public abstract CustomXMLParts ActiveCustomXMLParts { get; }
        public abstract void AtlasModeChanged();
        protected abstract bool IsActiveWindow(object window);
        protected abstract object GetActiveWindow();

        private bool _isLoggedIn;
        private string _currentReportQueryId;
        private QueryType _currentQueryType;

        protected AIState _aiState;
        private ReportStyles _reportStyles;

        protected string[] _statusProcessIndicator;
        /// <summary>
        /// Holds the templates describing each supported batch action; _taskPatternActions maps the
        /// same action names to the delegates that run them, so both must be registered under
        /// identical names.
        /// </summary>
        private readonly ActionTaskFactory _actionTaskFactory;
        private readonly ActionTaskPatterns _taskPatternActions;

        /// <summary>
        /// This dictionary keeps track of the last of document that was active and the dependency tree for that document
        /// </summary>
        private Dictionary<int, DirectedAcyclicGraph<string>> _dependencyTree;

        /// <summary>
        /// Maps the icon file name to the picture object
        /// </summary>
        private readonly Dictionary<string, IPictureDisp> _ribbonIconCache;
        private Dictionary<string, QueryResult> _snapShotCache;

        private readonly string ATLAS_TASK_PANES_TITLE;

        /// <summary>
        /// Configure action tasks for constructor.
        /// </summary>
        protected virtual void InitializeActionTasks()
        {
            // Registers the built-in batch actions. The select initializer adds nothing, so only
            // Display, Inserts and Refresh get both a template and a handler. The method is
            // virtual so derived add-ins can register more actions.
            InitializeDisplayAction(_actionTaskFactory, _taskPatternActions);
            InitializeInsertAction(_actionTaskFactory, _taskPatternActions);
            InitializeRefreshAction(_actionTaskFactory, _taskPatternActions);
            InitializeSelectAction(_actionTaskFactory, _taskPatternActions);
        }

        /// <summary>
        /// Has an empty body: no Select template or handler is added to either collection.
        /// </summary>
        private void InitializeSelectAction(ActionTaskFactory actionTaskFactory,
                                            ActionTaskPatterns taskPatternActions)
        {
        }

        private void InitializeRefreshAction(ActionTaskFactory actionTaskFactory,
                                             ActionTaskPatterns taskPatternActions)
        {
            // The same name keys both the template and the delegate; if the two differed, the
            // template would have no handler.
            const string actionName = "Refresh";
            ActionTaskTemplate template
                = new ActionTaskTemplate(actionName,
                                         "@LBL133",
                                         "@LBL133");
            actionTaskFactory.AddSupportedAction(template);

            // Ignores the task's variables and reports success after Refresh returns; an exception
            // from Refresh leaves the delegate and is not copied into TaskStatus.
            taskPatternActions.AddPatternAction(actionName, delegate(ActionTask task)
            {
                Refresh();
                return true;
            });
        }

        private void InitializeInsertAction(ActionTaskFactory actionTaskFactory,
                                            ActionTaskPatterns taskPatternActions)
        {
            // The Inserts action declares two variables, Name and Value, and each one carries a
            // label resource key.
            const string actionName = "Inserts";
            ActionTaskTemplate template
                = new ActionTaskTemplate(actionName,
                                         "@LBL163",
                                         "@LBL216", new ActionVariable("Name", "@LBL188") { Label = "@LBL188" },
                                         new ActionVariable("Value", "@LBL67") { Label = "@LBL67" });
            actionTaskFactory.AddSupportedAction(template);
            taskPatternActions.AddPatternAction(actionName, delegate(ActionTask task)
            {
                string name;
                // A missing Name or Value fails the task without setting a status message, unlike
                // the exception path below.
                if (!task.VariableValues.TryGetValue("Name", out name))
                {
                    return false;
                }

                string value;
                if (!task.VariableValues.TryGetValue("Value", out value))
                {
                    return false;
                }

                // Any exception from SetControlValue is turned into a failed task, and its message
                // is kept in TaskStatus.StatusMessage so the batch run can report why the insert
                // failed.
                try
                {
                    SetControlValue(name, value);
                }
                catch (Exception exception)
                {
                    task.TaskStatus.StatusMessage = exception.Message;
                    return false;
                }
                return true;
            });
        }

        /// <summary>
        /// Static because the only outside member the delegate uses is AtlasAddInVersion, which it
        /// shows as the message box caption.
        /// </summary>
        private static void InitializeDisplayAction(ActionTaskFactory actionTaskFactory,
                                                    ActionTaskPatterns taskPatternActions)
        {
            const string actionName = "Display";
            ActionTaskTemplate template
                = new ActionTaskTemplate(actionName,
                                         "@LBL181", "@LBL181",
                                         new ActionVariable("Message", "@LBL79") { Label = "@LBL79" });
            actionTaskFactory.AddSupportedAction(template);

            taskPatternActions.AddPatternAction(actionName, delegate(ActionTask task)
            {
                string message;
                if (!task.VariableValues.TryGetValue("Message", out message))
                {
                    return false;
                }
                // Shows a modal box, so the batch run waits until the user clicks OK. The task
                // fails only when the Message variable is absent.
                MessageBox.Show(message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return true;
            });
        }

        /// <summary>
        /// Has an empty body; calling it has no effect.
        /// </summary>
        public void InitControls(object window)
        {

        }

        private void NavCtpVisibleChanged(object sender, EventArgs e)
        {
            // Invalidating the ribbon makes Office re-query its control callbacks, so ribbon state
            // follows the navigator pane's new visibility.
            AtlasRibbon.AtlasRibbon.Invalidate();
        }

        /// <summary>
        /// Chains to the four-argument constructor with "AddIn" and "ThisAddIn", then loads saved
        /// query paths. A failure in ClientService.GetSettings is logged and shown as a warning
        /// instead of stopping construction of the add-in.
        /// </summary>
        protected AddInBase(Factory factory, IServiceProvider serviceProvider)
            : this(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            try
            {
                InitializeSavedQueryPaths(ClientService.GetSettings());
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Handles errors from AtlasUserControlIO.Initialize itself, so the constructor's own catch
        /// only sees failures that come from reading the settings.
        /// </summary>
        private void InitializeSavedQueryPaths(AtlasUserSettings userSettings)
        {
            try
            {
                AtlasUserControlIO.Initialize(userSettings);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Override this method in the derived classes and create that classes
        /// version of the Ribbon class and return it to the caller.
        /// </summary>
        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // Office calls this to get the ribbon. The instance is stored in AtlasRibbon before it
            // is returned, so other handlers such as NavCtpVisibleChanged can invalidate it later.
            // Errors are logged and rethrown so the host still sees the failure.
            try
            {
                AtlasRibbon = new Ribbon(this);
                return AtlasRibbon;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                throw;
            }
        }

        public string ProcessIndicator
        {
            get
            {
                // Round-robin frame selector. With frames {"|","/","-"}, successive reads return
                // "(|)", "(/)", "(-)", and on the fourth read the index equals 3, is reset to 0,
                // and "(|)" is returned again.
                if (_statusProcessIndicatorIndex.Equals(_statusProcessIndicator.Length))
                {
                    _statusProcessIndicatorIndex = 0;
                }
                return string.Format("({0})", _statusProcessIndicator[_statusProcessIndicatorIndex++]);
            }
        }

        public bool TaskPaneVisible
        {
            get
            {
                // Returns false when no designer pane exists, without touching its Visible
                // property.
                return Ctp != null && GetIsTaskPaneVisible(Ctp);
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                // Probes the session on every read by calling Client() with login required. Any
                // exception counts as logged out, and the cached _isLoggedIn is overwritten each
                // time.
                try
                {
                    Client();
                    _isLoggedIn = true;
                }
                catch (Exception)
                {
                    _isLoggedIn = false;
                }
                return _isLoggedIn;
            }
        }

        public CustomTaskPaneCollection CustomTaskPanes
        {
            get { return _customTaskPanes; }
            set { _customTaskPanes = value; }
        }

        /// <summary>
        /// Gets whether the current mode of the Atlas Addin or not
        /// Here to support the fact that Atlas uses different functions to operate in different modes where most
        /// of these are called from within Excel.
        /// </summary>
        public AddInMode Mode
        {
            get { return _mode; }
            set
            {
                // Saves the outgoing mode before overwriting it. AtlasModeChanged then runs after
                // every assignment, including one that sets the same value again.
                _lastActiveMode = Mode;
                _mode = value;
                AtlasModeChanged();
            }
        }

        /// <summary>
        /// For Excel, keeps track of the currently selected cell for restoring the selection when leaving 
        /// TaskPane operation.
        /// </summary>
        public string CurrentReportQueryId
        {
            get { return _currentReportQueryId; }
            set { _currentReportQueryId = value; }
        }

        /// <summary>
        /// Searches the parts within the specified collection to locate an Atlas related xml part
        /// determined by the control id being a context element.
        /// </summary>
        /// <param name="customXmlParts">The Collection of Custom Xml Parts of an Excel Range or Table</param>
        /// <param name="controlId">The control id</param>
        public CustomXMLPart GetCustomXmlPart(CustomXMLParts customXmlParts, string controlId)
        {
            // Returns the first matching part in collection order, or null when the collection is
            // empty or no part matches.
            CustomXMLPart result = null;

            foreach (CustomXMLPart customXmlPart in customXmlParts)
            {
                if (isAtlasCustomXmlPart(customXmlPart, controlId))
                {
                    result = customXmlPart;
                    break;
                }
            }

            return result;
        }

        public static bool isAtlasCustomXmlPart(CustomXMLPart customXmlPart, string controlId)
        {
            bool result = false;

            try
            {
                // A part matches only if it has a name attribute at
                // /Atlas/Query/Output/OutputObject and that attribute equals controlId.
                CustomXMLNode customXmlNode = customXmlPart.SelectSingleNode(string.Format("/{0}/{1}/{2}/{3}/@{4}", "Atlas", "Query", "Output", "OutputObject", "name"));

                // The comparison ignores case under the invariant culture, so a name of "Sales1"
                // matches the control id "SALES1".
                if (customXmlNode != null && customXmlNode.NodeValue.Equals(controlId, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = true;
                }
            }
            catch
            {
                // Any exception while querying a part counts as no match, so one unreadable part
                // does not stop the loop in GetCustomXmlPart.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Has an empty body; calling it has no effect.
        /// </summary>
        public void Logoff()
        {

        }

        private void CTP_Collapse()
        {
            // Collapses the pane to 75 pixels. That is below the 100-pixel threshold in the resize
            // handlers, so collapsing does not overwrite the saved expanded width.
            Ctp.Width = 75;
        }

        private void CTP_Expanded()
        {
            // Restores the width last saved by a resize handler.
            Ctp.Width = UserSettings.TaskPaneSettings.Width;
        }

        private void CTPResized_Designer(object sender, EventArgs e)
        {
            // Saves only widths above 100 pixels, so a collapsed pane at 75 keeps the stored width
            // intact for CTP_Expanded.
            if (Ctp.Width > 100)
            {
                UserSettings.TaskPaneSettings.Width = Ctp.Width;
            }
        }

        private void CTPResized_Navigator(object sender, EventArgs e)
        {
            // In navigator mode both panes can be resized. Each width is checked against the same
            // 100-pixel rule and saved to its own settings entry.
            if (Ctp.Width > 100)
            {
                UserSettings.TaskPaneSettings.Width = Ctp.Width;
            }

            if (NavCtp.Width > 100)
            {
                UserSettings.NavigatorPaneSettings.Width = NavCtp.Width;
            }
        }

        private void AtlasTaskPane_DockPositionChanged(object sender, EventArgs e)
        {
            // Any dock position change persists the pane settings right away.
            SaveTaskPaneSettings();
        }

        /// <summary>
        /// Sets the state of the TaskPane as the non-Atlas query is selected.
        /// </summary>
        public void NotifyTaskPaneNonAtlasQuerySelected()
        {
            // Forwards the selection change only when a designer control exists and its pane is
            // currently visible.
            if (_currentControl != null && TaskPaneVisible)
            {
                _currentControl.ApplicationSelectionChange();
            }
        }

        private int[] GetXYLocation()
        {
            // Despite the name, the array holds left, top, right and bottom in screen coordinates.
            // A control whose origin is at screen point (800,120) with size 300x600 gives
            // {800,120,1100,720}.
            var xywh = new int[4];

            xywh[0] = Ctp.Control.PointToScreen(new System.Drawing.Point(0, 0)).X;
            xywh[1] = Ctp.Control.PointToScreen(new System.Drawing.Point(0, 0)).Y;
            xywh[2] = xywh[0] + Ctp.Control.Width;
            xywh[3] = xywh[1] + Ctp.Control.Height;

            return xywh;
        }

        public void ShowTableFormula()
        {
            // Because exceptions are caught inside, the arrow cursor is restored on both success
            // and failure. This overload passes false to ShowDesignerTaskPane, while the Query
            // overload passes the query to load.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AtlasUserControlTable atlasUserControlTable = NewTableFormula();
                atlasUserControlTable.DataSourceList = GenerateDataSources();
                ShowDesignerTaskPane(atlasUserControlTable, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
        }

        public void ShowTableFormula(Query query)
        {
            // Same flow as the parameterless overload, except the given query is handed to the
            // designer pane.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AtlasUserControlTable atlasUserControlTable = NewTableFormula();
                atlasUserControlTable.DataSourceList = GenerateDataSources();
                ShowDesignerTaskPane(atlasUserControlTable, query);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
        }

        public virtual void InsertTableFormula(Query query)
        {
            // Table, balance and report inserts record the query type and attach snapshot queries.
            // Label, lookup, TopN and cache inserts only record the type. All are virtual so
            // derived hosts can add the actual insertion.
            CurrentQueryType = query.QueryType;
            AttachSnapShotQueriesToDocument(query);
        }

        public virtual void InsertBalanceFormula(Query query)
        {
            CurrentQueryType = query.QueryType;
            AttachSnapShotQueriesToDocument(query);
        }

        public virtual void InsertReport(Query query)
        {
            CurrentQueryType = query.QueryType;
            AttachSnapShotQueriesToDocument(query);
        }

        public virtual void InsertLabelFormula(Query query)
        {
            CurrentQueryType = query.QueryType;
        }

        public virtual void InsertLookupFormula(Query query)
        {
            CurrentQueryType = query.QueryType;
        }

        public virtual void InsertTopNFormula(Query query)
        {
            CurrentQueryType = query.QueryType;
        }

        public virtual void InsertCacheFormula(Query query)
        {
            CurrentQueryType = query.QueryType;
        }

        protected void DrillDown(CustomXMLPart customXmlPart)
        {
            // Rebuilds a Query from the part's XML through Xml2Query and then takes the Query
            // path.
            Query query = Xml2Query(customXmlPart.XML);
            DrillDown(query);
        }

        protected void DrillDown(Query query)
        {
            // Drill-down starts only after the query's data connection validates. The wait cursor
            // stays up while the default drill-down query is fetched and the viewer is shown.
            if (ValidateQueryDataConnection(query))
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                Query drillDownQuery = AtlasUserControlIO.GetDefaultDrillDownQuery(Client(), query);
                if (drillDownQuery == null || ValidateQueryDataConnection(query))
                {
                    // Hands the viewer both the original query and the default drill-down query,
                    // which may be null.
                    DrillDownViewer.ShowDrillDown(Client(), _userSettings, query, drillDownQuery, true);
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
            }
        }

        public void ShowSystemDate()
        {
            try
            {
                // The viewer gets the client and build number, and its Abc callback is wired to
                // DateViewerApply so the apply button reports back here.
                var systemDateViewer = new SystemDateViewer(Client(), ATLAS_BUILD_NUMBER)
                {
                    Abc = new StandAloneControlApplyButtonClick(DateViewerApply),
                };

                // Modal dialog; any exception from creating or showing it is logged and shown as a
                // warning.
                systemDateViewer.ShowDialog();

            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The method is called when the user clicks the apply button on the status viewer.
        /// </summary>
        /// <param name="refresh">The return value from the viewer</param>
        private void DateViewerApply(bool refresh)
        {
            ////if returning from the viewer with the refresh button click
            if (refresh)
            {
                // Refreshes first and then clears snapshot data, and only when the viewer reports
                // a refresh request.
                Refresh();
                ClearSnapshotData();
            }
        }

        private AIState CurrentAIState(HostAppType hostAppType)
        {
            // Builds fresh state through the virtual overload and then stamps the host type. The
            // object is stored in _aiState as well as returned.
            _aiState = CurrentAIState();
            _aiState.HostAppType = hostAppType;
            return _aiState;
        }

        protected virtual AIState CurrentAIState()
        {
            _aiState = new AIState();
            // Buttons are enabled only when CurrentReportQueryId has length 0. For example, an id
            // of "Q1" disables them.
            _aiState.IsButtonsEnabled = CurrentReportQueryId.Length.Equals(0);
            return _aiState;
        }

        /// <summary>
        /// Sets the visibility of the Atlas Task Pane without changing the visible state of the Navigator
        /// </summary>
        /// <param name="taskPane"></param>
        /// <param name="isVisible"></param>
        public void SetIsTaskPaneVisible(Microsoft.Office.Tools.CustomTaskPane taskPane, bool isVisible)
        {
            // Reads through GetIsTaskPaneVisible, so a null pane counts as hidden. The property is
            // assigned only when the requested state differs from the current one.
            if (GetIsTaskPaneVisible(taskPane) != isVisible)
            {
                taskPane.Visible = isVisible;
            }
        }

        /// <summary>
        /// Gets the visibility of the Atlas CustomTaskPane
        /// </summary>
        public bool GetIsTaskPaneVisible(Microsoft.Office.Tools.CustomTaskPane taskPane)
        {
            if (taskPane == null) return false;
            return taskPane.Visible;
        }

        public void ShowBalanceFormula()
        {
            // Same pattern as ShowTableFormula, using a balance control.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AtlasUserControlBalance atlasUserControlBalance = NewBalanceControl();
                atlasUserControlBalance.DataSourceList = GenerateDataSources();
                ShowDesignerTaskPane(atlasUserControlBalance, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
        }

        public void ShowBalanceFormula(Query query)
        {
            // Same as the parameterless balance overload, except the given query goes to the
            // designer pane.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AtlasUserControlBalance atlasUserControlBalance = NewBalanceControl();
                atlasUserControlBalance.DataSourceList = GenerateDataSources();
                ShowDesignerTaskPane(atlasUserControlBalance, query);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
        }

        public void ShowTopN()
        {
            // Opens the TopN designer, which is a cache TopN control, using the shared wait-cursor
            // and catch pattern.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AtlasUserControlCacheTopNFormula atlasUserControlTopN = NewTopN();
                atlasUserControlTopN.DataSourceList = GenerateDataSources();
                ShowDesignerTaskPane(atlasUserControlTopN, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
        }

        public void ShowTopN(Query query)
        {
            // Same as the parameterless TopN overload, except the given query goes to the designer
            // pane.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AtlasUserControlCacheTopNFormula atlasUserControlTopN = NewTopN();
                atlasUserControlTopN.DataSourceList = GenerateDataSources();
                ShowDesignerTaskPane(atlasUserControlTopN, query);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
        }

        /// <summary>
        /// Shows the Report editor
        /// </summary>
        public void ShowSimpleListReport(HostAppType hostAppType)
        {
            // The host type is passed to the report factory; otherwise this follows the same
            // create, fill and show flow as the formula designers.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AtlasUserControlReport atlasUserControlReport = NewSimpleListReport(hostAppType);
                atlasUserControlReport.DataSourceList = GenerateDataSources();
                ShowDesignerTaskPane(atlasUserControlReport, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
        }

        public void ShowSimpleListReport(Query query, HostAppType hostAppType)
        {
            // Same as the parameterless list report overload, except the given query goes to the
            // designer pane.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AtlasUserControlReport atlasUserControlReport = NewSimpleListReport(hostAppType);
                atlasUserControlReport.DataSourceList = GenerateDataSources();
                ShowDesignerTaskPane(atlasUserControlReport, query);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, @AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
        }

        public void ShowSimpleSummaryReport(HostAppType hostAppType)
        {
            // Unlike the list report overloads, the summary, pivot and cross-tab methods set no
            // wait cursor and catch nothing, so exceptions reach the caller.
            AtlasUserControlReport atlasUserControlSummaryReport = NewSimpleSummaryReport(hostAppType);
            atlasUserControlSummaryReport.DataSourceList = GenerateDataSources();
            ShowDesignerTaskPane(atlasUserControlSummaryReport, false);
        }

        public void ShowSimpleSummaryReport(Query query, HostAppType hostAppType)
        {
            AtlasUserControlReport atlasUserControlSummaryReport = NewSimpleSummaryReport(hostAppType);
            atlasUserControlSummaryReport.DataSourceList = GenerateDataSources();
            ShowDesignerTaskPane(atlasUserControlSummaryReport, query);
        }

        public void ShowPivotTableReport(HostAppType hostAppType)
        {
            // Pivot table designer; same create, fill and show flow, with exceptions passed to the
            // caller.
            AtlasUserControlReport atlasUserControlPivotTable = NewPivotTableReport(hostAppType);
            atlasUserControlPivotTable.DataSourceList = GenerateDataSources();
            ShowDesignerTaskPane(atlasUserControlPivotTable, false);
        }

        public void ShowPivotTableReport(Query query, HostAppType hostAppType)
        {
            AtlasUserControlReport atlasUserControlPivotTable = NewPivotTableReport(hostAppType);
            atlasUserControlPivotTable.DataSourceList = GenerateDataSources();
            ShowDesignerTaskPane(atlasUserControlPivotTable, query);
        }

        public void ShowCrossTabReport(HostAppType hostAppType)
        {
            // Cross-tab designer; same create, fill and show flow, with exceptions passed to the
            // caller.
            AtlasUserControlReport atlasUserControlCrossTab = NewCrossTabReport(hostAppType);
            atlasUserControlCrossTab.DataSourceList = GenerateDataSources();
            ShowDesignerTaskPane(atlasUserControlCrossTab, false);
        }

        public void ShowCrossTabReport(Query query, HostAppType hostAppType)
        {
            AtlasUserControlReport atlasUserControlCrossTab = NewCrossTabReport(hostAppType);
            atlasUserControlCrossTab.DataSourceList = GenerateDataSources();
            ShowDesignerTaskPane(atlasUserControlCrossTab, query);
        }
    }
}
