/*
 * Serves an Office add-in: it keeps query definitions in a document's custom XML parts, runs them
 * against the client, and refreshes dependent controls in dependency order. RefreshDependents
 * first rebuilds DependencyTree and then walks a calculation chain from BuildCalcChain. The
 * parameterless BuildCalcChain deletes the tree's edges as it goes, so the tree must be rebuilt
 * before each use. Designer and navigator controls are created per query type, wired with
 * callbacks and hosted in custom task panes; _aucActive and _currentControl record which control
 * is shown. Pane layout and data-source choices are read from and written back to UserSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Documents;
using CyriRen.Atlas40.AtlasCommon.Client;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using Microsoft.Office.Tools;
using Microsoft.Office.Core;
using Microsoft.Office.Interop;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using Microsoft.Office.Tools.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;
using Point = System.Windows.Point;

namespace CyriRen.Atlas40.AIBase
{
    public abstract partial class AddInBase : Microsoft.Office.Tools.AddInBase, IBatchAddIn
    {
        #region Methods
        #region Public
        /// <summary>
        /// Returns null when no custom XML part is found for name. Otherwise it returns one entry
        /// per non-aggregated attribute, joining that attribute's distinct values from every result
        /// row with commas, in the order they were first seen.
        /// </summary>
        public Dictionary<string, string> GetQueryAttributeValue(string name, CustomXMLParts cxps)
        {
            var dicAttributes = new Dictionary<string, string>();
            var dicAttrVal = new Dictionary<string, List<string>>();
            CustomXMLPart cxpTemplate = GetCustomXmlPart(cxps, name);

            if (cxpTemplate != null)
            {
                Query query = Xml2Query(cxpTemplate.XML);

                QueryResult qr = Client(true).QueryGet(query);
                qr.InitReader();
                while (qr.Read())
                {
                    foreach (string column in qr.FieldKeys)
                    {
                        // The attribute name is the third dot-separated segment of the field key,
                        // so "a.b.Region" gives "Region". A key with fewer than three segments
                        // throws IndexOutOfRangeException.
                        string attrName = column.Split('.')[2];
                        string _value = qr.GetStringValue(column);

                        Column col = query.Columns.Find(delegate (Column queryColumn)
                        {
                            return queryColumn.Name.Equals(attrName);
                        });
                        // A field with no matching query column is still collected. Aggregated
                        // columns are skipped, so only their plain values would end up in the
                        // list.
                        if (col == null || col.Aggregation == Aggregation.None)
                        {

                            if (!dicAttrVal.ContainsKey(attrName))
                            {
                                dicAttrVal.Add(attrName, new List<string>());
                            }

                            // Duplicates are dropped, so rows yielding East, West, East give the
                            // list East, West.
                            if (!dicAttrVal[attrName].Contains(_value))
                            {
                                dicAttrVal[attrName].Add(_value);
                            }
                        }
                    }
                }

                foreach (KeyValuePair<string, List<string>> kvp in dicAttrVal)
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (string val in kvp.Value)
                    {
                        sb.AppendFormat("{0},", val);
                    }

                    // This drops the trailing comma, so East, West become "East,West". The list is
                    // never empty here, because an entry is only created when a value is added to
                    // it.
                    dicAttributes.Add(kvp.Key, sb.ToString().Substring(0, sb.Length - 1));
                }
            }
            else
            {
                dicAttributes = null;
            }

            return dicAttributes;
        }

        /// <summary>
        /// Topologically sorts DependencyTree by repeatedly taking a node with no remaining parents
        /// and deleting its outgoing edges. Every node appears after all its parents. For edges
        /// A→B, A→C and B→C: A is emitted first, which frees B but not C; emitting B then frees C;
        /// the result is A, B, C. Nodes on a cycle never reach zero parents and are left out. The
        /// tree loses its edges, so BuildDependencyTree has to run again before the next call.
        /// </summary>
        public List<string> BuildCalcChain()
        {
            var list = new List<string>();
            List<DAGNode<string>> readyNodes = new List<DAGNode<string>>();
            // Only roots start out ready; every other node becomes ready once its last incoming
            // edge is deleted.
            foreach (DAGNode<string> node in DependencyTree.Nodes)
            {
                if (node.Parents.Count == 0)
                {
                    readyNodes.Add(node);
                }
            }

            List<KeyValuePair<DAGNode<string>, DAGNode<string>>> edges = new List<KeyValuePair<DAGNode<string>, DAGNode<string>>>();
            while (readyNodes.Count > 0)
            {
                DAGNode<string> node = readyNodes[0];
                readyNodes.Remove(node);
                list.Add(node.Value);
                // Always taking Children[0] relies on DeleteDirectedEdge removing that child from
                // node.Children; otherwise this loop would not advance.
                while (node.Children.Count > 0)
                {
                    DAGNode<string> child = node.Children[0];
                    DependencyTree.DeleteDirectedEdge(node, child);
                    edges.Add(new KeyValuePair<DAGNode<string>, DAGNode<string>>(node, child));
                    if (child.Parents.Count == 0)
                    {
                        readyNodes.Add(child);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Collects everything reachable from nodeName depth-first, without changing the tree. A
        /// node reached again is moved to the end, so it lands after every path leading to it. For
        /// start S with children A and B, both feeding C: A gives [A, C]; B moves C behind itself,
        /// giving [A, B, C]. If includeFirst is false, S itself is left out. An unknown name gives
        /// an empty list.
        /// </summary>
        public List<string> BuildCalcChain(string nodeName, bool includeFirst)
        {
            var list = new List<string>();
            DAGNode<string> node = DependencyTree.Nodes.FindByValue(nodeName, new ComparatorDelegate(CompareDependencyNodes));
            if (node != null)
            {
                if (includeFirst)
                {
                    list.Add(node.Value);
                }

                foreach (DAGNode<string> child in node.Children)
                {
                    // Children are always included in their own chain; only the outermost call
                    // honours includeFirst.
                    List<string> childChain = BuildCalcChain(child.Value, true);
                    foreach (string value in childChain)
                    {
                        if (list.Contains(value))
                        {
                            list.Remove(value);
                        }

                        list.Add(value);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// This default returns null, so the base RefreshDependents refreshes no control unless a
        /// subclass supplies the parts.
        /// </summary>
        public virtual CustomXMLPart GetCustomXMLPartFromControl(string controlName)
        {
            return null;
        }

        /// <summary>
        /// RefreshDependents calls this for each control in the chain and once more at the end. Any
        /// subclass that uses refreshing must override it, or the call throws.
        /// </summary>
        public virtual void SetCurrentControl(string controlName)
        {
            throw new NotImplementedException("Set Current Control not implemented");
        }

        /// <summary>
        /// Re-runs queries for controls in dependency order: all controls when startNode is null or
        /// empty, otherwise only those depending on startNode, excluding startNode itself. It does
        /// nothing when refresh is disabled, when the user is not logged in, or while another
        /// refresh is running.
        /// </summary>
        protected virtual void RefreshDependents(string startNode, bool selectInitialNode, List<string> controlNames,
            bool isRefreshEnabled, bool isForceRefresh)
        {
            if (!isRefreshEnabled) return;
            if (!IsLoggedIn) return;
            try
            {
                if (!_refreshingDependents)
                {
                    // This flag blocks re-entrant refreshes, for example ones triggered by control
                    // changes made during this loop. Every exit path clears it again.
                    _refreshingDependents = true;
                    BuildDependencyTree(controlNames);
                    List<string> list = null;

                    if (startNode == null || startNode.Equals(string.Empty))
                    {
                        list = BuildCalcChain();
                    }
                    else
                    {
                        list = BuildCalcChain(startNode, false);
                    }

                    foreach (string controlName in list)
                    {
                        CustomXMLPart cxp = GetCustomXMLPartFromControl(controlName);
                        SetCurrentControl(controlName);
                        if (cxp != null)
                        {
                            bool refresh = isForceRefresh;
                            Query query = Xml2Query(cxp.XML);
                            if (query != null)
                            {
                                // A control refreshes if forced or if its CONTROLREFRESH attribute
                                // parses as true. A missing attribute means refresh. A value other
                                // than "true" or "false" makes bool.Parse throw, and that ends up
                                // in the catch below.
                                if (query.Attributes.TryGetValue(AtlasQueryAttributeName.CONTROLREFRESH, out string _s))
                                {
                                    refresh |= bool.Parse(_s);
                                }
                                else
                                {
                                    refresh = true;
                                }
                            }

                            if (refresh)
                            {
                                if (ValidateQueryDataConnection(query))
                                {
                                    RefreshControl(query); 
                                }
                                else
                                {
                                    // When a data connection fails validation, the remaining
                                    // controls are not refreshed. The current-control selection
                                    // below still runs.
                                    _refreshingDependents = false;
                                    break;
                                }
                            }
                        }
                    }

                    // Reselects the starting control if asked; otherwise the selection is cleared
                    // with null.
                    if (selectInitialNode && startNode != null)
                    {
                        SetCurrentControl(startNode);
                    }
                    else
                    {
                        SetCurrentControl(null);
                    }

                    _refreshingDependents = false;
                }
            }
            catch (Exception e)
            {
                // The flag is cleared before rethrowing so later refreshes are not blocked. The
                // wrapper puts the inner stack trace into its message.
                _refreshingDependents = false;
                AtlasEventLog.Write(e);
                throw new Exception(string.Format("Error while refreshing content control: {0}", e.StackTrace), e);
            }
        }

        /// <summary>
        /// Produces the "#Reference Error" header followed by one line per error, each separated by
        /// Environment.NewLine. IsReferenceError recognises the result by this prefix.
        /// </summary>
        protected static string ReferenceErrorMessage(List<string> refErrors)
        {
            var sb = new StringBuilder("#Reference Error");
            foreach (var err in refErrors)
            {
                sb.AppendFormat("{0}{1}", Environment.NewLine, err);
            }
            return sb.ToString();
        }

        /// <summary>
        /// controlNames maps old control names to current ones. A part whose first output object is
        /// a current name (a value) is kept. One whose output is an old name (a key) is renamed to
        /// the mapped name, and any other part is deleted. With {"Old1": "New1"}, a part for New1
        /// stays, Old1 is renamed to New1, and a part for Other is removed. Parts whose XML does
        /// not give a query are left alone.
        /// </summary>
        protected void RemoveUnusedReferences(CustomXMLParts cxps, Dictionary<string, string> controlNames)
        {
            List<CustomXMLPart> listPartsToDel = new List<CustomXMLPart>();
            foreach (CustomXMLPart cxp in cxps)
            {
                Query q = Xml2Query(cxp.XML);
                if (q != null)
                {
                    string s = q.OutputObjects[0];
                    if (!controlNames.ContainsValue(s))
                    {
                        if (controlNames.ContainsKey(s))
                        {
                            RenameCustomXMLPart(cxps, s, controlNames[s]);
                        }
                        else
                        {
                            listPartsToDel.Add(cxp);
                        }
                    }
                }
            }

            // Deletions are collected first and done after the loop, so the parts collection is
            // not altered while it is being enumerated. Parts deleted before a failure stay
            // deleted.
            try
            {
                foreach (CustomXMLPart cxp in listPartsToDel)
                {
                    cxp.Delete();
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                throw;
            }

            listPartsToDel.Clear();
        }

        /// <summary>
        /// Rewrites the stored query under a new control name. Both CONTROLNAME and the first
        /// output object are changed, the cache entry for the old title is dropped, the old part is
        /// deleted, and a new part is written via UpdateCustomXmlParts.
        /// </summary>
        protected void RenameCustomXMLPart(CustomXMLParts cxps, string oldTitle, string newName)
        {
            CustomXMLPart cxp = GetCustomXmlPart(cxps, oldTitle);
            if (cxp != null)
            {
                Query q = Xml2Query(cxp.XML);
                q.Attributes[AtlasQueryAttributeName.CONTROLNAME] = newName;
                q.OutputObjects[0] = newName;
                RemoveCustomXmlPartFromCache(oldTitle);
                GetCustomXmlPart(cxps, oldTitle).Delete();
                q.Attributes[AtlasQueryAttributeName.CONTROLNAME] = newName;
                UpdateCustomXmlParts(cxps, q, newName);
            }
        }

        /// <summary>
        /// Leading whitespace is ignored, so "  #Reference Error..." still counts.
        /// </summary>
        protected static bool IsReferenceError(string value)
        {
            return value.TrimStart().StartsWith("#Reference Error");
        }

        /// <summary>
        /// Builds one settings entry per client data connection, keyed by connection name.
        /// Dictionary.Add throws if two connections share a name. isUpload chooses the upload MRU
        /// lists over the normal ones.
        /// </summary>
        protected Dictionary<string, AtlasDataSourceSettings> GenerateDataSources(bool isUpload = false)
        {
            var dataSourceList = new Dictionary<string, AtlasDataSourceSettings>();
            foreach (DataConnection dataConnection in Client(true).DataConnections())
            {
                dataSourceList.Add(dataConnection.ConnectionName, DataSourceSetting(isUpload, dataConnection));
            }

            return dataSourceList;
        }

        /// <summary>
        /// With user settings, it loads the most recent MRU entry, index 0, for the current
        /// configuration and this connection. It falls back to a new default when that list is
        /// empty. Without user settings, it takes ClientUtility's settings. The result is never
        /// null, and its Caches always hold the current cached formulas.
        /// </summary>
        public AtlasDataSourceSettings DataSourceSetting(bool isUpload, DataConnection dataConnection)
        {
            AtlasDataSourceSettings dataSource = null;
            if (UserSettings != null)
            {
                if (isUpload)
                {
                    if (UserSettings.UploadDataSource.DataSourceMRU(Client(true).ConfigName(), dataConnection.ConnectionName)
                            .Count > 0)
                    {
                        dataSource = AtlasDataSourceSettings.LoadOrCreate(UserSettings.UploadDataSource
                            .DataSourceMRU(Client(true).ConfigName(), dataConnection.ConnectionName)[0]);
                    }
                }
                else
                {
                    if (UserSettings.DataSource.DataSourceMRU(Client(true).ConfigName(), dataConnection.ConnectionName)
                            .Count > 0)
                    {
                        dataSource = AtlasDataSourceSettings.LoadOrCreate(UserSettings.DataSource
                            .DataSourceMRU(Client(true).ConfigName(), dataConnection.ConnectionName)[0]);
                    }
                }
            }
            else
            {
                dataSource = ClientUtility.GenerateDataSources();
            }

            if (dataSource == null)
            {
                dataSource = new AtlasDataSourceSettings();
            }

            dataSource.Caches = CachedFormulas();
            return dataSource;
        }

        #endregion Public
        #region Protected

        #region Settings
        /// <summary>
        /// Copies each existing pane's dock side and width into UserSettings. A pane docked
        /// anywhere but left is stored as not-left, which NewCustomTaskPaneRobust later turns into
        /// a right-docked pane. This only updates memory; SaveUserSettings persists it.
        /// </summary>
        protected void SaveTaskPaneSettings()
        {
            try
            {
                if (Ctp != null)
                {
                    UserSettings.TaskPaneSettings.IsDockLeft =
                        Ctp.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft;
                    UserSettings.TaskPaneSettings.Width = Ctp.Width;
                }

                if (NavCtp != null)
                {
                    UserSettings.NavigatorPaneSettings.IsDockLeft =
                        NavCtp.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft;
                    UserSettings.NavigatorPaneSettings.Width = NavCtp.Width;
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Does nothing when no settings were loaded.
        /// </summary>
        protected void SaveUserSettings()
        {
            if (UserSettings != null)
            {
                ClientService.SaveSettings(UserSettings);
            }
        }

        /// <summary>
        /// Errors are shown to the user instead of thrown, so a failed save does not break add-in
        /// shutdown.
        /// </summary>
        protected void Addin_Shutdown()
        {
            try
            {
                SaveUserSettings();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                MessageBox.Show(e.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The auto-calculate flag is stored separately for each host application type in
        /// UserSettings.
        /// </summary>
        public void SetAutoCalculate(bool isAuto, HostAppType hostAppType)
        {
            UserSettings.ApplicationSettings[hostAppType].IsAutoCalculate = isAuto;
        }

        public bool IsAutoCalculate(HostAppType hostAppType)
        {
            return UserSettings.ApplicationSettings[hostAppType].IsAutoCalculate;
        }
        #endregion Settings
        /// <summary>
        /// Builds a fresh navigator from BuildContents, which is empty unless overridden, and shows
        /// it in the navigator pane.
        /// </summary>
        public void ShowNavigator()
        {
            try
            {
                AtlasUserControlNavigator control = NewNavigator(BuildContents());
                ShowTaskPaneRobust(NavigatorHost, NavigatorElementHost, NavCtp, control, false);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                MessageBox.Show(e.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        protected virtual List<DocumentContent> BuildContents()
        {
            return new List<DocumentContent>();
        }

        /// <summary>
        /// Only hides the pane; the navigator control stays in place.
        /// </summary>
        public void HideNavigator()
        {
            try
            {
                if (NavCtp != null)
                {
                    SetIsTaskPaneVisible(NavCtp, false);
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                MessageBox.Show(e.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The ribbon is invalidated so its controls re-read state such as IsNavigatorPaneVisible.
        /// </summary>
        private void NavigationPaneVisibilityChanged(object sender, EventArgs e)
        {
            AtlasRibbon.AtlasRibbon.Invalidate();
        }

        /// <summary>
        /// _aucActive is shared by the designer and navigator panes. Showing a designer therefore
        /// makes this false even while the navigator pane remains open.
        /// </summary>
        public bool IsNavigatorPaneVisible()
        {
            return GetIsTaskPaneVisible(NavCtp) && _aucActive is AtlasUserControlNavigator;
        }

        /// <summary>
        /// Maps a query type to its designer control and wires in the add-in callbacks and data
        /// sources. Types without a case give null, and the caller then shows nothing. Only the
        /// report types build their state for the given host application type.
        /// </summary>
        private AtlasUserControlBaseDesign NewAtlasUserControl(QueryType queryType, HostAppType hostAppType)
        {
            AtlasUserControlBaseDesign control = null;
            var isUpload = false;

            switch (queryType)
            {
                case QueryType.AtlasDetailTable:
                    control = new AtlasUserControlTable(
                        CurrentAIState());
                    break;
                case QueryType.Balance:
                    control = new AtlasUserControlBalance(CurrentAIState());
                    break;
                case QueryType.AtlasPivot:
                    control = new AtlasUserControlPivotTableReport(CurrentAIState());
                    break;
                case QueryType.Lookup:
                    control = new AtlasUserControlLookupDesign(CurrentAIState());
                    break;
                case QueryType.CacheFormula:
                    control = new AtlasUserControlCacheFormula(CurrentAIState());
                    break;
                case QueryType.CacheTopNFormula:
                    control = new AtlasUserControlCacheTopNFormula(CurrentAIState());
                    break;
                case QueryType.ReportListing:
                case QueryType.ReportSummary:
                case QueryType.ReportCrosstab:
                    control = new AtlasUserControlReport(CurrentAIState(hostAppType), queryType);
                    break;

                // Batch Upload
                case QueryType.MainTableReplacementTemplate:
                case QueryType.MainTableInsertionTemplate:
                case QueryType.MainTableUpdateTemplate:
                    control = new AtlasUserControlBaseMainTableUploadDesigner(CurrentAIState(), queryType);
                    // Upload templates take their data source list from the upload MRU history
                    // instead of the query history.
                    isUpload = true;
                    break;
                case QueryType.JournalUploadTemplate:
                case QueryType.ModelBasedTemplate:
                    control = new AtlasUserControlBaseJournalUpload(CurrentAIState());
                    isUpload = true;
                    break;
            }

            if (control != null)
            {
                control.getXY = GetXYLocation;
                control.CachedFormulas = CachedFormulas;
                control.DeleteCache = DeleteCache;
                control.RefEdit = RefEditSelection;
                control.RefList = BuildReferenceList;
                control.UserSettings = UserSettings;
                control.DataSourceList = GenerateDataSources(isUpload);
            }

            return control;
        }

        /// <summary>
        /// The location defaults to Local when the attribute is absent; only Shared counts as a
        /// network save. A named query is saved directly under its name without extension, so
        /// "Sales.xml" is saved as "Sales". An unnamed query opens a save dialog tied to the active
        /// control; with no active control it is only logged and not saved.
        /// </summary>
        public virtual void SaveQuery(Query query)
        {
            if (!query.Attributes.TryGetValue(AtlasQueryAttributeName.SAVEDQUERYLOCATION, out string _l))
            {
                _l = AtlasUserControlIO.SavedQueryLocation.Local.ToString();
            }

            bool isNetworkQuery = _l.Equals(AtlasUserControlIO.SavedQueryLocation.Shared.ToString());
            query.Attributes.TryGetValue(AtlasQueryAttributeName.QUERYNAME, out var _s);
            if (!string.IsNullOrEmpty(_s))
            {
                AtlasUserControlIO.SaveQuery(query, Path.GetFileNameWithoutExtension(_s),
                    query.QueryType.ToString(), isNetworkQuery, Client(true).GetDataConnection(query.DataConnection.Name));
                return;
            }

            if (_aucActive != null)
            {
                var frmSaveQueryDialog =
                    new frmSaveQueryDialog(new SavedQueryControlModel(query), _aucActive);
                frmSaveQueryDialog.ShowDialog();
                return;
            }

            AtlasEventLog.Write("AddinBase:Save Query:: No active AUC available to dock the Save Query Form to");
        }

        /// <summary>
        /// Both branches save the template in the document. The only difference is that an
        /// "InDocument" location attribute is removed from the query first.
        /// </summary>
        public void SaveUploadQuery(Query query)
        {
            if (query.Attributes.ContainsKey(AtlasQueryAttributeName.SAVEDQUERYLOCATION)
                && query.Attributes[AtlasQueryAttributeName.SAVEDQUERYLOCATION].Equals("InDocument"))
            {
                query.Attributes.Remove(AtlasQueryAttributeName.SAVEDQUERYLOCATION);
                SaveTemplateInDocument(query);
            }
            else
            {
                SaveTemplateInDocument(query);
            }
        }

        /// <summary>
        /// Both save callbacks point to SaveQuery. The panes are created on first use through
        /// InitControls. Errors are shown rather than thrown, so the arrow cursor is always
        /// restored afterwards.
        /// </summary>
        public void ShowAtlasUserControlDesignQuery(QueryType queryType, HostAppType hostAppType)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                AtlasUserControlBaseDesign control = NewAtlasUserControl(queryType, hostAppType);
                if (control != null)
                {
                    control.Obc = SaveQuery;
                    control.Abc = SaveQuery;
                    control.TaskPaneMode = AtlasUserControlBase.TaskPaneModes.DesignMode;

                    if (Ctp == null)
                    {
                        InitControls(null);
                    }
                    ShowTaskPaneRobust(DesignerHost, DesignerElementHost, Ctp, control, false);
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                MessageBox.Show(e.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            Cursor.Current = Cursors.Arrow;
        }

        /// <summary>
        /// Each wrapper from here on only fixes the query or template type passed to
        /// ShowAtlasUserControlDesignQuery.
        /// </summary>
        public void ShowDesignQuery_Table(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.AtlasDetailTable, hostAppType);
        }

        public void ShowDesignQuery_Balance(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.Balance, hostAppType);
        }

        public void ShowDesignQuery_Lookup(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.Lookup, hostAppType);
        }

        public void ShowDesignQuery_ReportList(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.ReportListing, hostAppType);
        }

        public void ShowDesignQuery_ReportSummary(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.ReportSummary, hostAppType);
        }

        public void ShowDesignQuery_ReportCrossTab(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.ReportCrosstab, hostAppType);
        }

        public void ShowDesignQuery_ReportPivot(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.AtlasPivot, hostAppType);
        }

        public void ShowDesignTemplate_Journals(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.JournalUploadTemplate, hostAppType);
        }

        public void ShowDesignTemplate_TableInsert(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.MainTableInsertionTemplate, hostAppType);
        }

        public void ShowDesignTemplate_TableUpdate(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.MainTableUpdateTemplate, hostAppType);
        }

        public void ShowDesignTemplate_TableReplace(HostAppType hostAppType)
        {
            ShowAtlasUserControlDesignQuery(QueryType.MainTableReplacementTemplate, hostAppType);
        }

        /// <summary>
        /// Makes control the active control and wires its document callbacks. The control is placed
        /// in a pane only when the user is logged in. Even when logged out, _aucActive is updated,
        /// though nothing is shown. With isRetainContentPane, SelectLastActivePane runs first.
        /// </summary>
        private void ShowTaskPaneRobust(AtlasUserControlHost aucHost, System.Windows.Forms.Integration.ElementHost elementHost,
            Microsoft.Office.Tools.CustomTaskPane ctp, AtlasUserControlBase control, bool isRetainContentPane)
        {
            try
            {
                #region Last Active Pane
                if (isRetainContentPane)
                {
                    SelectLastActivePane(control);
                }
                #endregion Last Active Pane
                _aucActive = control;
                control.GetControlValue = GetControlValue;
                control.GetDocumentProperties = GetDocumentProperties;
                control.Cancel = cancelCTP;
                if (_isLoggedIn)
                {
                    HostControlRobust(aucHost, elementHost, ctp, control);
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                MessageBox.Show(e.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void ShowDesignerTaskPane(AtlasUserControlBase control, bool isRetainPane = false)
        {
            ShowTaskPaneRobust(DesignerHost, DesignerElementHost, Ctp, control, isRetainPane);
        }

        /// <summary>
        /// Loads the query into the control before it is shown, and keeps the last active pane
        /// selected.
        /// </summary>
        private void ShowDesignerTaskPane(AtlasUserControlBase control, Query query)
        {
            control.QueryType = query.QueryType;
            control.QueryUpdated(query);
            ShowTaskPaneRobust(DesignerHost, DesignerElementHost, Ctp, control, true);
        }

        /// <summary>
        /// Returns Invalid when the designer pane is hidden or no control is active. If the
        /// navigator is the active control, its query type is returned.
        /// </summary>
        protected QueryType GetCurrentTaskPaneQueryType()
        {
            if (GetIsTaskPaneVisible(Ctp) && _aucActive != null)
            {
                return _aucActive.QueryType;
            }
            return QueryType.Invalid;
        }

        /// <summary>
        /// With no pane, nothing happens and _currentControl keeps its old value. Otherwise the
        /// control replaces the element host's child, fills it, and the pane is made visible.
        /// </summary>
        private void HostControlRobust(AtlasUserControlHost aucHost, System.Windows.Forms.Integration.ElementHost elementHost,
            Microsoft.Office.Tools.CustomTaskPane ctp, AtlasUserControlBase control)
        {
            if (ctp != null)
            {
                _currentControl = control;

                elementHost.Child = control;
                elementHost.Dock = DockStyle.Fill;
                SetIsTaskPaneVisible(ctp, true);
            }
        }

        /// <summary>
        /// Without a window, the pane is added for the default window; otherwise it is tied to the
        /// given window. Saved width and dock side are applied, so a pane reopens as it was, docked
        /// left or right only. The dock-change and resize handlers are hooked up here.
        /// </summary>
        private Microsoft.Office.Tools.CustomTaskPane NewCustomTaskPaneRobust(AtlasUserControlHost aucHost, AtlasControlSettings taskPaneSettings, object window, EventHandler ctpResized)
        {
            var newCtp = window == null
                ? CustomTaskPanes.Add(aucHost, ATLAS_TASK_PANES_TITLE)
                : CustomTaskPanes.Add(aucHost, ATLAS_TASK_PANES_TITLE, window);
            {
                newCtp.Width = taskPaneSettings.Width;
                newCtp.DockPosition = taskPaneSettings.IsDockLeft
                    ? MsoCTPDockPosition.msoCTPDockPositionLeft
                    : MsoCTPDockPosition.msoCTPDockPositionRight;
                newCtp.Control.Dock = DockStyle.Fill;
                newCtp.DockPositionChanged += AtlasTaskPane_DockPositionChanged;
                newCtp.Control.Resize += ctpResized;
            }

            return newCtp;
        }
        #endregion Protected
        #endregion Methods
    }
}
