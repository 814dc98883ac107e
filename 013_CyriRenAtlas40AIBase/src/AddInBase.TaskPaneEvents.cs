/*
 * Builds the task-pane user controls and wires each one to this add-in's callbacks. It also
 * decides which pane to show whenever the selection or the mode changes. UpdateAtlasTaskPaneState
 * reads pane visibility, mode, selection sameness and the pane's query type, asks
 * TaskPaneBehaviour for one action, and dispatches it to a PaneEvent_* handler. Each handler then
 * opens a designer pane (OpenEditCtp), opens a runtime pane (OpenRuntimeCtp) or hides the pane.
 * The fields _lastActiveMode, _lastPaneVisible and _previousQuery are written after each dispatch,
 * so the next call compares against them. Helpers at the end write lookup return values, gather
 * drill-down values, sync output column numbers and validate a query's data connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Microsoft.Office.Tools;
using Microsoft.Office.Core;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.AtlasCommonClient.Report;

using CyriRen.Atlas40.UserControlsWPF;

namespace CyriRen.Atlas40.AIBase
{
    public abstract partial class AddInBase : Microsoft.Office.Tools.AddInBase, IBatchAddIn
    {
        #region Methods
        /// <summary>
        /// Creates a fresh Top-N cache control each call. Abc and Obc both route to
        /// InsertTopNFormula, so either button inserts the formula the same way. Cache deletion
        /// goes back through DeleteCache.
        /// </summary>
        private AtlasUserControlCacheTopNFormula NewTopN()
        {
            AtlasUserControlCacheTopNFormula c = new AtlasUserControlCacheTopNFormula(CurrentAIState())
            {
                getXY = new GetXY(GetXYLocation),
                Abc = new CtpAotButtonClick(InsertTopNFormula),
                Obc = new CtpAotButtonClick(InsertTopNFormula),
                CachedFormulas = new CtpCacheFormulasDelegate(CachedFormulas),
                DeleteCache = new AtlasUserControlBase.BooleanStringDelegate(DeleteCache),
                RefEdit = new CtpRefEditButtonDelegate(RefEditSelection),
                RefList = new CtpRefListButtonDelegate(BuildReferenceList),
                UserSettings = this.UserSettings,
                DataConnectionNameReplaceAll = new DataConnectionNameReplaceAll(DataConnectionNameReplaceAll)
            };
            return c;
        }

        /// <summary>
        /// The navigator lists the given contents. Selecting an entry calls back into
        /// SelectContent, and deleting one calls back into DeleteContent.
        /// </summary>
        private AtlasUserControlNavigator NewNavigator(List<DocumentContent> contents)
        {
            AtlasUserControlNavigator c = new AtlasUserControlNavigator(CurrentAIState(), contents)
            {
                SelectControl = new AtlasSelectControlByNameDelegate(SelectContent),
                DeleteContent = new AtlasControlNameTypeDelegate(DeleteContent)
            };
            return c;
        }

        /// <summary>
        /// Default reports that nothing was deleted. Being virtual, a derived add-in can supply the
        /// real deletion for its host.
        /// </summary>
        protected virtual bool DeleteContent(String controlnam, QueryType queryType)
        {
            return false;
        }

        /// <summary>
        /// Reached through the Top-N control's DeleteCache delegate. The default returns false,
        /// meaning no cache was removed.
        /// </summary>
        protected virtual bool DeleteCache(String cacheName)
        {
            return false;
        }

        /// <summary>
        /// Unlike the other factories, this one builds the lookup dataview without
        /// CurrentAIState(). It supplies method groups, so the control can read control values and
        /// the queries at the selection on demand.
        /// </summary>
        private AtlasUserControlDataviewLookup NewLookupDataview()
        {
            AtlasUserControlDataviewLookup c = new AtlasUserControlDataviewLookup()
            {
                Abc = new CtpAotButtonClick(InsertLookupFormula),
                Obc = new CtpAotButtonClick(InsertLookupFormula),
                getXY = new GetXY(GetXYLocation),
                RefList = new CtpRefListButtonDelegate(BuildReferenceList),
                RefEdit = new CtpRefEditButtonDelegate(RefEditSelection),
                UserSettings = this.UserSettings,
                GetControlValue = GetControlValue,
                GetQueriesAtSelection = GetQueriesAtSelection
            };
            return c;
        }

        private AtlasUserControlBaseDocumentation NewDocumentation()
        {
            AtlasUserControlBaseDocumentation c = new AtlasUserControlBaseDocumentation(CurrentAIState(), this.UserSettings)
            {
                getXY = new GetXY(GetXYLocation)
            };
            return c;
        }

        /// <summary>
        /// Both buttons insert a label formula. Data connection renames are forwarded to
        /// DataConnectionNameReplaceAll.
        /// </summary>
        private AtlasUserControlLabel NewLabelProperties()
        {
            AtlasUserControlLabel c = new AtlasUserControlLabel(CurrentAIState())
            {
                Obc = new CtpAotButtonClick(InsertLabelFormula),
                Abc = new CtpAotButtonClick(InsertLabelFormula),
                RefEdit = new CtpRefEditButtonDelegate(RefEditSelection),
                RefList = new CtpRefListButtonDelegate(BuildReferenceList),
                getXY = new GetXY(GetXYLocation),
                UserSettings = this.UserSettings,
                DataConnectionNameReplaceAll = new DataConnectionNameReplaceAll(DataConnectionNameReplaceAll)
            };
            return c;
        }

        /// <summary>
        /// The properties pane reports through ControlListener rather than through the button
        /// delegates the other factories use.
        /// </summary>
        private AtlasUserControlBaseControlProperties NewAddInControlProperties()
        {
            return new AtlasUserControlBaseControlProperties(ControlListener, UserSettings);
        }

        /// <summary>
        /// The default always reports ready. A derived add-in can override it to delay work until
        /// the host application is usable.
        /// </summary>
        public virtual bool IsApplicationReady()
        {
            return true;
        }
        #endregion


        /// <summary>
        /// Used as the caption of every warning message box in this file.
        /// </summary>
        protected static string AtlasAddInVersion
        {
            get
            {
                return string.Format("Atlas {0}", AtlasVersion.Release);
            }
        }

        /// <summary>
        /// Returns at once while a batch runs, and in that case ProcessEvents_Post is skipped too.
        /// When not logged in, no pane changes, but ProcessEvents_Post still runs. Exceptions are
        /// logged and shown as a warning, not rethrown.
        /// </summary>
        protected void UpdateAtlasTaskPaneState()
        {
            if (IsRunningBatch)
            {
                return;
            }

            bool isTaskPaneVisible = GetIsTaskPaneVisible(this.Ctp);

            try
            {
                if (IsLoggedIn)
                {
                        // Selection sameness is only checked while the pane is visible. A hidden
                        // pane always counts as a DIFFERENT selection.
                        bool isSameSelection = isTaskPaneVisible ? IsSameSelection() : false;
                        // Modes collapse to two codes: any mode other than Context counts as
                        // DESIGNER, both for the previous mode and the current one.
                        int lastActiveMode = this._lastActiveMode == AddInMode.Context
                            ? TaskPaneBehaviour.CONTEXT
                            : TaskPaneBehaviour.DESIGNER;
                        int currentMode = this.Mode == AddInMode.Context ? TaskPaneBehaviour.CONTEXT : TaskPaneBehaviour.DESIGNER;
                        int paneVisible = isTaskPaneVisible ? TaskPaneBehaviour.VISIBLE : TaskPaneBehaviour.HIDDEN;
                        int isSame = isSameSelection ? TaskPaneBehaviour.SAME : TaskPaneBehaviour.DIFFERENT;
                        // Takes the query type of the pane currently shown, not of the selection.
                        // Upload panes use it to keep their own view.
                        QueryType queryTypeAtTaskpane = this.GetCurrentTaskPaneQueryType();
                        bool isUploadQuery =
                            queryTypeAtTaskpane == QueryType.MainTableUpload ||
                            queryTypeAtTaskpane == QueryType.MainTableSimpleUpload ||
                            queryTypeAtTaskpane == QueryType.MainTableDetailedUpload ||
                            queryTypeAtTaskpane == QueryType.TransactionJournalUpload ||
                            queryTypeAtTaskpane == QueryType.TransactionJournalSimpleUpload;
                        // Batch designer and batch runtime panes get their own branch in several
                        // cases below, instead of the query-driven handlers.
                        bool isBatchDesign = (_aucActive is AtlasUserControlBaseBatchDesigner || _aucActive is AtlasUserControlBaseBatchRuntime);
                        // GetQueryFunction is passed as a method group, so a handler only looks up
                        // the query at the selection when it needs it.
                        TaskPaneBehaviour.TaskPaneParameters taskPaneParameters = new TaskPaneBehaviour.TaskPaneParameters()
                        {
                            IsBatchPane = isBatchDesign,
                            GetQueryFunction = this.GetQueryAtSelection,
                            IsUploadPane = isUploadQuery,
                            QueryPaneType = queryTypeAtTaskpane
                        };
                        // The four codes (previous mode, current mode, visibility, sameness) are
                        // reduced to one action. "On"/"Off" is whether the pane is visible, and
                        // "Moved" is a changed selection.
                        switch (TaskPaneBehaviour.GetPaneStateAction(lastActiveMode, currentMode, paneVisible, isSame))
                        {
                            // Pane visible and still in context: refresh the runtime view for the
                            // selection, or show the batch runtime pane when a batch pane is
                            // active.
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOnInContext:
                                if (!isBatchDesign)
                                {
                                    PaneEvent_UpdateContextOnTableSelection(taskPaneParameters);
                                }
                                else
                                {
                                    ShowBatchRuntime();
                                }
                                break;

                            // Selection moved while in context: a batch pane is left as it is.
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOnMovedInContext:
                                if (!isBatchDesign)
                                {
                                    PaneEvent_UpdateContext(taskPaneParameters);
                                }
                                break;

                            // Switching from context to designer shows the designer for the same
                            // pane type, or the batch designer.
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOnContextToDesigner:
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOnContextToDesignerMoved:
                                if (!isBatchDesign)
                                {
                                    PaneEvent_UpdateDesignerOrClose(taskPaneParameters);
                                }
                                else
                                {
                                    ShowBatchDesigner();
                                }
                                break;

                            // Pane hidden in context: it is only reopened when a lookup query sits
                            // at the selection.
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOffInContext:
                                PaneEvent_UpdateContextLookupOrClose(taskPaneParameters);
                                break;

                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOffMovedInContext:
                                PaneEvent_UpdateContextLookupOrClose(taskPaneParameters);
                                break;

                            // Switching from designer to context shows the runtime or snapshot
                            // view, or the batch runtime pane.
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOnDesignerToContext:
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOnDesignerToContextMoved:
                                if (!isBatchDesign)
                                {
                                    PaneEvent_UpdateContextSnapShotOrClose(taskPaneParameters);
                                }
                                else
                                {
                                    ShowBatchRuntime();
                                }
                                break;

                            // Pane visible and same selection in designer:
                            // PaneEvent_ForceUpdateDesigner reopens the pane only if the query
                            // changed or the pane was hidden before.
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOnInDesigner:
                                if (!isBatchDesign)
                                {
                                    PaneEvent_ForceUpdateDesigner(taskPaneParameters);
                                }
                                else
                                {
                                    ShowBatchDesigner();
                                }
                                break;

                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOnMovedInDesigner:
                                if (!isBatchDesign)
                                {
                                    PaneEvent_UpdateDesigner(taskPaneParameters);
                                }
                                break;

                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOffDesignerToContext:
                                PaneEvent_UpdateContextLookupOrClose(taskPaneParameters);
                                break;

                            // These actions need no pane change. Only the mode and visibility
                            // bookkeeping below is updated.
                            case TaskPaneBehaviour.ShapeSelectionAction.Invalid:
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOffContextToDesigner:
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOffInDesigner:
                            case TaskPaneBehaviour.ShapeSelectionAction.CtpOffMovedInDesigner:
                                break;

                            // Any action not listed throws. The catch below logs it and shows it
                            // as a warning.
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        // Recorded after the dispatch, so the next call sees this call's mode as
                        // the previous one and can detect a mode switch.
                        _lastActiveMode = Mode;

                        // A visible pane with no Atlas query at the selection triggers the
                        // non-Atlas notification, whatever action ran above.
                        if (isTaskPaneVisible)
                        {
                            Query query = GetQueryAtSelection();
                            if (query == null)
                            {
                                NotifyTaskPaneNonAtlasQuerySelected();
                            }
                        }

                        // Stores the visibility read before the dispatch, even if a handler hid
                        // the pane. PaneEvent_ForceUpdateDesigner uses it to reopen a pane that
                        // was hidden on the previous call.
                        _lastPaneVisible = isTaskPaneVisible;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Runs after both the logged-out path and a caught exception. Only the batch early
            // return skips it.
            ProcessEvents_Post(null);
        }
 
        /// <summary>
        /// Upload query types go straight to their upload runtime panes. Any other query opens at
        /// runtime if it is a lookup or its first snapshot entry is set. Otherwise, as when no
        /// query is found, the pane is hidden.
        /// </summary>
        private void PaneEvent_UpdateContextSnapShotOrClose(TaskPaneBehaviour.TaskPaneParameters paneParameters)
        {
            switch (paneParameters.QueryPaneType)
            {
                case QueryType.MainTableUpload:
                case QueryType.MainTableSimpleUpload:
                case QueryType.MainTableDetailedUpload:
                    ShowMainTableUploadRuntime(HostApplicationType, paneParameters.QueryPaneType);
                    break;

                case QueryType.TransactionJournalUpload:
                case QueryType.TransactionJournalSimpleUpload:
                    ShowJournalUploadRuntime(HostApplicationType);
                    break;

                default:
                    Query query = paneParameters.GetCurrentQuery();
                    if (query != null)
                    {
                        bool isLookup = (query.QueryType == QueryType.Lookup);
                        bool isActualAVersionOrSnapshot = (query.Snapshots[0] != null);
                        if (isLookup || isActualAVersionOrSnapshot)
                        {
                            OpenRuntimeCtp(query);
                        }
                        else
                        {
                            SetIsTaskPaneVisible(Ctp, false);
                        }
                    }
                    else
                    {
                        SetIsTaskPaneVisible(Ctp, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Upload panes are left untouched. Otherwise the first lookup query among the queries at
        /// the selection opens its runtime view; other query types cannot keep the pane open, so it
        /// is hidden.
        /// </summary>
        private void PaneEvent_UpdateContextLookupOrClose(TaskPaneBehaviour.TaskPaneParameters paneParameters)
        {
            if (!paneParameters.IsUploadPane)
            {
                List<Query> queries = GetQueriesAtSelection();
                Query query = queries.Find((Query q) => { return q.QueryType.Equals(QueryType.Lookup); });
                if (query != null && query.QueryType.Equals(QueryType.Lookup))
                {
                    OpenRuntimeCtp(query);
                }
                else
                {
                    SetIsTaskPaneVisible(Ctp, false);
                }
            }
        }

        /// <summary>
        /// The designer counterpart of the snapshot handler: upload types show their design panes,
        /// any other query opens its editor, and no query hides the pane.
        /// </summary>
        private void PaneEvent_UpdateDesignerOrClose(TaskPaneBehaviour.TaskPaneParameters paneParameters)
        {
            switch (paneParameters.QueryPaneType)
            {
                case QueryType.MainTableUpload:
                case QueryType.MainTableSimpleUpload:
                case QueryType.MainTableDetailedUpload:
                    ShowMainTableUpload(HostApplicationType, paneParameters.QueryPaneType);
                    break;

                case QueryType.TransactionJournalUpload:
                case QueryType.TransactionJournalSimpleUpload:
                    ShowJournalUpload(HostApplicationType);
                    break;

                default:
                    Query query = paneParameters.GetCurrentQuery();
                    if (query != null)
                    {
                        OpenEditCtp(query);
                    }
                    else
                    {
                        SetIsTaskPaneVisible(Ctp, false);
                    }
                    break;

            }
        }
        /// <summary>
        /// Reopens the editor unless the same query is still shown in a pane that stayed visible.
        /// Example: if the previous and current QueryId are both "A" and the pane was visible on
        /// both calls, nothing reopens; if the current id is "B", the editor reopens.
        /// </summary>
        private void PaneEvent_ForceUpdateDesigner(TaskPaneBehaviour.TaskPaneParameters paneParameters)
        {
            Query query = paneParameters.GetCurrentQuery();
            if (query != null)
            {
                // Starts true, so a query without a QueryId, or a first call with no previous
                // query, always reopens the editor.
                bool forceUpdateLastQuery = true;
                string currentQueryId;
                if (query.Attributes.TryGetValue(AtlasQueryAttributeName.QueryId, out currentQueryId) && _previousQuery != null)
                {
                    string oldQueryid;
                    // True only when the previous query also carries a QueryId. The two ids are
                    // then compared with a case-sensitive ordinal comparison.
                    bool queryIdsSame = _previousQuery.Attributes.TryGetValue(AtlasQueryAttributeName.QueryId, out oldQueryid);
                    if (queryIdsSame)
                    {
                        bool sameQueryId = oldQueryid.Equals(currentQueryId); 
                        forceUpdateLastQuery = !sameQueryId;
                    }
                }
                if (forceUpdateLastQuery || !GetIsTaskPaneVisible(Ctp) || !_lastPaneVisible)
                {
                    OpenEditCtp(query);
                }
            }
            // Overwritten even when query is null, so the next call after a null query reopens the
            // editor.
            _previousQuery = query;
        }

        /// <summary>
        /// Upload panes keep their view when the selection moves in designer mode. Every other pane
        /// gets the same check as a forced update.
        /// </summary>
        private void PaneEvent_UpdateDesigner(TaskPaneBehaviour.TaskPaneParameters paneParameters)
        {

            if (!paneParameters.IsUploadPane)
            {
                PaneEvent_ForceUpdateDesigner(paneParameters);
            }
        }

        /// <summary>
        /// For non-upload panes, a selection with no query hides the pane rather than leaving stale
        /// content.
        /// </summary>
        private void PaneEvent_UpdateContext(TaskPaneBehaviour.TaskPaneParameters paneParameters)
        {
            if (!paneParameters.IsUploadPane)
            {
                Query query = paneParameters.GetCurrentQuery();
                if (query != null)
                {
                    OpenRuntimeCtp(query);
                }
                else
                {
                    SetIsTaskPaneVisible(Ctp, false);
                }
            }
        }
        /// <summary>
        /// Unlike PaneEvent_UpdateContext, a missing query leaves the pane as it is instead of
        /// hiding it.
        /// </summary>
        private void PaneEvent_UpdateContextOnTableSelection(TaskPaneBehaviour.TaskPaneParameters paneParameters)
        {
            if (!paneParameters.IsUploadPane)
            {
                Query query = paneParameters.GetCurrentQuery();
                if (query != null)
                {
                    OpenRuntimeCtp(query);
                }
            }
        }
        /// <summary>
        /// _previousQuery is recorded before validation, so it changes even when the connection
        /// check fails and no pane opens. A query type not listed shows nothing and raises no
        /// error. Exceptions are logged and shown, not rethrown.
        /// </summary>
        protected void OpenEditCtp(Query query)
        {
            _previousQuery = query;
            try
            {
                if (!ValidateQueryDataConnection(query))
                {
                    return;
                }

                // Each query type maps to exactly one designer. The report designers also receive
                // the host application type.
                switch (query.QueryType)
                {
                    case QueryType.FullFormula:
                        ShowTableFormula(query);
                        break;
                        
                    case QueryType.Acc:
                        ShowBalanceFormula(query);
                        break;

                    case QueryType.Property:
                        ShowPropertyPath(query);
                        break;

                    case QueryType.Label:
                        ShowLabelPath(query);
                        break;

                    case QueryType.Lookup:
                        ShowLookupDesign(query);
                        break;

                    case QueryType.CrossTabReport:
                        ShowCrossTabReport(query, HostApplicationType);
                        
                        break;
                        
                    case QueryType.SimpleListReport:
                        ShowSimpleListReport(query, HostApplicationType);
                        break;
                        
                    case QueryType.SimpleSummaryReport:
                        ShowSimpleSummaryReport(query, HostApplicationType);
                        break;

                    case QueryType.Cache:
                        ShowCacheFormula(query);
                        break;

                    case QueryType.CacheTopN:
                        ShowTopN(query);
                        break;
                            
                    case QueryType.PivotTableReport:
                        ShowPivotTableReport(query, this.HostApplicationType);
                        break;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Lookups open the lookup dataview, and every other type opens the snapshot dataview.
        /// Unlike OpenEditCtp, exceptions are logged and then rethrown, so
        /// UpdateAtlasTaskPaneState's catch shows them.
        /// </summary>
        protected void OpenRuntimeCtp(Query query)
        {
            try
            {
                if (!ValidateQueryDataConnection(query))
                {
                    return;
                }

                switch (query.QueryType)
                {
                    case QueryType.Lookup:
                        ShowLookupDataview(query);
                        break;

                    default:
                        ShowSnapshotDataview(query);
                        break;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Compares with string.Equals, which is ordinal and case-sensitive. range1 must not be
        /// null. Derived add-ins can override it with host-specific matching.
        /// </summary>
        public virtual bool IsSameNamedRange(string range1, string range2)
        {
            return range1.Equals(range2);
        }

        public virtual bool IsShowRibbon(string ribbonId)
        {
            return true;
        }

        /// <summary>
        /// Looks up the custom XML part bound to the control titled contentTitle and parses it into
        /// a query. Only a lookup query gets contentValue stored as its return value and written
        /// back. Any null along the way skips silently, and failures are logged, never shown or
        /// rethrown.
        /// </summary>
        protected void UpdateLookupReturnValue(string contentValue, string contentTitle)
        {
            try
            {
                if (ActiveCustomXMLParts != null)
                {
                    CustomXMLPart customXmlPart = GetCustomXMLPartFromControl(contentTitle);
                    if (customXmlPart != null)
                    {
                        if (isAtlasCustomXmlPart(customXmlPart, contentTitle))
                        {
                            Query query = Xml2Query(customXmlPart.XML);
                            if (query != null)
                            {
                                if (query.QueryType == QueryType.Lookup)
                                {
                                    query.Attributes[AtlasQueryAttributeName.LookupReturnValue] = contentValue;
                                    UpdateCustomXmlParts(ActiveCustomXMLParts, query, contentTitle);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(string.Format("Failed to update lookup value: {0}", ex.Message), ex);
            }
        }
        /// <summary>
        /// Returns an empty list for a null query. Each range field contributes its literal Value,
        /// unless it has a non-empty RefersTo attribute; then the live value of that reference is
        /// read instead. Fields whose final value is empty are dropped.
        /// </summary>
        protected List<DataSourceFieldValue> GetQueryDrillDownValues(Query query)
        {
            List<DataSourceFieldValue> queryDrillDownValues = new List<DataSourceFieldValue>();
            if (query != null)
            {
                List<FieldString> rangeFields = query.GetRangeFields();
                foreach (FieldString rangeField in rangeFields)
                {
                    string refersTo;
                    string value = (rangeField.Value ?? string.Empty).ToString();
                    if (rangeField.Attributes.TryGetValue("RefersTo", out refersTo) && !string.IsNullOrEmpty(refersTo))
                    {
                        // Removes every '=' in the reference, not only a leading one. For example,
                        // "=Sheet1!A1" becomes "Sheet1!A1" before GetControlValue reads it.
                        refersTo = refersTo.Replace("=","");
                        value = this.GetControlValue(refersTo);
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        queryDrillDownValues.Add(new DataSourceFieldValue(rangeField.DataSourceKey, rangeField.Name, value));
                    }
                }
                // Adds DataAreaId from the query's copy attribute only when no drill-down field
                // already has exactly that name (case-sensitive). The field is keyed to the
                // primary data source.
                if (!queryDrillDownValues.Exists((DataSourceFieldValue ds) => {return ds.FieldName.Equals("DataAreaId");}))
                {

                    string queryDataAreaId;
                    if (query.Attributes.TryGetValue(AtlasQueryAttributeName.QueryCopyDataAreaId, out queryDataAreaId) && ! string.IsNullOrWhiteSpace(queryDataAreaId) )
                    {
                        queryDrillDownValues.Add(new DataSourceFieldValue(query.PrimaryDataSource.Key, "DataAreaId", queryDataAreaId));
                    }
                
                }
            }
            return queryDrillDownValues;
        }
        /// <summary>
        /// Copies each query column's output position from reportData. A column is matched first by
        /// Id, then by FieldKey; if neither matches, any stale OutputColumnNo attribute is removed.
        /// query and reportData must not be null.
        /// </summary>
        protected void ColumnAttributesOutputColumnNoUpdate(Query query, ReportData reportData)
        {
                foreach (Column column in query.Columns)
                {
                    Column column1 = column;
                    // SingleOrDefault throws if two output columns share the same Id, so output
                    // column Ids are expected to be unique.
                    Column columnOut = reportData.OutputColumns.Where(o => o.Id.Equals(column1.Id)).SingleOrDefault();
                    if (columnOut == null)
                    {
                        // The FieldKey fallback is only tried when both columns have at least one
                        // field. The first match wins if several output columns share the key.
                        columnOut = reportData.OutputColumns.Where(col => col.Fields.Count > 0 && column1.Fields.Count > 0 ? col.FieldKey.Equals(column1.FieldKey) : false).FirstOrDefault();
                    }
                    if (columnOut == null)
                    {
                        if (column.Attributes.ContainsKey(ColumnAttributes.OutputColumnNo))
                        {
                            column.Attributes.Remove(ColumnAttributes.OutputColumnNo);
                        }
                    }
                    else
                    {
                        // Stored as a string because column attributes hold strings. Existing
                        // values are overwritten.
                        column.Attributes[ColumnAttributes.OutputColumnNo] = columnOut.OutputColumnNo.ToString();
                    }
                }
        }

        public bool IsCompatibilityMode { get { return _isCompatibilityMode; } set { _isCompatibilityMode = value; } }

        /// <summary>
        /// A null query fails without prompting. A query with no connection is validated under an
        /// empty name. The first callback assigns a chosen connection to the query. The second also
        /// calls DataConnectionNameReplaceAll, so the rename is applied beyond this query as well.
        /// The validator's result is returned unchanged.
        /// </summary>
        protected bool ValidateQueryDataConnection(Query query)
        {
            if (query == null)
            {
                return false;
            }

            bool proceedWithOperation = true;
            string queryDataConnectionName = query.DataConnection != null ? query.DataConnection.Name : string.Empty;
            proceedWithOperation = ValidateDataConnection(queryDataConnectionName,
                (string connectionName) => { query.DataConnection = new DataConnection() { Name = connectionName }; },
                (string oldName, string newName) => { query.DataConnection = new DataConnection() { Name = newName }; DataConnectionNameReplaceAll(oldName, newName); }
                );
            return proceedWithOperation;
        }
    }

}
