/*
 * Finds, saves, deletes and looks up query templates that live as custom XML parts in the active
 * Office document, and builds the task-pane controls that author queries. A part counts as a
 * template when it has an /Atlas/Query node, Xml2Query parses it, and its type is Balance, Table,
 * CacheFormula, SimpleList or SimpleSummary. Before a template is returned, its data connection
 * name goes through ValidateDataConnection together with callbacks that rename the connection and
 * rewrite the template through SaveTemplateInDocument. Deletion first looks for batch tasks that
 * use the template's report title. The New... factory methods wire each control's delegates to
 * this add-in's insert, reference and cache methods.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using System.Windows.Forms;

using Microsoft.Office.Core;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.AtlasContracts;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.AIBase
{
    public abstract partial class AddInBase : Microsoft.Office.Tools.AddInBase, IBatchAddIn
    {

        /// <summary>
        /// Works in two passes: first it collects parsed templates of the allowed types, then it
        /// keeps only those whose data connection validates. When uploadType is Journal, Balance,
        /// Table and CacheFormula templates are skipped, so only SimpleList and SimpleSummary can
        /// be returned.
        /// </summary>
        private List<Query> GetTemplatesInDocument(UploadTypeInDocu uploadType)
        {
            List<Query> foundTemplates = new List<Query>();
            // With no parts collection, foundTemplates stays empty and the method returns an empty
            // list.
            if (ActiveCustomXMLParts != null)
            {
                foreach (CustomXMLPart customXMLPart in ActiveCustomXMLParts)
                {
                    // Parts without an /Atlas/Query node belong to something else and are ignored.
                    if (customXMLPart.SelectSingleNode(string.Format("/{0}/{1}", "Atlas", "Query")) != null)
                    {
                        Query query = Xml2Query(customXMLPart.XML);
                        
                        if (query != null)
                        {
                            switch (query.QueryType)
                            {
                                case QueryType.Balance:
                                case QueryType.Table:
                                case QueryType.CacheFormula:
                                    if (uploadType == UploadTypeInDocu.Journal)
                                    {
                                        // This continue belongs to the enclosing foreach, so the
                                        // part is skipped without reaching the Add below.
                                        continue;
                                    }
                                    // The output type is set only on the parsed object. Nothing is
                                    // written back to the XML here unless a validation callback
                                    // later saves the template.
                                    query.Attributes[AtlasQueryAttributeName.OUTPUT_TYPE] =
                                        "InDocument";
                                    foundTemplates.Add(query);
                                    break;
                                case QueryType.SimpleList:
                                case QueryType.SimpleSummary:
                                    query.Attributes[AtlasQueryAttributeName.OUTPUT_TYPE] =
                                    "InDocument";
                                    foundTemplates.Add(query);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }

            // Second pass: each template stays in the result only if its data connection
            // validates.
            List<Query> templates = new List<Query>();

            foreach (Query template in foundTemplates)
            {
                try
                {
                    string dataConnectionName = template.DataConnection.Name;

                    // Renames only this template's connection and persists it, for the case where
                    // a single template is pointed at another connection.
                    Action<string> action = newConnectionName =>
                    {
                        template.DataConnection.Name = newConnectionName;
                        SaveTemplateInDocument(template);
                    };
                    DataConnectionSelectUpdate dcsu = new DataConnectionSelectUpdate(action);

                    // Renames every collected template whose connection name matches oldConnection
                    // exactly (case-sensitive Equals) and saves each one. Because these are the
                    // same objects the outer loop visits, a replace-all during one template's
                    // validation changes the names that later templates are validated with.
                    Action<string, string> replaceConnection = (oldConnection, newConnection) =>
                        foundTemplates.Where(
                            q => q.DataConnection.Name.Equals(oldConnection)
                            ).ToList().ForEach(q =>
                            {
                                q.DataConnection.Name = newConnection;
                                SaveTemplateInDocument(q);
                            });

                    DataConnectionReplaceAll dcra = new DataConnectionReplaceAll(replaceConnection);

                    bool validation = ValidateDataConnection(dataConnectionName, dcsu, dcra);

                    // A template whose validation returns false is left out of the result, but it
                    // stays in the document.
                    if (validation)
                    {
                        templates.Add(template);
                    }
                }
                catch (Exception ex) {
                    AtlasEventLog.Write(String.Format("Failed to validate data connection for: {0} ({1})",
                            template.ReportTitle, ex.Message), ex);
                }
            }

            return templates;
        }

        /// <summary>
        /// Returns templates of every upload type.
        /// </summary>
        public List<Query> GetTemplatesInDocument()
        {
            return GetTemplatesInDocument(UploadTypeInDocu.All);
        }

        /// <summary>
        /// Runs the full scan, including connection validation and any callbacks it triggers, and
        /// is true only when at least one template passes.
        /// </summary>
        public bool containUploadTemplate()
        {
            bool foundTemplate = false;
            if (GetTemplatesInDocument(UploadTypeInDocu.All).Count > 0)
            {
                foundTemplate = true;
            }
            return foundTemplate;
        }

        /// <summary>
        /// Mutates the caller's query before it is persisted: output objects are cleared, and a
        /// report title is filled in when missing. The title is then used to find or update the
        /// matching part.
        /// </summary>
        public void SaveTemplateInDocument(Query query)
        {
            //reset the output objects before saving it to xml
            if (query.OutputObjects != null)
                query.OutputObjects.Clear();

            //add report title to each report
            string existingTitle;
            query.Attributes.TryGetValue(AtlasQueryAttributeName.ReportTitle, out existingTitle);
            // A missing or empty title is derived from the type and the primary source label.
            // Example: a Table query whose primary source label is "Sales" gets "Table template to
            // Sales".
            if (string.IsNullOrEmpty(existingTitle)) //for the existing ones, didn't have a report title
            {
                query.Attributes[AtlasQueryAttributeName.ReportTitle] = query.QueryType + " template to " + query.PrimaryDataSource.Label;
            }
            string reportTitle = query.Attributes[AtlasQueryAttributeName.ReportTitle];

            // Without a parts collection nothing is written, and only the in-memory attribute
            // changes remain.
            if (ActiveCustomXMLParts != null)
            {
                UpdateCustomXmlParts(ActiveCustomXMLParts, query, reportTitle);
            }
        }

        /// <summary>
        /// Delete the template in the active document of Excel/Word/Powerpoint.
        /// Returns true if it is successfully deleted.
        /// </summary>
        private bool DeleteTemplateInDocument(Query template)
        {
            // Starts true, so the result is true when no part matches. It also stays true when
            // Delete throws, because that exception is only logged.
            bool deleted = true;
            String reportTitle = template.Attributes[AtlasQueryAttributeName.ReportTitle];

            // The loop does not stop at the first match: every template part with the same report
            // title and an allowed type is processed.
            foreach (CustomXMLPart customXMLPart in ActiveCustomXMLParts)
            {
                if (customXMLPart.SelectSingleNode(string.Format("/{0}/{1}", "Atlas", "Query")) != null)
                {
                    Query query = Xml2Query(customXMLPart.XML);
                    if (query != null &&
                        (query.QueryType == QueryType.Balance
                        || query.QueryType == QueryType.Table
                        || query.QueryType == QueryType.SimpleList
                        || query.QueryType == QueryType.SimpleSummary
                        || query.QueryType == QueryType.CacheFormula)
                        && query.Attributes[AtlasQueryAttributeName.ReportTitle].Equals(reportTitle))
                    {
                        // Batch tasks that reference this title decide whether the part may be
                        // removed.
                        List<BatchTask> tasks = GetBatchTasksContainingTitle(reportTitle);
                        if (tasks.Count > 0)
                        {
                            // One (or more) of the tasks with the report title is running
                            deleted = ResolveDeleteTemplateInBatchTasks(reportTitle, tasks);

                            try
                            {
                                if (deleted)
                                    customXMLPart.Delete();
                            }
                            catch (System.Exception ex)
                            {
                                AtlasEventLog.Write(ex);
                            }
                        }
                        else
                        {
                            // No tasks are running, so just delete the template
                            try
                            {
                                // No dependent tasks, so the part is removed unconditionally.
                                customXMLPart.Delete();
                            }
                            catch (System.Exception ex)
                            {
                                AtlasEventLog.Write(ex);
                            }
                        }
                    }
                }
            }

            return deleted;
        }

        /// <summary>
        /// Returns the first allowed-type template whose report title equals templateTitle exactly,
        /// if its connection validates. Otherwise it returns null.
        /// </summary>
        public Query GetTemplateInDocument(String templateTitle)
        {
            Query template = null;
            foreach (CustomXMLPart customXMLPart in ActiveCustomXMLParts)
            {
                if (customXMLPart.SelectSingleNode(string.Format("/{0}/{1}", "Atlas", "Query")) != null)
                {
                    Query query = Xml2Query(customXMLPart.XML);
                    if (query != null &&
                        (query.QueryType == QueryType.Balance
                        || query.QueryType == QueryType.Table
                        || query.QueryType == QueryType.SimpleList
                        || query.QueryType == QueryType.SimpleSummary
                        || query.QueryType == QueryType.CacheFormula)
                        && query.Attributes[AtlasQueryAttributeName.ReportTitle].Equals(templateTitle))
                    {
                        template = query;
                    }
                }

                // This check sits inside the loop, so validation runs right after the first match
                // and the break below ends the scan. A failed validation therefore returns null
                // without looking at later parts.
                if (template != null)
                {
                    string dataConnectionName = template.DataConnection.Name;
                    Action<string> action = newConnectionName =>
                    {
                        // Unlike the list version, this replaces the whole DataConnection with a
                        // new object that carries only the name, so other settings of the old
                        // connection are not kept.
                        template.DataConnection = new DataConnection() { Name = newConnectionName };
                        SaveTemplateInDocument(template);
                    };
                    DataConnectionSelectUpdate dcsu = new DataConnectionSelectUpdate(action);

                    // Passes the add-in's DataConnectionNameReplaceAll rather than a local
                    // replace-all over a collected list.
                    bool validation = ValidateDataConnection(dataConnectionName, dcsu, DataConnectionNameReplaceAll);

                    if (!validation)
                    {
                        template = null;
                    }

                    break;
                }
            }
            return template;
        }

        /// <summary>
        /// Both Abc and Obc call InsertBalanceFormula. The control also gets cached-formula access,
        /// cache deletion, reference selection and user settings.
        /// </summary>
        private AtlasUserControlBalance NewBalanceControl()
        {
            AtlasUserControlBalance ctpBalance = new AtlasUserControlBalance(CurrentAIState());
            ctpBalance.Abc = InsertBalanceFormula;
            ctpBalance.Obc = InsertBalanceFormula;
            ctpBalance.getXY = GetXYLocation;
            ctpBalance.CachedFormulas = CachedFormulas;
            ctpBalance.DeleteCache = DeleteCache;
            ctpBalance.RefEdit = RefEditSelection;
            ctpBalance.RefList = BuildReferenceList;
            ctpBalance.UserSettings = UserSettings;
            ctpBalance.DataConnectionNameReplaceAll = DataConnectionNameReplaceAll;
            return ctpBalance;
        }

        /// <summary>
        /// Wired like the balance control, but both insert delegates call InsertCacheFormula.
        /// </summary>
        private AtlasUserControlCacheFormula NewCacheFormula()
        {
            AtlasUserControlCacheFormula ctpCacheFormula = new AtlasUserControlCacheFormula(CurrentAIState());
            ctpCacheFormula.Abc = InsertCacheFormula;
            ctpCacheFormula.Obc = InsertCacheFormula;
            ctpCacheFormula.getXY = GetXYLocation;
            ctpCacheFormula.CachedFormulas = CachedFormulas;
            ctpCacheFormula.DeleteCache = DeleteCache;
            ctpCacheFormula.RefEdit = RefEditSelection;
            ctpCacheFormula.RefList = BuildReferenceList;
            ctpCacheFormula.UserSettings = UserSettings;
            ctpCacheFormula.DataConnectionNameReplaceAll = DataConnectionNameReplaceAll;
            return ctpCacheFormula;
        }

        /// <summary>
        /// Builds a CrossTabReport control with state from CurrentAIState(). Its delegates point to
        /// the shared InsertReport, and it gets no CachedFormulas.
        /// </summary>
        private AtlasUserControlReport NewCrossTabReport(HostAppType hostAppType)
        {
            AtlasUserControlReport ctpCrossTabReport = new AtlasUserControlReport(CurrentAIState(), QueryType.CrossTabReport);
            ctpCrossTabReport.Abc = InsertReport;
            ctpCrossTabReport.Obc = InsertReport;
            ctpCrossTabReport.getXY = GetXYLocation;
            ctpCrossTabReport.RefList = BuildReferenceList;
            ctpCrossTabReport.RefEdit = RefEditSelection;
            ctpCrossTabReport.UserSettings = UserSettings;
            ctpCrossTabReport.DeleteCache = DeleteCache;
            ctpCrossTabReport.DataConnectionNameReplaceAll = DataConnectionNameReplaceAll;
            return ctpCrossTabReport;
        }

        /// <summary>
        /// Gets GetControlValue in addition to the usual delegates, and both insert delegates call
        /// InsertLookupFormula.
        /// </summary>
        private AtlasUserControlLookupDesign NewLookupDesign()
        {
            AtlasUserControlLookupDesign ctpLookupFormula = new AtlasUserControlLookupDesign(CurrentAIState());
            ctpLookupFormula.Abc = InsertLookupFormula;
            ctpLookupFormula.Obc = InsertLookupFormula;
            ctpLookupFormula.getXY = GetXYLocation;
            ctpLookupFormula.RefList = BuildReferenceList;
            ctpLookupFormula.RefEdit = RefEditSelection;
            ctpLookupFormula.UserSettings = UserSettings;
            ctpLookupFormula.GetControlValue = GetControlValue;
            ctpLookupFormula.DeleteCache = DeleteCache;
            ctpLookupFormula.DataConnectionNameReplaceAll = DataConnectionNameReplaceAll;
            return ctpLookupFormula;
        }

        /// <summary>
        /// Same wiring as the cross-tab control, but the report type is PivotTableReport.
        /// </summary>
        private AtlasUserControlReport NewPivotTableReport(HostAppType hostAppType)
        {
            AtlasUserControlReport ctpPivotTableReport = new AtlasUserControlReport(CurrentAIState(), QueryType.PivotTableReport);
            ctpPivotTableReport.Abc = InsertReport;
            ctpPivotTableReport.Obc = InsertReport;
            ctpPivotTableReport.getXY = GetXYLocation;
            ctpPivotTableReport.RefList = BuildReferenceList;
            ctpPivotTableReport.RefEdit = RefEditSelection;
            ctpPivotTableReport.UserSettings = UserSettings;
            ctpPivotTableReport.DeleteCache = DeleteCache;
            ctpPivotTableReport.DataConnectionNameReplaceAll = DataConnectionNameReplaceAll;
            return ctpPivotTableReport;
        }

        /// <summary>
        /// Passes hostAppType to CurrentAIState, and is the only report control here that also
        /// receives CachedFormulas.
        /// </summary>
        private AtlasUserControlReport NewSimpleListReport(HostAppType hostAppType)
        {
            AtlasUserControlReport ctpSimpleListReport = new AtlasUserControlReport(CurrentAIState(hostAppType), QueryType.SimpleListReport);
            ctpSimpleListReport.Abc = InsertReport;
            ctpSimpleListReport.Obc = InsertReport;
            ctpSimpleListReport.getXY = GetXYLocation;
            ctpSimpleListReport.RefList = BuildReferenceList;
            ctpSimpleListReport.CachedFormulas = CachedFormulas;
            ctpSimpleListReport.DeleteCache = DeleteCache;
            ctpSimpleListReport.RefEdit = RefEditSelection;
            ctpSimpleListReport.UserSettings = UserSettings;
            ctpSimpleListReport.DataConnectionNameReplaceAll = DataConnectionNameReplaceAll;
            return ctpSimpleListReport;
        }

        /// <summary>
        /// Same as the simple list control, but with the SimpleSummaryReport type and no
        /// CachedFormulas.
        /// </summary>
        private AtlasUserControlReport NewSimpleSummaryReport(HostAppType hostAppType)
        {
            AtlasUserControlReport ctpSimpleSummaryReport = new AtlasUserControlReport(CurrentAIState(hostAppType), QueryType.SimpleSummaryReport);
            ctpSimpleSummaryReport.Abc = InsertReport;
            ctpSimpleSummaryReport.Obc = InsertReport;
            ctpSimpleSummaryReport.getXY = GetXYLocation;
            ctpSimpleSummaryReport.RefList = BuildReferenceList;
            ctpSimpleSummaryReport.RefEdit = RefEditSelection;
            ctpSimpleSummaryReport.UserSettings = UserSettings;
            ctpSimpleSummaryReport.DeleteCache = DeleteCache;
            ctpSimpleSummaryReport.DataConnectionNameReplaceAll = DataConnectionNameReplaceAll;
            return ctpSimpleSummaryReport;
        }

        /// <summary>
        /// Built with no AI state and no insert delegates. It reads values and the queries at the
        /// current selection through GetControlValue and GetQueriesAtSelection.
        /// </summary>
        private AtlasUserControlSnapshotDataview NewSnapshotDataview()
        {
            AtlasUserControlSnapshotDataview ctpSnapshotDataview = new AtlasUserControlSnapshotDataview();
            ctpSnapshotDataview.getXY = GetXYLocation;
            ctpSnapshotDataview.RefEdit = RefEditSelection;
            ctpSnapshotDataview.RefList = BuildReferenceList;
            ctpSnapshotDataview.GetControlValue = GetControlValue;
            ctpSnapshotDataview.GetQueriesAtSelection = GetQueriesAtSelection;
            return ctpSnapshotDataview;
        }

        /// <summary>
        /// Both insert delegates call InsertTableFormula. The remaining wiring matches the balance
        /// control, including the shared DataConnectionNameReplaceAll.
        /// </summary>
        private AtlasUserControlTable NewTableFormula()
        {
            AtlasUserControlTable ctpTableFormula = new AtlasUserControlTable(CurrentAIState());
            ctpTableFormula.Abc = InsertTableFormula;
            ctpTableFormula.Obc = InsertTableFormula;
            ctpTableFormula.getXY = GetXYLocation;
            ctpTableFormula.CachedFormulas = CachedFormulas;
            ctpTableFormula.DeleteCache = DeleteCache;
            ctpTableFormula.RefEdit = RefEditSelection;
            ctpTableFormula.RefList = BuildReferenceList;
            ctpTableFormula.UserSettings = UserSettings;
            ctpTableFormula.DataConnectionNameReplaceAll = DataConnectionNameReplaceAll;
            return ctpTableFormula;
        }

    }
}
