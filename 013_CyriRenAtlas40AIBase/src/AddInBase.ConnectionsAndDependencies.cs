using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.AIBase
{
    public abstract partial class AddInBase : Microsoft.Office.Tools.AddInBase, IBatchAddIn
    {
        #region Connections

        /// <summary>
        /// Gathers every connection name the file's formulas and reports use and shows them next to
        /// the connections the server offers. A name used by both formulas and reports appears
        /// twice in the referenced list, because only the report half is de-duplicated.
        /// </summary>
        public void DataConnectionsShow()
        {
            List<string> dataConnectionsNameReferenced = DataConnectionsReferencedFormulas();
            dataConnectionsNameReferenced.AddRange(DataConnectionsReferencedReports());
            var wnd = new DataConnectionsView()
                          {
                              ConnectionsReferenced = dataConnectionsNameReferenced,
                              ConnectionsAvailable = Client(true).DataConnections()
                          };
            wnd.ShowDialog();
        }

        /// <summary>
        /// Get data connections referenced by the reports
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> DataConnectionsReferencedReports()
        {
            // Keeps the first spelling seen for each name. The parallel lower-cased list makes the
            // duplicate check case-insensitive, so "Sales" and "SALES" collapse to "Sales" if that
            // spelling came first.
            var dataConnectionsNameReferenced = new List<string>();
            var dataConnectionsNameToLower = new List<string>();
            // An empty group name means every part that has an OutputObject node, not just one
            // refresh group.
            foreach (var query in ReportQuerys(string.Empty))
                if (!dataConnectionsNameToLower.Contains(query.DataConnection.Name.ToLower()))
                {
                    dataConnectionsNameReferenced.Add(query.DataConnection.Name);
                    dataConnectionsNameToLower.Add(query.DataConnection.Name.ToLower());
                }
            return dataConnectionsNameReferenced;
        }

        /// <summary>
        /// Returns how many report queries were rewritten. The old name is matched
        /// case-insensitively; the new name is stored exactly as passed.
        /// </summary>
        public int DataConnectionNameReplaceAllReport(string currentConnectionName, string replaceWithConnectionName)
        {
            var totalReportCount = 0;
            var queriesWithDataConnection = ReportWithDataConnection(currentConnectionName);
            foreach (var query in queriesWithDataConnection)
            {
                // A new DataConnection object replaces the old one, so any other settings on the
                // previous connection object are not carried over.
                query.DataConnection = new DataConnection {Name = replaceWithConnectionName};
                // Writes the changed query back into the part that belongs to the query's report
                // control.
                UpdateCustomXmlParts(ActiveCustomXMLParts, query, query.Report);
                totalReportCount++;
            }
            return totalReportCount;
        }


        /// <summary>
        /// Replace connection name on XML parts
        /// </summary>
        /// <param name="currentConnectionName"></param>
        /// <param name="replaceWithConnectionName"></param>
        /// <returns></returns>
        public int DataConnectionNameReplaceAllXMLPart(string currentConnectionName, string replaceWithConnectionName)
        {
            int totalXmlPartCount = 0;
            // Each matching part is parsed once here to filter it and again below to edit it.
            // Changes made to one part do not affect the others.
            var customXmlPartsWithDataConnection = XmlPartWithDataConnection(currentConnectionName);
            foreach (var customXmlPartWithDataConnection in customXmlPartsWithDataConnection)
            {
                var query = Xml2Query(customXmlPartWithDataConnection.XML);
                query.DataConnection = new DataConnection { Name = replaceWithConnectionName };
                // The part is found through the last output object of the query. A part with no
                // output objects would make Last() throw.
                UpdateCustomXmlParts(ActiveCustomXMLParts, query, query.OutputObjects.Last());
                totalXmlPartCount++;
            }
            return totalXmlPartCount;
        }

        protected List<Query> ReportDataConnections(string dataConnectionName)
        {
            // Compares lower-cased names. A query whose DataConnection or its Name is null throws
            // here.
            return ReportQuerys(string.Empty).Where(query => query.DataConnection.Name.ToLower().Equals(dataConnectionName.ToLower())).ToList();
        }

        protected List<Query> ReportWithDataConnection(string dataConnectionName)
        {
            return ReportQuerys(string.Empty).Where(query => query.DataConnection.Name.ToLower().Equals(dataConnectionName.ToLower())).ToList();
        }

        protected List<CustomXMLPart> XmlPartWithDataConnection(string dataConnectionName)
        {
            // Every part is parsed in full to read its connection name, so cost grows with the
            // number of parts.
            return XMLParts(string.Empty).Where(xmlPart => Xml2Query(xmlPart.XML).DataConnection.Name.ToLower().Equals(dataConnectionName.ToLower())).ToList();
        }
        #endregion

        #region Report refresh
        /// <summary>
        /// Refreshes all queries in the currently actvie document
        /// </summary>
        public virtual void ReportRefreshAll()
        {
            // Any failure stops the whole refresh. Reports already refreshed stay refreshed, the
            // error is logged, and the user sees a message box.
            try
            {
                ReportRefresh(string.Empty);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("ReportRefreshAll() failed: " + ex.Message, ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Refreshes queries within a named group.
        /// </summary>
        /// <param name="refreshGroupName"></param>
        /// <returns></returns>
        private void ReportRefresh(string refreshGroupName)
        {
            // The queries are built once, so the renames made inside the loop change these
            // objects, not the XML parts. Those are changed only by DataConnectionNameReplaceAll.
            var reportQueries = ReportQuerys(refreshGroupName);

            // The replace-all callback is created on the first refreshable query and then reused.
            // The select callback is created again for each query, so it points at the query
            // being validated.
            DataConnectionSelectUpdate dataConnectionSelectUpdate = null;
            DataConnectionReplaceAll dataConnectionReplaceAll = null;


            //Code actually refreshing the reports goes here
            foreach (var query in reportQueries)
            {
                //skiping all file link types. because they are not refershable from 
                //server and cached, XXXMemo control must be used for refresh.
                if (query.QueryType == QueryType.FileLinkCall || query.QueryType == QueryType.ClientFileLinkCall 
                    || query.QueryType == QueryType.FileLinkList || query.QueryType == QueryType.ClientFileLinkList
                    || query.QueryType == QueryType.FileLinkDownload)
                {
                    continue;
                }

                // The name is read before validation. A rename made through a callback does not
                // change the value passed for this query.
                var dataConnectionName = query.DataConnection.Name;

                // callback for when the data connection changes
                if (dataConnectionSelectUpdate == null)
                {
                    // A local function captures the loop variable. Each foreach iteration gets its
                    // own variable, so this holds the current query only.
                    void dataConnSelUpd(string connectionName)
                    {
                        query.DataConnection.Name = connectionName;
                    }
                    dataConnectionSelectUpdate = new DataConnectionSelectUpdate(dataConnSelUpd);
                }

                var dataConnectionSelectUpdateChange = dataConnectionSelectUpdate;
                dataConnectionSelectUpdate = null;

                // Renames the connection on every query in this refresh batch whose name matches
                // exactly (case-sensitive). It then hands the rename on so it can also be stored
                // in the document.
                void dataConnReplAll(string oldName, string newName)
                {
                    reportQueries.Where(q => q != null && q.DataConnection != null && !string.IsNullOrEmpty(q.DataConnection.Name) && q.DataConnection.Name.Equals(oldName)).ToList().ForEach(
                        q =>
                        {
                            q.DataConnection.Name = newName;
                        });
                    DataConnectionNameReplaceAll(oldName, newName);
                }
                if (dataConnectionReplaceAll == null)
                {
                    dataConnectionReplaceAll = new DataConnectionReplaceAll(dataConnReplAll);
                }


                // Refreshes only when validation returns true; otherwise the query is skipped
                // silently and the loop goes on.
                var res = ValidateDataConnection(dataConnectionName, dataConnectionSelectUpdateChange, dataConnectionReplaceAll);

                if (res)
                {
                    RefreshReport(query);
                }

            }
        }

        private IEnumerable<Query> ReportQuerys(string refreshGroupName)
        {
            // Returns a materialized list, so the parts are parsed only once per call.
            return XMLParts(refreshGroupName).Select(customXmlPart => Xml2Query(customXmlPart.XML)).ToList();
        }

        private IEnumerable<CustomXMLPart> XMLParts(string refreshGroupName)
        {
            List<CustomXMLPart> listReports = new List<CustomXMLPart>();
            // With no active parts the result is an empty list, not null.
            if (ActiveCustomXMLParts != null)
            {
                foreach (CustomXMLPart customXmlPart in ActiveCustomXMLParts)
                {
                    if (refreshGroupName.Length == 0)
                    {
                        if (
                            customXmlPart.SelectSingleNode(
                                string.Format(@"/{0}/{1}/{2}/{3}", "Atlas", "Query", "Output", "OutputObject")) != null)
                        {
                            listReports.Add(customXmlPart);
                        }
                    }
                    else if (
                        customXmlPart.SelectSingleNode(
                            string.Format(@"/{0}/{1}/{2}/{3}[@{4}='{5}']", "Atlas", "Query", "Output", "OutputObject",
                                          "refreshGroup", refreshGroupName)) != null)
                    {
                        listReports.Add(customXmlPart);
                    }
                    
                }
            }
            return listReports;
        }
        #endregion

        #region CustomerXmlParts

        /// <summary>
        /// Stores the query in the part for controlId, or adds a new part if there is none. Either
        /// way, controlId is first added to the query's output objects, so the saved XML always
        /// names the control. Returns null only when query is null.
        /// </summary>
        protected CustomXMLPart UpdateCustomXmlParts(CustomXMLParts customXmlParts, Query query, string controlId)
        {
            if (query == null) return null;

            CustomXMLPart customXmlPart = GetCustomXmlPart(customXmlParts, controlId);

            try
            {
                if (!query.OutputObjects.Contains(controlId))
                {
                    query.OutputObjects.Add(controlId);
                }
                if (customXmlPart != null)
                {
                    XmlDocument doc = Query2XmlDoc(query);
                    // Only the Query subtree is replaced. Any sibling nodes under the Atlas root
                    // in the existing part are kept.
                    XmlElement queryNodeElement = doc.SelectSingleNode(string.Format(@"/{0}/{1}", "Atlas", "Query")) as XmlElement;
                    // Replaces the query in the customXmlPart with the new query definition
                    customXmlPart.DocumentElement.ReplaceChildSubtree(queryNodeElement.OuterXml, // new child content
                                                                      customXmlPart.SelectSingleNode(
                                                                          string.Format(@"/{0}/{1}", "Atlas", "Query")));
                }
                else
                {
                    // A new part is created from the whole query XML and added to the collection
                    // that was passed in, which may not be the active one.
                    customXmlPart = customXmlParts.Add(Query2Xml(query));
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so callers see exactly the same
                // exception.
                throw;
            }

            return customXmlPart;
        }
        #endregion

        #region CustomXmlPartCache  -> No long used
        /// <summary>
        /// REMOVE CustomXmlPartCache as this no longer works in Workbooks in O2007, and is not a problem in O2010
        /// </summary>
        /// <param name="controlId"></param>
        [Obsolete("This function is obsolete because we are no longer caching CXPs")]
        protected void RemoveCustomXmlPartFromCache(string controlId)
        {
        }
        #endregion

        #region Report insertion
        protected void RefreshControl(CustomXMLPart customXmlPart)
        {
            Query query = Xml2Query(customXmlPart.XML);
            RefreshControl(query);
        }

        /// <summary>
        /// Query types not listed here, including the file-link types, do nothing.
        /// </summary>
        private void RefreshControl(Query query)
        {
            switch (query.QueryType)
            {
                case QueryType.Report:
                case QueryType.ReportAggregate:
                case QueryType.ReportSummary:
                case QueryType.ReportSummaryAggregate:
                    InsertReport(query);
                    break;
                case QueryType.Balance:
                    InsertBalanceFormula(query);
                    break;
                case QueryType.Table:
                    InsertTableFormula(query);
                    break;
                case QueryType.TopN:
                    InsertTopNFormula(query);
                    break;
                case QueryType.Label:
                case QueryType.SosLabel:
                    InsertLabelFormula(query);
                    break;
                case QueryType.Lookup:
                    InsertLookupFormula(query);
                    break;
                case QueryType.Block:
                    InsertCacheFormula(query);
                    break;
            }
        }

        /// <summary>
        /// Returns the output column number that the matching column had in the last run, or -1 if
        /// the column was not in that run. Ids are compared with Equals.
        /// </summary>
        protected static int ColumnLastRun(Column column, Query queryLastRun)
        {
            int columnIndex = -1;
            foreach (var c2 in queryLastRun.Columns)
            {
                if (c2.Id.Equals(column.Id))
                {
                    columnIndex = c2.OutputColumnNo;
                    break;
                }
            }
            return columnIndex;
        }
        #endregion

        public virtual void cancelCTP()
        {
            // Hides the pane first, then clears the active control, then redraws the pane.
            SetIsTaskPaneVisible(Ctp, false);
            _aucActive = null;
            RefreshCtp();
        }

        public virtual NameValueNodeClass BuildReferenceList()
        {
            return null;
        }

        /// <summary>
        /// Resolves Range References
        /// This override is used when ClientUtility.ResolveQueryReference is called from the AddInBase
        /// Implicitly calls FieldNameToLabel
        /// </summary>
        /// <param name="query"></param>
        /// <param name="referenceErrors"></param>
        /// <returns></returns>
        public bool ResolveQueryReference(Query query, out List<string> referenceErrors)
        {
            // Attribute references are resolved even when range references failed. The return
            // value reflects the range step only.
            bool valuesFound = ResolveRangeReference(query, out referenceErrors);

            ResolveAttributeReference(query);
            return valuesFound;
        }

        /// <summary>
        /// Resolves Range References
        /// This override is used when ClientUtility.ResolveQueryReference is called from the AddInBase
        /// Implicitly calls FieldNameToLabel
        /// </summary>
        /// <param name="query"></param>
        /// <param name="referenceErrors"></param>
        /// <returns></returns>
        public bool ResolveRangeReference(Query query, out List<string> referenceErrors)
        {
            List<FieldString> fieldsReferenceErrors;
            // Field names are turned into labels through the server client while references are
            // resolved.
            bool valuesFound = ClientUtility.ResolveRangeReference(query, false, out fieldsReferenceErrors, Client(true).FieldNameToLabel);
            referenceErrors = new List<string>();
            string errorLabel = AtlasLabelResource.GetLabel("@LBL320");
            // Each error line reads "name label : message", using the field name when there is no
            // Label attribute. "%1" in the message is replaced by the field name.
            referenceErrors = fieldsReferenceErrors.Select(field => string.Format("{0} {1} : {2}", field.Name, field.Attributes.ContainsKey("Label") ? field.Attributes["Label"] : field.Name, errorLabel.Replace("%1", field.Name))).ToList();
            return valuesFound;
        }

        public void ResolveAttributeReference(Query query)
        {
            ClientUtility.ResolveAttributeReference(query, false);
        }
        
        /// <summary>
        /// Get a control value (first value in case of multiple )
        /// </summary>
        /// <param name="name">[Name of Control] or [Name of Control.Attribute]</param>
        /// <returns>value of the control</returns>
        public string GetControlValue(string name)
        {
            return GetControlValue(name, true);
        }


        /// <summary>
        /// Get a control value (first value in case of multiple )
        /// </summary>
        /// <param name="name">[Name of Control] or [Name of Control.Attribute]</param>
        /// <param name="isFormatted"></param>
        /// <returns>value of the control</returns>
        public string GetControlValue(string name, bool isFormatted)
        {
            // Joins the values with commas and no spaces; for example {"A","B"} gives "A,B". An
            // empty array gives "" and null gives null, so callers can tell "no values" from
            // "nothing found".
            object[] values = GetControlValues(name, isFormatted);
            string retVal = string.Empty;
            if (values != null)
            {
                var sb = new StringBuilder();

                foreach (var value in values)
                {
                    sb.AppendFormat(",{0}", value);
                }
                retVal = sb.ToString();
                if (retVal.Length > 0) retVal = retVal.Substring(1);
            }
            else
            {
                retVal = null;
            }
            return retVal;
        }
        /// <summary>
        /// GetControlValues
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isFormatted"></param>
        /// <returns>Values for the control with name "name" formatted according to the Atlas rules for value coercion</returns>
        public string[] GetControlValues(string name, bool isFormatted)
        {
            // Splits on every dot. Only the first two pieces are used, so "C.a.b" looks up
            // attribute "a" on control "C".
            var values = name.Split('.');
            return GetControlValues(values[0], (values.Length > 1 ? values[1] : null), isFormatted);
        }

        /// <summary>
        /// GetControlValues
        /// </summary>
        /// <param name="controlName"></param>
        /// <param name="attribute"></param>
        /// <param name="isFormatted"></param>
        /// <returns>Values for the control with name "name" formatted according to the Atlas rules for value coercion</returns>
        public virtual string[] GetControlValues(string controlName, string attribute, bool isFormatted)
        {
            return null;
        }

        /// <summary>
        /// GetControlValues
        /// </summary>
        /// <param name="controlName"></param>
        /// <param name="attribute"></param>
        /// <param name="isFormatted"></param>
        /// <param name="isResolveSelection"></param>
        /// <returns>Values for the control with name "controlName" formatted according to the Atlas rules for value coercion-
        /// Values could be value(s) resolved from selection</returns>
        public string[] GetControlValues(string controlName, string attribute, bool isFormatted, bool isResolveSelection)
        {
            // Returns null, not an empty array, when no step found a value. An attribute lookup
            // never falls back to the selection search.
            List<string> results = new List<string>();

            //- if attribute specified calls Abstract function GetControlValues(controlName, attribute, isFormatted)
            //- else If Resolve Selection
            //    - Determines Query(Report) at Selection.
            //    - If (Query(Report)) at Selection not null
            //      -First if there is a column by that Name in the column collection at selection (which is the definition of a row
            //      - else if there is a field range by that Name in the selected query
            //      - else if the control Id is DataAreaId then default to the DataAreaId defined in the Query as selected
            //- else (If Resolve selection has produced no values or isResolveSelection is False)
            //    - Call Abstract function GetControlValues
            //- Return Values as string[] 
            bool hasValues = false;
            if (!string.IsNullOrEmpty(attribute))
            {
                var attributeValues = GetControlValues(controlName, attribute, isFormatted);
                if (attributeValues != null)
                {
                    results.AddRange(attributeValues);
                    hasValues = true;
                }
            }
            //added this to get refresh working on subqueries
            else 
            {
                //refresh does not work because fields like gla not found because report at selection 
                //null selection is made on blank space .
                if (isResolveSelection)
                {
                    // Only the first query at the selection is used. When the selection is on
                    // blank space there is none, and the plain control lookup below is used.
                    var query = GetQueriesAtSelection().FirstOrDefault();
                    if (query != null)
                    {
                        //Searches Column at Row 0 that's name = controlName
                        if (!hasValues)
                        {
                            //GetReportValuesAtSelection will throw error if tries to retrieve columns on subqueries
                            var colums = GetReportRowValuesAtSelection(query);
                            // If a row has the same field name more than once, the last value
                            // wins.
                            string result = colums.Where(entry => entry.FieldName.Equals(controlName)).Select(entry => entry.FieldValue).ToList().LastOrDefault();
                            if (result != null)
                            {
                                results.Add(result);
                                hasValues = true;
                            }
                        }
                        //Searches Field with name = controlName
                        if (!hasValues)
                        {
                            var fields = query.GetRangeFields();
                            // Every range field with that name is returned. A null value becomes
                            // an empty string, so a matching field always counts as found.
                            var results2 = fields.Where(f => f.Name.Equals(controlName)).Select(f => ((f.Value ?? string.Empty).ToString())).ToList();
                            results.AddRange(results2);
                            hasValues = results2.Any();
                        }
                        //Searches for Field DataAreaId if controldName = "DataAreaId"
                        if (!hasValues && (StringComparer.InvariantCultureIgnoreCase.Equals(controlName, "DataAreaId")))
                        {
                            results.Add(query.DataAreaId);
                            hasValues = true;
                        }
                    }
                }
                if (!hasValues)
                {
                    // Calls the overload that splits on a dot. A control name that contains a dot
                    // is therefore split again.
                    var results2 = GetControlValues(controlName, isFormatted);
                    if (results2 != null)
                    {
                        results.AddRange(results2);
                        hasValues = true;
                    }
                }
            }
            if (!hasValues) return null;
            return results.ToArray();
        }

        protected virtual List<DataSourceFieldValue> GetReportRowValuesAtSelection(Query query)
        {
            // Empty function in abstract class
            return new List<DataSourceFieldValue>();
        }

        /// <summary>
        /// RetrieveReferenceValues
        /// </summary>
        /// <param name="controlName">Name to look for values by</param>
        /// <param name="attributeName">Attribute to look for values by</param>
        /// <param name="isResolveSelection"></param>
        /// <param name="resolvedValue">(out) name of control/document property dependency available by</param>
        /// <returns>indicates success of operation</returns>
        public bool RetrieveReferenceValues(string controlName, string attributeName, bool isResolveSelection, out string resolvedValue)
        {
            bool retVal = true;
            resolvedValue = string.Empty;
            // The check matches "Document" anywhere in the name and is case-sensitive. Document
            // properties are looked up by attribute name only.
            if (controlName.Contains("Document"))
            {
                try
                {
                    var documentProperties = GetDocumentProperties();
                    if (documentProperties.ContainsKey(attributeName))
                    {
                        resolvedValue = documentProperties[attributeName];
                    }
                    else retVal = false;
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(ex);
                    retVal = false;
                }
            }
            else
            {
                string[] values = GetControlValues(controlName, attributeName, true, isResolveSelection);
                if (values != null && values.Length > 0)
                {
                    var sb = new StringBuilder();
                    foreach (var value in values)
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            sb.AppendFormat(",{0}", value);
                        }
                    }
                    // Empty values are dropped before joining. If every value was empty, the
                    // result is "" but the method still returns true.
                    resolvedValue = sb.Length > 1 ? sb.ToString().Substring(1) : sb.ToString();
                }
                else retVal = false;
            }
            return retVal;
        }

        public static bool IsDocumentPropertyReference(string value)
        {
            // Throws on an empty string. The form must be exactly Document.X, with or without a
            // leading "=".
            if (value[0] == '=') value = value.Substring(1);
            var values = value.Split('.');
            if (values.Length != 2) return false;
            if (values[0].Equals("Document"))
            {
                return true;
            }
            return false;
        }

        protected virtual Dictionary<string, string> GetDocumentProperties()
        {
            //Abstract function in base class to be overridden in addins
            Dictionary<string, string> documentProperties = new Dictionary<string, string>();
            return documentProperties;
        }

        #region Dependencies

        /// <summary>
        /// returns correct comparator for controlName strings
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public bool CompareDependencyNodes(object value1, object value2)
        {
            string controlName1 = (string)value1;
            string controlName2 = (string)value2;
            // This comparer is given to every dependency graph, so control names match without
            // regard to case, using the current culture.
            return controlName1.Equals(controlName2, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Main sub for renaming dependent controls. refactored.
        /// </summary>
        /// <param name="oldTitle"></param>
        /// <param name="newName"></param>
        /// <param name="cxps"></param>
        protected void RenameDependents(string oldTitle, string newName, Microsoft.Office.Core.CustomXMLParts cxps)
        {
            List<string> dependents = BuildDependencyList(oldTitle);
            foreach (string controlName in dependents)
            {
                Microsoft.Office.Core.CustomXMLPart customXmlPart = GetCustomXMLPartFromControl(controlName);
                if (customXmlPart != null)
                {
                    bool refresh = false;
                    Query query = Xml2Query(customXmlPart.XML);
                    foreach (DataSource ds in query.DataSources)
                    {
                        IEnumerable<FieldString> fields = ds.RangeFields.Values.Cast<FieldString>();

                        foreach (FieldString field in fields)
                        {
                       
                            if (field.Attributes.ContainsKey("RefersTo"))
                            {
                                string refersTo = field.Attributes["RefersTo"];
                                // Skips the first character (the "=") and compares the control
                                // part of a RefersTo such as "=Old.Attr" case-sensitively.
                                if (refersTo.Substring(1).Split('.')[0].Equals(oldTitle))
                                {
                                    // Only the control part is replaced; the attribute part is
                                    // kept as it is.
                                    field.Attributes["RefersTo"] = refersTo.Substring(0, 1) + newName +
                                                                   refersTo.Substring(1 + oldTitle.Length);
                                    refresh = true;
                                }
                            }
                        }
                    }
                    if (refresh)
                    {
                        UpdateCustomXmlParts(cxps, query, controlName);
                    }
                }
            }
        }

        /// <summary>
        /// gets and sets _activeDocument which is the active window, and subsequently, which set of dependencies to grab
        /// </summary>
        public int ActiveDocumentId
        {
            get
            {
                return _activeDocument;
            }
            set
            {
                _activeDocument = value;
                // Each document id gets its own graph, created on first use, so switching windows
                // keeps each graph separate.
                if (!_dependencyTree.ContainsKey(_activeDocument))
                {
                    _dependencyTree[_activeDocument] = new DirectedAcyclicGraph<string>(CompareDependencyNodes);
                }
                _activeDependencyTree = _dependencyTree[_activeDocument];
            }
        }

        public DirectedAcyclicGraph<string> DependencyTree
        {
            get
            {
                // Null until ActiveDocumentId has been set at least once. Methods that use the
                // tree without checking will throw before that.
                if (_activeDependencyTree != null)
                {
                    return _activeDependencyTree;
                }
                return null;
            }
        }

        public void SetActiveDocument(int documentId)
        {
            ActiveDocumentId = documentId;
        }

        /// <summary>
        /// WHere Parent = referenced by, Child = refers to
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="childId"></param>
        private void AddCalculationDependency(string parentId, string childId)
        {
            // Both nodes are added before the edge, so an edge never points at a missing node.
            if (!DependencyTree.Contains(parentId))
            {
                DependencyTree.AddNode(parentId);
            }

            if (!DependencyTree.Contains(childId))
            {
                DependencyTree.AddNode(childId);
            }

            DependencyTree.AddDirectedEdge(parentId, childId);
        }

        /// <summary>
        /// Builds the list of controls that would need refreshing if the selected node were to change
        /// </summary>
        /// <param name="selectedNode"></param>
        /// <returns></returns>
        public List<string> BuildDependencyList(string selectedNode)
        {
            List<string> retList = new List<string>();
            if ((selectedNode != null) && (DependencyTree != null))
            {
                // Returns direct children only, not the whole chain of dependents. An unknown node
                // gives an empty list.
                var node = DependencyTree.Nodes.FindByValue(selectedNode, CompareDependencyNodes);
                if (node != null)
                {
                    if (node.Children != null)
                    {
                        foreach (DAGNode<string> n in node.Children)
                        {
                            retList.Add(n.Value);
                        }
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Builds a dependency list of all controls and what depends on them.
        /// </summary>
        /// <param name="namedControls"></param>
        /// <returns></returns>
        public void BuildDependencyTree(List<string> namedControls)
        {
            // Clears only the active document's graph; the graphs of other documents stay as they
            // are.
            DependencyTree.Clear(); // always recreate it.

            // intentially only fill in the dependency graph with the "used/referenced-by" nodes because
            // refreshing the "referenced-by" gets the one it refers to.
            // ** so you only want to lookup the calcs and the ranges. in that order. don't use the df => property
            foreach (string controlName in namedControls)
            {
                if (DependencyTree.Nodes.FindByValue(controlName, CompareDependencyNodes) == null)
                {
                    DependencyTree.AddNode(controlName);
                }
                // ** big assumption here is that these were referenced.
                // IF nodes refer to calc. controlNameIndex is the parent for the calc
                // Implicit assumption in following code: each named control is linked to a part that exists (query), hidden in some structure
                var customXmlPart = GetCustomXmlPart(ActiveCustomXMLParts, controlName);
                if (customXmlPart != null)
                {
                    Query q = Xml2Query(customXmlPart.XML);
                    if (q.Attributes.ContainsKey(AtlasQueryAttributeName.Calculation))
                    {
                        string calc = q.Attributes[AtlasQueryAttributeName.Calculation];
                        bool isCalc = calc.StartsWith("=");
                        if (isCalc)
                        {
                            // The rest of the calculation after "=" is used as a whole control
                            // name. A "=Ctl.Attr" calculation keeps the ".Attr" part here.
                            string referringControlName = calc.Substring(1); // removes _equal_
                            // Self-references are skipped so that a control never depends on
                            // itself.
                            if (!referringControlName.Equals(controlName))
                            {
                                AddCalculationDependency(referringControlName, controlName);
                            }
                        }
                    }

                    foreach (var ds in q.DataSources)
                    {
                        foreach (var field in ds.RangeFields.Values)
                        {
                            string refersTo = string.Empty;
                            if (field.Attributes.ContainsKey("RefersTo"))
                            {
                                refersTo = field.Attributes["RefersTo"];
                            }
                            if (refersTo.StartsWith("="))
                            {
                                string referringControlName = refersTo.Substring(1).Split('.')[0];
                                if (!referringControlName.Equals(controlName))
                                {
                                    AddCalculationDependency(referringControlName, controlName);
                                }
                            }
                        }

                        // The check sits inside the data-source loop, so this edge is added once
                        // for each data source. Whether duplicate edges matter depends on
                        // AddDirectedEdge.
                        if (q.Attributes.ContainsKey(AtlasQueryAttributeName.ConditionField) && q.Attributes[AtlasQueryAttributeName.ConditionField] != string.Empty)
                        {
                            string refersTo = string.Empty;
                            refersTo = q.Attributes[AtlasQueryAttributeName.ConditionField];
                            if (refersTo.StartsWith("="))
                            {
                                string referringControlName = refersTo.Substring(1).Split('.')[0];
                                if (!referringControlName.Equals(controlName))
                                {
                                    AddCalculationDependency(referringControlName, controlName);
                                }
                            }
                        }

                        // what if ds is not sql server?
                        // then it's not a range.. it's probably a calc or a refers to
                        // which is already dealt with

                        if (ds.DataSourceType == DataSourceType.Range)
                        {
                            // this is the source
                            string refName = ds.Name;
                            // Range data sources add an edge from the source name even when it
                            // equals the control's own name.
                            AddCalculationDependency(refName, controlName);
                        }

                    }



                }

            }
        }

        #endregion Dependencies

        #region Miscellaneous

        public static string getAtlasCustomXmlPartName(CustomXMLPart customXmlPart)
        {
            string retVal = null;
            XmlDocument doc = new XmlDocument();
            // No resolver is set, so external entities or DTDs in the part's XML are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(customXmlPart.XML);
            XmlNode outputObjectNode =
                doc.SelectSingleNode(string.Format(@"/{0}/{1}/{2}/{3}", "Atlas", "Query", "Output", "OutputObject"));
            if (outputObjectNode != null)
            {
                // Throws if the OutputObject node has no name attribute.
                retVal = outputObjectNode.Attributes[@"name"].InnerText;
            }
            return retVal;
        }
        #endregion Miscellaneous
    }
}
