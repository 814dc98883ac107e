/*
 * Stores reports and snapshot queries in the host document's custom XML parts, builds drill-down
 * criteria for report cells, and sends designer commands to the matching task pane. A report is
 * serialized with BinaryFormatter into base64 text under an Atlas/Report element named by the
 * report, and Xml2Report reverses that. Snapshot queries are written to the document through
 * GetSnapshotQuery, and their results are cached in _snapShotCache until ClearSnapshotData empties
 * it. For drill-down, DrillDownCriteria collects values from the report's DrillDownCriteria
 * dictionary by group, row or column, and report keys, then DrillDownValidateField marks which of
 * them act as filters. Ribbon icons and ledger periods are cached lazily in fields that every call
 * shares.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using stdole;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.AtlasCommonClient.Report;
using CyriRen.Atlas40.UserControlsWPF;
#endregion

namespace CyriRen.Atlas40.AIBase
{
    public abstract partial class AddInBase : Microsoft.Office.Tools.AddInBase, IBatchAddIn
    {
        #region properties

        public IPictureDisp GetAtlasIcon(string resourceId)
        {
            IPictureDisp icon;
            // Only non-null icons are cached, so a resource id with no icon is looked up again on
            // every call and returns null each time.
            if (!_ribbonIconCache.TryGetValue(resourceId, out icon))
            {
                var resourceIcon = Resources.Icon(resourceId);
                icon = (resourceIcon != null) ? ImageConverter.ConvertImage(resourceIcon.ToBitmap()) : null;
                if (icon != null)
                {
                    _ribbonIconCache[resourceId] = icon;
                }
            }
            return icon;
        }
        #endregion

        #region methods

        public IPictureDisp GetAtlasDesignIcon(string resourceId)
        {
            // Drops the last eight characters, the length of "MenuItem", whatever they are:
            // "SaveMenuItem" becomes "Save". An id shorter than eight characters makes Substring
            // throw ArgumentOutOfRangeException.
            var resourceIdBase = resourceId.Substring(0, resourceId.Length - "MenuItem".Length);
            return GetAtlasIcon(resourceIdBase);
        }

        protected AtlasUserSettings UserSettings
        {
            get { return _userSettings; }
            set { _userSettings = value; }
        }

        public HostAppType HostApplicationType
        {
            get { return _hostAppType; }
            set { _hostAppType = value; }
        }

        public Ribbon AtlasRibbon
        {
            get { return _atlasRibbon; }
            set { _atlasRibbon = value; }
        }

        public QueryType CurrentQueryType
        {
            get { return _currentQueryType; }
            set {
                _currentQueryType = value;
                // Invalidating the viewTransaction control makes the ribbon call its callbacks
                // again, so the control reflects the new query type. Both the wrapper and its
                // inner ribbon must exist, because the setter can run before the ribbon loads.
                if (AtlasRibbon != null && AtlasRibbon.AtlasRibbon != null)
                {
                    AtlasRibbon.AtlasRibbon.InvalidateControl("viewTransaction");
                }
            }
        }

        public ReportStyles ReportStyles
        {
            get { return _reportStyles; }
        }

        protected internal PeriodResult LedgerPeriods(string connectionName)
        {
            // The first call fills the cache and later calls return it unchanged, so the
            // connectionName passed to any later call is ignored.
            if (_ledgerPeriods == null)
            {
                DataPlatform dataPlatform = Client().GetDataPlatform(connectionName);
                // Only the five listed platforms run the ledger period query; any other platform
                // gets an empty PeriodResult, which is cached in the same way.
                switch (dataPlatform)
                {
                    case DataPlatform.AX4:
                    case DataPlatform.AX5:
                    case DataPlatform.GP:
                    case DataPlatform.NAV:
                    case DataPlatform.SQL:
                        {
                            _ledgerPeriods =
                                new PeriodResult(Client()
                                    .QueryGet(PeriodResult.LedgerQuery(connectionName, dataPlatform)), dataPlatform);
                            break;
                        }
                    default:
                        {
                            // use empty PeriodResult for this data source
                            _ledgerPeriods = new PeriodResult();
                            break;
                        }
                }
            }
            return _ledgerPeriods;
        }

        public virtual void RefreshCtp()
        {
        }

        protected static Report Xml2Report(string xml)
        {
            Report report = null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // Reads the single Atlas/Report element written by Report2XmlDoc. If that element is
            // missing, nodeQry is null and the next line throws NullReferenceException.
            XmlNode nodeQry = doc.SelectSingleNode(string.Format("/{0}/{1}", "Atlas", "Report"));
            byte[] queryBytes = Convert.FromBase64String(nodeQry.InnerText);

            MemoryStream stream = new MemoryStream();
            stream.Write(queryBytes, 0, queryBytes.Length);

            // The stream must be rewound to 0 after writing, or Deserialize would start at the end
            // and find no data. AtlasTypeBinder controls which types the formatter resolves.
            BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new AtlasTypeBinder() };
            stream.Position = 0;
            report = (Report)binaryFormatter.Deserialize(stream);
            return report;
        }

        protected string Report2Xml(Report report, string reportName)
        {
            // Returns only the markup string of the document that Report2XmlDoc builds, which is
            // the form CustomXMLParts.Add accepts.
            return Report2XmlDoc(report, reportName).InnerXml;
        }

        protected XmlDocument Report2XmlDoc(Report report, string reportName)
        {
            // Builds Atlas as the root with one Report child whose name attribute holds reportName
            // and whose text is the base64 serialized report; Xml2Report and the name-based XPath
            // lookups both depend on this shape.
            XmlDocument doc = new XmlDocument();

            XmlElement eleAtlas = doc.CreateElement("Atlas");
            doc.AppendChild(eleAtlas);

            XmlElement eleRpt = doc.CreateElement("Report");
            AttributeAppend(doc, eleRpt, "name").Value = reportName;
            eleAtlas.AppendChild(eleRpt);

            BinaryFormatter binaryFormatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            binaryFormatter.Serialize(stream, report);
            // The stream is copied into an array sized to its length after rewinding, so the
            // base64 text covers exactly the serialized bytes.
            byte[] toByteArray = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(toByteArray, 0, toByteArray.Length);
            eleRpt.InnerText = Convert.ToBase64String(toByteArray);

            return doc;
        }


        protected void UpdateReportCustomXMLPart(Report report, string reportName, CustomXMLParts cxps)
        {
            // Deleting the old part before adding the new one keeps a single part per report name.
            // Without the delete, FindCustomXMLPart could later return the stale copy, since it
            // takes the first match.
            CustomXMLPart cxpReport = FindCustomXMLPart(string.Format("/{0}/{1}[@{2}='{3}']", "Atlas", "Report", "name", reportName), cxps);
            if (cxpReport != null)
                cxpReport.Delete();

            string queryDoc = Report2Xml(report, reportName);
            cxps.Add(queryDoc, Type.Missing);
        }

        protected CustomXMLPart FindCustomXMLPart(string xmlPattern, CustomXMLParts cxps)
        {
            // Returns the first part, in collection order, where the XPath matches any node, or
            // null when none do.
            foreach (CustomXMLPart cxp in cxps)
            {
                if (cxp.SelectSingleNode(xmlPattern) != null)
                    return cxp;
            }
            return null;
        }

        protected Report GetReportCustomXMLPart(string reportName, CustomXMLParts cxps)
        {
            Report report = null;
            // Uses the same name-based XPath as UpdateReportCustomXMLPart and returns null when no
            // part is stored under that report name.
            CustomXMLPart cxpReport = FindCustomXMLPart(string.Format("/{0}/{1}[@{2}='{3}']", "Atlas", "Report", "name", reportName), cxps);
            if (cxpReport != null)
            {
                report = Xml2Report(cxpReport.XML);
            }
            return report;
        }

        /// <summary>
        /// Returns the data for a snapshot query - will use the stored snapshot query or run the query and cache the result
        /// </summary>
        /// <param name="dataview"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public QueryResult GetSnapShotData(Dataview dataview, Query query)
        {
            // Lookup queries never read or write the snapshot cache and always go to the server.
            var isHeadingQry = (query.QueryType == QueryType.Lookup);
            string customHorizontalFilter = string.Empty;
            string hashKey = dataview.FormulaString;
            // Builds the key from the formula string, then each RefersTo range field value, then
            // the query's RefersTo attribute. For example, formula F with range values A1 and B2
            // and a query RefersTo of C3 gives "F|A1|B2|C3".
            if (!isHeadingQry)
            {
                // Get filter range fields
                foreach (FieldString rangeFieldStringFormulaField in query.GetRangeFields())
                {
                    //Only look for column filters
                    if (rangeFieldStringFormulaField.Attributes.ContainsKey("RefersTo"))
                        customHorizontalFilter = customHorizontalFilter + "|" + rangeFieldStringFormulaField.Value;
                }
                hashKey += customHorizontalFilter;

                {
                    // Get horizontal ref string field
                    string horRefStr;
                    if (query.Attributes.TryGetValue(AtlasQueryAttributeName.RefersTo, out horRefStr) &&
                        horRefStr != "")
                        hashKey = hashKey + "|" + horRefStr;
                }
            }

            {
                QueryResult snapShotData;
                // A cached result for the same key is returned without a server call. Because Add
                // runs only after this lookup misses, it never meets a duplicate key.
                if (!isHeadingQry && _snapShotCache.TryGetValue(hashKey, out snapShotData))
                    return snapShotData;

                snapShotData = Client().QueryGet(query);
                if (!isHeadingQry)
                    // use the formula-string concatenated with custom horizontal filter as snapshot key
                    _snapShotCache.Add(hashKey, snapShotData);

                return snapShotData;
            }
        }

        ///<summary>
        /// Clears all cached snapshot data
        ///</summary>
        public void ClearSnapshotData()
        {
            _snapShotCache.Clear();
        }

        protected void AttachSnapShotQueriesToDocument(Query query)
        {
            if (query == null)
                return;
            // The connection is resolved once by the query's connection name and reused for the
            // default drill-down and for every snapshot.
            var connection = Client().GetDataConnection(query.DataConnection.Name);

            // The returned queries are discarded; GetSnapshotQuery is called so it writes each
            // generated snapshot into the document's custom XML parts.
            if (query.DefaultDrillDown != null) // Default Drilldown is always a snapshot. Cache it for snapshot mode
                GetSnapshotQuery(query.DefaultDrillDown, connection);
            foreach (var snapShotQryDef in query.Snapshots)
            {
                // A null entry ends the method with return, so the snapshots that follow it are
                // not stored.
                if (snapShotQryDef == null)
                    return;
                GetSnapshotQuery(snapShotQryDef, connection);
            }

        }

        /// <summary>
        /// Returns a snapshot query, either from the cache or from the automation XML
        /// </summary>
        /// <param name="dataview">The dataview definining the snapshot</param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public Query GetSnapshotQuery(Dataview dataview, DataConnection connection)
        {
            // New Snapshot localtion naming convention
            string snapShotCXPName = string.Format("{0}_{1}_{2}_{3}", SnapShotCXPPrefix, dataview.Location, dataview.Name, dataview.QueryType);
            // Legacy version of the snapshot, may be needed for backward compatibility
            string snapShotCXPNameLegacy = string.Format("{0}_{1}_{2}", SnapShotCXPPrefix, dataview.Location, dataview.Name);

            CustomXMLPart cxpSnap;
            // When LoadDataView produces a query, that query wins and is written back under the
            // new-style name; the stored parts are read only when it returns null.
            Query snapQry = AtlasUserControlIO.LoadDataView(dataview, Client(), connection);
            if (snapQry != null)
            {
                // Have a field to deal with the possibility of the saved query being slightly different than 
                // the new generated query (specifically column names and prefixes
                // Since the Query has just been generated, save that rather than the old version
                UpdateCustomXmlParts(ActiveCustomXMLParts, snapQry, snapShotCXPName);
            }
            else
            {
                // Must retrieve from cxp
                cxpSnap = GetCustomXmlPart(ActiveCustomXMLParts, snapShotCXPName);

                // The new-style name is tried first and the legacy name only if no part matches; a
                // legacy part is read but not rewritten under the new name on this path.
                if (cxpSnap == null)
                    cxpSnap = GetCustomXmlPart(ActiveCustomXMLParts, snapShotCXPNameLegacy);
                if (cxpSnap != null)
                    snapQry = Xml2Query(cxpSnap.XML);
            }
            // The connection check applies to queries from both sources, so a stored snapshot
            // saved against a different connection returns null.
            if (snapQry != null && !ValidateQueryDataConnection(snapQry))
            {
                snapQry = null;
            }
            // Do not return queries using a different data connection
            return snapQry;
        }

        /// <summary>
        /// Get snapshot queries dictionary sorted by location
        /// </summary>
        /// <returns></returns>
        public Dictionary<Dataview.SnapshotLocation, List<Query>> GetSnapshotQueryList()
        {
            Dictionary<Dataview.SnapshotLocation, List<Query>> returnDict = new Dictionary<Dataview.SnapshotLocation, List<Query>>();
            // With no active parts, an empty dictionary is returned rather than null, so callers
            // can enumerate it directly.
            if (ActiveCustomXMLParts == null)
                return returnDict;

            foreach (CustomXMLPart cxp in ActiveCustomXMLParts)
            {
                if (cxp.SelectSingleNode("Atlas") != null)
                {
                    // The snapshot name comes from the output object's name attribute, which
                    // GetSnapshotQuery gives the prefix_Location_Name_Type form.
                    var nameNode = cxp.SelectSingleNode(string.Format("/{0}/{1}/{2}/{3}/@{4}", "Atlas", "Query", "Output", "OutputObject", "name"));
                    if (nameNode != null)
                    {
                        var nameStr = nameNode.NodeValue;
                        if (nameStr.StartsWith(SnapShotCXPPrefix))
                        {
                            var loadedQuery = Xml2Query(cxp.XML);

                            // Element 1 of the split is the location segment, which is correct
                            // only while the prefix itself has no underscore. Enum.Parse throws if
                            // that segment is not a SnapshotLocation member, and this stops the
                            // whole scan.
                            var location = nameStr.Split('_')[1];
                            var locationEnum = (Dataview.SnapshotLocation)Enum.Parse(typeof(Dataview.SnapshotLocation), location);

                            if (!returnDict.ContainsKey(locationEnum))
                                returnDict[locationEnum] = new List<Query>();

                            returnDict[locationEnum].Add(loadedQuery);
                        }
                    }
                }
            }

            return returnDict;
        }

        #region AddIn version specific methods

        protected List<DataSourceFieldValue> DrillDownCriteria(QueryType queryType, Report report, Reference reference, int row, int col, Query reportQuery)
        {
            List<DataSourceFieldValue> reply;
            // A negative row returns an empty list without touching the report. A query type not
            // listed in the switch also ends with an empty list.
            if (row >= 0)
            {
                List<DataSourceFieldValue> result = new List<DataSourceFieldValue>();

                switch (queryType)
                {
                    case QueryType.ReportList:
                        DrillDownCriteriaReportList(report, result, reference, row, reportQuery);
                        break;
                    case QueryType.ReportSummary:
                        DrillDownCriteriaReportSummary(report, result, reference, row, reportQuery);
                        break;
                    case QueryType.CrossTab:
                        DrillDownCriteriaGroup(report, reference, result);
                        // Order matters because DrillDownCriteriaReport skips any field name
                        // already present, so group and summary values override report-level
                        // values with the same name.
                        DrillDownCriteriaSummaryRecord(report, reference, result, row, reportQuery);
                        DrillDownCriteriaReport(report, result);
                        {
                            // Column-specific criteria are stored under the reference's string
                            // form plus _C and the column, so column 3 appends "_C3". They are
                            // added after the report-level values and are not deduplicated.
                            string columnReference = reference + "_C" + col;
                            if (report.DrillDownCriteria.ContainsKey(columnReference))
                            {
                                result.AddRange(report.DrillDownCriteria[columnReference]);
                            }
                        }
                        break;
                }

                // Every collected value is kept; validation only sets IsDrillDownFilter on each
                // one.
                reply = DrillDownValidateField(result, reportQuery);
            }
            else
                reply = new List<DataSourceFieldValue>();
            return reply;
        }

        /// <summary>
        /// Used to finalize the drilldown values, customer specific
        /// </summary>
        /// <param name="report"></param>
        /// <param name="reference"></param>
        /// <param name="values"></param>
        /// <param name="row"></param>
        /// <param name="reportQuery"></param>
        protected virtual void DrillDownCriteriaSummaryRecord(Report report, Reference reference, List<DataSourceFieldValue> values, int row, Query reportQuery) { }

        protected static List<DataSourceFieldValue> DrillDownValidateField(List<DataSourceFieldValue> drillDownColumns, Query reportQuery)
        {
            List<DataSourceFieldValue> result = new List<DataSourceFieldValue>();
            var rangeFields = reportQuery.GetRangeFields();
            // Each value is mutated in place and added to a new list in the same order, so the
            // input and output lists share the same objects.
            foreach (DataSourceFieldValue column in drillDownColumns)
            {
                bool isDynamicRange = true;

                // Double check if column name is of any range fields, if yes, don't drill down unless the datasource match
                bool isRangeColumn = false;
                // A value counts as a range column only when both its field name and its data
                // source key match one range field; a name match on another data source does not
                // count.
                foreach (FieldString fld in rangeFields)
                {
                    bool isRangeFieldName = column.FieldName.Equals(fld.Name);
                    bool isRangeDataSource = column.DataSourceKey.Equals(fld.DataSourceKey);
                    if (isRangeFieldName && isRangeDataSource) { isRangeColumn = true; break; }
                }
                if (!isRangeColumn)
                {
                    // A value that is not a range column is a filter only if it comes from the
                    // primary data source and is non-blank. For example, a blank primary value
                    // falls through to the column checks below.
                    var isPrimaryDataSource = column.DataSourceKey.Equals(reportQuery.PrimaryDataSource.Key);
                    var isBlank = string.IsNullOrEmpty(column.FieldValue);
                    if (!isPrimaryDataSource || isBlank) // Normally want primary data source columns, unless they are blank
                        isDynamicRange = false;
                }
                // if not dynamic, dig deeper in case Crosstab/Aggregate'd
                if (!isDynamicRange)
                {
                    // Only the first column whose first field has the same name decides the
                    // outcome, and a CrossTab setting other than None makes the value a filter.
                    foreach (Column getColumnDefinition in reportQuery.Columns)
                    {
                        if (getColumnDefinition.Fields.Count > 0 && getColumnDefinition.Fields[0].Name.Equals(column.FieldName))
                        {
                            isDynamicRange = (getColumnDefinition.CrossTab != Column.CrossTabColumnType.None);
                            break;
                        }
                    }
                }
                if (!isDynamicRange)
                {
                    // Reached when no column matched above or the matching column was not
                    // cross-tab. The first matching column's Group flag then decides.
                    foreach (Column getColumnDefinition in reportQuery.Columns)
                    {
                        if (getColumnDefinition.Fields.Count > 0 && getColumnDefinition.Fields[0].Name.Equals(column.FieldName))
                        {
                            // A grouped column is treated as a dynamic range
                            isDynamicRange = getColumnDefinition.Group;
                            break;
                        }
                    }
                }
                column.IsDrillDownFilter = isDynamicRange;
                result.Add(column);
            }
            return result;
        }

        private void DrillDownCriteriaReportSummary(Report report, List<DataSourceFieldValue> reply, Reference reference, int row, Query reportQuery)
        {
            // Criteria are collected from the most specific to the least specific: group prefixes
            // of the reference, then the overridable summary hook, then report-level values that
            // fill only missing field names.
            DrillDownCriteriaGroup(report, reference, reply);
            DrillDownCriteriaSummaryRecord(report, reference, reply, row, reportQuery);
            DrillDownCriteriaReport(report, reply);
        }

        private void DrillDownCriteriaReportList(Report report, List<DataSourceFieldValue> reply, Reference reference, int row, Query reportQuery)
        {
            // Report-level values are added first here. On the fallback path,
            // DrillDownCriteriaReportSummary calls DrillDownCriteriaReport again, but every field
            // name is already present, so nothing is added twice.
            DrillDownCriteriaReport(report, reply);
            List<DataSourceFieldValue> drillDownCriteria;

            DataSourceFieldValue fieldValue = null;
            string fieldName = null;
            // Row criteria are stored under the reference's string form plus _R and the row, so
            // row 5 appends "_R5". Only the first entry is checked for the RecId case.
            if (report.DrillDownCriteria.TryGetValue(reference + "_R" + row, out drillDownCriteria) && drillDownCriteria.Count > 0)
            {
                fieldValue = drillDownCriteria[0];
                fieldName = fieldValue.FieldName;
            }

            if (!String.IsNullOrEmpty(fieldName) && fieldName.Equals("RecId")) //Looking for values for a sale/transaction line
            {
                // This path changes the caller's reportQuery: all filters on its primary data
                // source are cleared and replaced by a single RecId range, and that state remains
                // after the method returns.
                string recIdSale = fieldValue.FieldValue; //Pass sales RecId to the Sales Line query
                // Run Sales Line Query
                reportQuery.PrimaryDataSource.ClearAllFilters();
                FieldString rangeFieldString = new FieldString(recIdSale, reportQuery.PrimaryDataSource, fieldName);
                reportQuery.PrimaryDataSource.RangeFields.Add(rangeFieldString.Key, rangeFieldString);

                QueryResult result = Client().QueryGet(reportQuery);
                // Values are added only when the RecId query returns exactly one row; zero or
                // several rows add nothing beyond the report-level criteria.
                if (result.Count() == 1)
                {
                    result.InitReader();
                    if (result.Read())
                    {
                        //Single row -> Map the values to a DataSource Dictionary,Needed to fed the field= "value" attributes in the report xml,
                        foreach (string key in result.FieldKeys)
                        {
                            var fieldOutputField = result.GetField(key);
                            var dataSource = reportQuery.GetDataSource(fieldOutputField.DataSourceKey);

                            // Only output fields defined on the matching data source are used, and
                            // numeric fields are skipped, so only text-like values become
                            // drill-down criteria.
                            if (dataSource.OutputFields.ContainsKey(fieldOutputField.Key))
                            {
                                if (!dataSource.OutputFields[fieldOutputField.Key].isNumeric())
                                    reply.Add(new DataSourceFieldValue(dataSource.Key, dataSource.OutputFields[fieldOutputField.Key].Name, result.GetStringValue(key)));
                            }
                        }
                    }
                }
            }
            else
            {

                DrillDownCriteriaReportSummary(report, reply, reference, row, reportQuery);
            }
        }

        private void DrillDownCriteriaReport(Report report, List<DataSourceFieldValue> result)
        {
            // The indexer is used instead of TryGetValue, so the report must have a "_" entry or
            // this lookup throws. Values are skipped by field name alone, even when the data
            // source differs.
            List<DataSourceFieldValue> reportCriteria = report.DrillDownCriteria["_"];
            foreach (DataSourceFieldValue field in reportCriteria)
            {
                if (result.Find(dsf => dsf.FieldName.Equals(field.FieldName)) == null)
                    result.Add(field);
            }
        }


        private void DrillDownCriteriaGroup(Report report, Reference reference, List<DataSourceFieldValue> result)
        {
            // Checks the reference's string form at every position from 0 to Length - 1 and
            // appends each matching list as it stands, without removing duplicates.
            for (int pos = 0; pos < reference.Length; pos++)
            {
                if (report.DrillDownCriteria.ContainsKey(reference.ToString(pos)))
                {
                    result.AddRange(report.DrillDownCriteria[reference.ToString(pos)]);
                }
            }
        }

        #endregion

        /**
         * Keep track of the last selected active pane for persistance 
         */
        public void SelectLastActivePane(AtlasUserControlBase inNewContent)
        {
            // The new control takes its active tab or pane from the control currently hosted. It
            // must therefore be called before the host's child is replaced. When the old and new
            // controls are of different kinds (design and runtime), nothing is copied.
            AtlasUserControlBaseDesign design = inNewContent as AtlasUserControlBaseDesign;
            if (design != null)
            {
                if (DesignerElementHost != null && DesignerElementHost.Child != null)
                {
                    AtlasUserControlBaseDesign lastActive = DesignerElementHost.Child as AtlasUserControlBaseDesign;
                    if (lastActive != null)
                    {// Set the last active tab to a new open one
                        design.SetActiveContentControlType(lastActive.GetActiveContentControlType());
                    }
                }
            }
            else
            {
                AtlasUserControlBaseRunTime rt = inNewContent as AtlasUserControlBaseRunTime;
                if (rt != null)
                {
                    if (DesignerElementHost != null && DesignerElementHost.Child != null)
                    {
                        AtlasUserControlBaseRunTime lastActive = DesignerElementHost.Child as AtlasUserControlBaseRunTime;
                        if (lastActive != null)
                            rt.ActivePaneIndex = lastActive.ActivePaneIndex;
                    }
                }
            }
        }

        public virtual void ShowAIControlProperties()
        {
            AtlasUserControlBaseControlProperties designProperties = NewAddInControlProperties();
            // The properties pane gets a fresh data source list each time it opens, so no earlier
            // list is reused.
            designProperties.DataSourceList = GenerateDataSources(false);
            ShowDesignerTaskPane(designProperties, false);
        }

        // Overridden in (Specific) AIBase in order to retrieve to query based on given cell object
        virtual protected Query GetQueryAtSelection()
        { return null; }

        // Overridden in (Specific) AIBase in order to retrieve list of queries based on selected cell objects
        virtual protected List<Query> GetQueriesAtSelection()
        {
            // The default returns zero or one query, wrapping the single-selection result. Callers
            // take the first entry, so an override that returns several should put the primary
            // query first.
            List<Query> queries = new List<Query>();

            Query singleQuery = GetQueryAtSelection();
            if (singleQuery != null)
                queries.Add(singleQuery);

            return queries;
        }

        public void ShowAtlasQueryDesigner(QueryType queryType)
        {
            // Returns without any message when no user is logged in.
            if (IsLoggedIn == false)
                return;

            try
            {
                bool isUploadAtlasQuery = queryType == QueryType.GetTableUpload
                                       || queryType == QueryType.MainTableUpload
                                       || queryType == QueryType.PieceTableUpload
                                       || queryType == QueryType.JournalUpload;

                // Upload types do not force Designer mode, so the upload cases below choose the
                // designer or runtime screen by the current Mode.
                if (Mode != Atlas40.AIBase.AddInMode.Designer && !isUploadAtlasQuery)
                {
                    Mode = AddInMode.Designer;
                }

                Query qry = GetQueriesAtSelection().FirstOrDefault();

                bool needMenu = true;
                // When the selected cell already holds a query of the requested type, the existing
                // pane is shown and refreshed instead of opening a new editor.
                if (qry != null && qry.QueryType == queryType) // Same query, and panel is visible or we need to bring it to focus
                {
                    if (!GetIsTaskPaneVisible(Ctp))
                        SetIsTaskPaneVisible(Ctp, true);
                    RefreshCtp();
                    needMenu = false;
                }
                if (needMenu)
                {

                    // Query types not listed here do nothing, and the method returns without a
                    // message.
                    switch (queryType)
                    {
                        case QueryType.Balance:
                            ShowBalanceFormula();
                            break;

                        case QueryType.HeadingText:
                            ShowTableFormula();
                            break;

                        case QueryType.Lookup:
                            ShowLookupDesign();
                            break;

                        case QueryType.ReportList:
                            ShowSimpleListReport(HostApplicationType);
                            break;

                        case QueryType.ReportSummary:
                            ShowSimpleSummaryReport(HostApplicationType);
                            break;

                        case QueryType.CrossTab:
                            ShowCrossTabReport(HostApplicationType);
                            break;

                        case QueryType.PivotTable:
                            ShowPivotTableReport(HostApplicationType);
                            break;

                        case QueryType.InMemoryData:
                            ShowCacheFormula();
                            break;
                        case QueryType.TopN:
                            ShowTopN();
                            break;
                        case QueryType.Label: // for data consisting of words
                            ShowLabelFormula();
                            break;
                        case QueryType.CalculatedValue:
                            ShowPropertyFormula();
                            break;

                        case QueryType.GetTableUpload:
                        case QueryType.MainTableUpload:
                        case QueryType.PieceTableUpload:
                            if (Mode == Atlas40.AIBase.AddInMode.Designer)
                            { ShowMainTableUpload(HostApplicationType, queryType); }
                            else
                            { ShowMainTableUploadRuntime(HostApplicationType, queryType); }
                            break;

                        case QueryType.JournalUpload:
                            if (Mode == Atlas40.AIBase.AddInMode.Designer)
                            { ShowJournalUpload(HostApplicationType); }
                            else
                            { ShowJournalUploadRuntime(HostApplicationType); }
                            break;

                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception from the pane code is logged and shown as a warning box titled
                // with the add-in version, so it never reaches the ribbon callback that called
                // this method.
                AtlasEventLog.Write(exc);
                MessageBox.Show(exc.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }


        #endregion
    }
}
