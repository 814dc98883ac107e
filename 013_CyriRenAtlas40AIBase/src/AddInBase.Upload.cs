/*
 * Opens the upload designer and runtime task panes, and carries out the upload of table, main
 * table and journal templates. Each Show method builds a user control and hands it delegates to
 * this class: runtime panes get UploadData as their main action, and designer panes get
 * SaveUploadQuery. It then displays the control in the task pane. UploadData saves the template in
 * the document and turns the query into QueryResult rows and TransactionLogs through
 * ResolveUploadTemplate. It then sends the rows to the service, merges the local messages into the
 * service logs and may write a return value back to a control. ShowUploadTransactionResult hands
 * the final logs to the active runtime pane and opens a log viewer when any log has an error or a
 * warning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using CyriRen.Atlas40.AIBase.Upload;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using TransactionLogHelper = CyriRen.Atlas40.AtlasCommonClient.BatchUpload.TransactionLogHelper;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using Exception = System.Exception;
using Query = CyriRen.Atlas40.AtlasCommon.Type.Query;

namespace CyriRen.Atlas40.AIBase
{
    /// <summary>
    /// Abstract base class for all Add-ins for all host applications
    /// </summary>
    public abstract partial class AddInBase : Microsoft.Office.Tools.AddInBase, IBatchAddIn
    {
        #region Presentation methods

        /// <summary>
        /// This popups the Main table upload template graphical user interface
        /// </summary>
        /// <param name="hostAppType">Type of host application</param>
        /// <param name="uploadQueryType">Type of query (table upload or main table upload)</param>
        protected void ShowMainTableUpload(HostAppType hostAppType, QueryType uploadQueryType)
        {
            // The wait cursor stays on until the end of the method. The catch handles every
            // Exception, so the reset to the arrow cursor below is reached whether or not building
            // the pane fails.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // This is the designer pane. Both its main action (Obc) and its in-document save
                // call SaveUploadQuery, so confirming here stores the template and uploads
                // nothing. Only Table templates found in the document are offered.
                AtlasUserControlBaseMainTableUploadDesigner MaintableUploadDesign = new AtlasUserControlBaseMainTableUploadDesigner(
                    CurrentAIState(hostAppType), uploadQueryType)
                {
                    Obc = SaveUploadQuery,
                    SaveInDocumentTemplate = SaveUploadQuery,
                    getXY = GetXYLocation,
                    RefList = BuildReferenceList,
                    RefEdit = RefEditSelection,
                    UserSettings = UserSettings,
                    InDocumentTemplates = GetTemplatesInDocument(UploadTypeInDocu.Table),
                    DataSourceList = GenerateDataSources(true),
                    DeleteInDocumentTemplate = DeleteTemplateInDocument
                };

                ShowDesignerTaskPane(MaintableUploadDesign, false);
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the pane is written to the event log and
                // shown as a warning, so it never reaches the caller.
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            Cursor.Current = Cursors.Arrow;
        }

        /// <summary>
        /// This popups the Main table upload template graphical user interface during runtime
        /// </summary>
        /// <param name="hostAppType">Type of host application</param>
        /// <param name="uploadQueryType">Type of query (table upload or main table upload)</param>
        protected void ShowMainTableUploadRuntime(HostAppType hostAppType, QueryType uploadQueryType)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // This is the runtime pane. Obc is the single-argument UploadData, so running the
                // pane uploads the data and then shows the transaction result, while
                // SaveInDocumentTemplate still only saves the template.
                AtlasUserControlBaseMainTableUploadRuntime mainTableUploadRuntime =
                    new AtlasUserControlBaseMainTableUploadRuntime(CurrentAIState(hostAppType), uploadQueryType)
                {
                    Obc = UploadData,
                    getXY = GetXYLocation,
                    RefList = BuildReferenceList,
                    RefEdit = RefEditSelection,
                    UserSettings = UserSettings,
                    InDocumentTemplates = GetTemplatesInDocument(UploadTypeInDocu.Table),
                    DataSourceList = GenerateDataSources(true),
                    DeleteInDocumentTemplate = DeleteTemplateInDocument,
                    SaveInDocumentTemplate = SaveUploadQuery
                };

                ShowDesignerTaskPane(mainTableUploadRuntime, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            Cursor.Current = Cursors.Arrow;
        }

        /// <summary>
        /// This popups the Journal upload template graphical user interface
        /// </summary>
        /// <param name="hostAppType">Type of host application</param>
        protected void ShowJournalUpload(HostAppType hostAppType)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The wiring matches the main table designer, except that the document is searched
                // for Journal templates and the constructor takes no query type.
                AtlasUserControlBaseJournalUpload journalUploadDesigner = new AtlasUserControlBaseJournalUpload(CurrentAIState(hostAppType))
                {
                    Obc = SaveUploadQuery,
                    SaveInDocumentTemplate = SaveUploadQuery,
                    getXY = GetXYLocation,
                    RefList = BuildReferenceList,
                    InDocumentTemplates = GetTemplatesInDocument(UploadTypeInDocu.Journal),
                    RefEdit = RefEditSelection,
                    UserSettings = UserSettings,
                    DataSourceList = GenerateDataSources(true),
                    DeleteInDocumentTemplate = DeleteTemplateInDocument
                };

                ShowDesignerTaskPane(journalUploadDesigner, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            Cursor.Current = Cursors.Arrow;
        }

        /// <summary>
        /// This popups the Journal upload template graphical user interface during runtime
        /// </summary>
        /// <param name="hostAppType">Type of host application</param>
        protected void ShowJournalUploadRuntime(HostAppType hostAppType)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // This journal runtime pane runs the upload through Obc and lists only Journal
                // templates from the document.
                AtlasUserControlBaseJournalUploadRuntime journalUploadRuntime = new AtlasUserControlBaseJournalUploadRuntime(CurrentAIState(hostAppType))
                {
                    InDocumentTemplates = GetTemplatesInDocument(UploadTypeInDocu.Journal),
                    Obc = UploadData,
                    getXY = GetXYLocation,
                    RefList = BuildReferenceList,
                    RefEdit = RefEditSelection,
                    UserSettings = UserSettings,
                    DataSourceList = GenerateDataSources(true),
                    DeleteInDocumentTemplate = DeleteTemplateInDocument,
                    SaveInDocumentTemplate = SaveUploadQuery
                };

                ShowDesignerTaskPane(journalUploadRuntime, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            Cursor.Current = Cursors.Arrow;
        }

        #endregion

        #region Backend methods

        /// <summary>
        /// Uploading table data or main table data to database.
        /// </summary>
        /// <param name="query">Query template</param>
        protected virtual void UploadData(Query query)
        {
            // Both lists start empty, so the overload always builds the rows and logs from the
            // template through ResolveUploadTemplate, and it saves the template into the document
            // first.
            List<TransactionLog> uploadLogs = new List<TransactionLog>();
            List<QueryResult> uploadDataSet = new List<QueryResult>();
            UploadData(query, uploadLogs, uploadDataSet, true);
            // The result is shown even when the upload failed, because the logs then carry the
            // errors to display.
            ShowUploadTransactionResult(uploadDataSet, uploadLogs);
        }

        /// <summary>
        /// Uploading table data or main table data to database.
        /// </summary>
        /// <param name="query">Query template</param>
        /// <param name="logList">List of transaction log</param>
        /// <param name="dataList">List of query results</param>
        /// <param name="isSaveTemplateInDocument">Save the template in visible document</param>
        public bool UploadData(Query query, List<TransactionLog> logList, List<QueryResult> dataList, bool isSaveTemplateInDocument)
        {
            // This stays true unless the query has no columns, resolving the template returns a
            // message, or any log ends up holding an error.
            bool uploadDataResult = true;

            #region Validation

            // A query without columns has nothing to upload and goes straight to the "No data to
            // upload" warning.
            if (query.Columns.Count > 0)
            {
                if (isSaveTemplateInDocument)
                {
                    #region save template in document

                    SaveTemplateInDocument(query);

                    #endregion
                }

                string message = null;

                // When the caller already supplies rows, resolution is skipped and the given rows
                // and logs are sent as they are. Only an empty list makes this method build the
                // rows here.
                if (dataList.Count <= 0)
                {
                    message = ResolveUploadTemplate(query, dataList, logList);
                }

                // A non-null message means resolution stopped early. The message is shown to the
                // user and the service is not called.
                if (message != null)
                {
                    uploadDataResult = false;
                    MessageBox.Show(message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    bool hasErrorMessage = false;

                    // Logs built during resolution may already hold errors, for example from the
                    // mandatory column checks. A single error is enough to skip the service call.
                    foreach (TransactionLog log in logList)
                    {
                        if (log.ErrorMessages.Count > 0)
                        {
                            hasErrorMessage = true;
                            uploadDataResult = false;
                            break;
                        }
                    }

                    if (!hasErrorMessage)
                    {
                        // The current timeout is kept so the finally block can restore it, even if
                        // the service call throws.
                        TimeSpan timeout = Client(true).Instance.InnerChannel.OperationTimeout;
                        try
                        {
                            // TimeSpan(1, 0, 0, 0) is one day, so a long upload is not cut off by
                            // the usual operation timeout.
                            Client(true).Instance.InnerChannel.OperationTimeout = new TimeSpan(1, 0, 0, 0);

                            // The service logs are copied into a new list because logList is
                            // cleared and refilled from them below.
                            List<TransactionLog> serviceLogList = new List<TransactionLog>(Client(true).UploadData(dataList));
                            // Every local message is added to every service log. For example, if a
                            // header log holds a warning under key 2 and a line log holds one
                            // under key 5, each service log receives both keys. Messages are keyed
                            // by the integer used when they were recorded during resolution.
                            foreach (TransactionLog defaultLog in logList)
                            {
                                #region merge default log with service log

                                foreach (KeyValuePair<int, List<string>> fieldMsg in defaultLog.WarningMessages)
                                {
                                    foreach (TransactionLog serviceLog in serviceLogList)
                                    {
                                        serviceLog.AddWarningMessage(fieldMsg.Key, fieldMsg.Value);
                                    }
                                }

                                foreach (KeyValuePair<int, List<string>> fieldMsg in defaultLog.ErrorMessages)
                                {
                                    foreach (TransactionLog serviceLog in serviceLogList)
                                    {
                                        serviceLog.AddErrorMessage(fieldMsg.Key, fieldMsg.Value);
                                    }
                                }

                                #endregion
                            }

                            // From here on, logList holds only the service logs, which now also
                            // carry the merged local messages.
                            logList.Clear();
                            logList.AddRange(serviceLogList);
                        }
                        finally
                        {
                            Client(true).Instance.InnerChannel.OperationTimeout = timeout;
                        }
                    }
                }
            }
            else
            {
                uploadDataResult = false;
                MessageBox.Show("No data to upload", AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            #endregion

            // After the upload, any log that holds errors fails the result.
            foreach (TransactionLog log in logList)
            {
                if (log.ErrorMessages.Count > 0)
                {
                    uploadDataResult = false;
                    break;
                }
            }

            // Only an upload with no error in any log goes on to write back a return value.
            if (uploadDataResult)
            {
                ///////////////////////
                //Post Upload Process//
                ///////////////////////
                string controlName;

                // The ReturnField attribute names the control that receives a value read from the
                // logs. A missing or empty name skips this step.
                if (query.Attributes.TryGetValue(AtlasQueryAttributeName.ReturnField, out controlName))
                {
                    if (!string.IsNullOrEmpty(controlName))
                    {
                        string returnFieldVal = TransactionLogHelper.GetReturnFieldValue(logList, query);
                        try
                        {
                            // Exceptions thrown while writing the control are swallowed, so a
                            // failure here leaves the result true. The base SetControlValue does
                            // nothing, so the value only lands somewhere when a derived add-in
                            // overrides it.
                            SetControlValue(controlName, returnFieldVal);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            return uploadDataResult;
        }

        /// <summary>
        /// Upload generic Query (Table upload, Main table upload, Journal upload)
        /// Perform validate queries before upload the template.
        /// </summary>
        /// <param name="query">Query template</param>
        /// <param name="dataList">List of query results</param>
        /// <param name="logList">List of transaction log</param>
        private string ResolveUploadTemplate(Query query, List<QueryResult> dataList, List<TransactionLog> logList)
        {
            List<string> queryRefs;
            // References in the query are resolved first and range filters without a value are
            // dropped, before any data is read.
            ResolveQueryReference(query, out queryRefs);
             
            RemoveEmptyFilters(query);

            List<Query> queryList = new List<Query>();

            // A journal upload becomes two queries. The first is a header query built from the
            // journal header data source and header columns, and it is processed first. The second
            // is the original query, relabelled as the line query.
            if (query.QueryType == QueryType.JournalUpload)
            {
                #region Add Main Table Upload Definition For Journal Upload

                // QueryType is JournalUpload

                Query dataQuery = new QueryImpl();
                // Only the connection name is carried into a new DataConnection for the header
                // query.
                dataQuery.DataConnection = new DataConnection { Name = query.DataConnection.Name };
                dataQuery.QueryType = query.QueryType;
                dataQuery.AddDataSource(query.JournalHeaderDataSource);
                dataQuery.Columns = query.JournalHeaderColumns;

                // Only the attributes listed here are carried over to the header query, and each
                // only when the original query has it.
                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.UploadcheckLedger))
                {
                    dataQuery.Attributes[AtlasQueryAttributeName.UploadcheckLedger] = query.Attributes[AtlasQueryAttributeName.UploadcheckLedger];
                }

                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.CompanyName))
                {
                    dataQuery.Attributes[AtlasQueryAttributeName.CompanyName] = query.Attributes[AtlasQueryAttributeName.CompanyName];
                }

                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.TemplateName))
                {
                    dataQuery.Attributes[AtlasQueryAttributeName.TemplateName] = query.Attributes[AtlasQueryAttributeName.TemplateName];
                }

                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.UploadDocDateField))
                {
                    dataQuery.Attributes[AtlasQueryAttributeName.UploadDocDateField] = query.Attributes[AtlasQueryAttributeName.UploadDocDateField];
                }

                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.ReturnField))
                {
                    dataQuery.Attributes[AtlasQueryAttributeName.ReturnField] = query.Attributes[AtlasQueryAttributeName.ReturnField];
                }

                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.SqlAccountForReverseExport))
                {
                    dataQuery.Attributes[AtlasQueryAttributeName.SqlAccountForReverseExport] = query.Attributes[AtlasQueryAttributeName.SqlAccountForReverseExport];
                }

                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.SqlAccountForReverseExportSource))
                {
                    dataQuery.Attributes[AtlasQueryAttributeName.SqlAccountForReverseExportSource] = query.Attributes[AtlasQueryAttributeName.SqlAccountForReverseExportSource];
                }

                queryList.Add(dataQuery);
                // This changes the caller's query object, so after the call its QueryType reads
                // JournalUpload_Line rather than JournalUpload.
                query.QueryType = QueryType.JournalUpload_Line;

                #endregion
            }

            queryList.Add(query);

            string message = null;

            // The loop stops after the first query that yields a message. For a journal, a failing
            // header means the lines are never processed.
            for (int queryIdx = 0; queryIdx < queryList.Count && message == null; queryIdx++)
            {
                // Each query gets its own log, so a successful journal upload adds one log for the
                // header and then one for the lines.
                TransactionLog log = new TransactionLog();
                Query defQuery = queryList[queryIdx];

                UploadDataConsolidation.RemoveEmptyColumns(defQuery);

                List<string> fieldTypes = new List<string>();
                List<List<string>> fieldValueList = new List<List<string>>();

                message = UploadDataConsolidation.ExtractFieldTypesAndResolveFilter(defQuery, fieldTypes, fieldValueList, this);

                // On this path the log holding the error is not added to logList. The message
                // itself is returned, and UploadData shows it.
                if (!string.IsNullOrEmpty(message))
                {
                    log.AddErrorMessage(0, message);
                }
                else
                {
                    // Its result replaces message, so a non-null return skips the remaining steps
                    // for this query and also ends the loop.
                    message = UploadDataConsolidation.PopulateAdditionalData(fieldValueList, query);

                    List<List<object>> valueTypeArray = new List<List<object>>(); // value store as their own type

                    if (message == null)
                    {
                        #region ProcessMultiColumns

                        if (defQuery.hasMultiColumn())
                        {
                            UploadDataConsolidation.ProcessMultiColumns(defQuery, fieldValueList, fieldTypes);
                        }
                        #endregion

                        // Empty rows and rows missing a mandatory value are removed here. What was
                        // removed is recorded in the log, not in message, so processing continues.
                        UploadDataConsolidation.RemoveEmptyRowsAndEmptyMandatoryColumn(fieldValueList, fieldTypes, defQuery, log);

                        #region ProcessIncrementalColumns
                        message = UploadDataConsolidation.ProcessIncrementalColumns(fieldValueList, defQuery);
                        #endregion

                        if (message == null)
                        {
                            #region PopulateInterfaceField from table data

                            // Only the first field of each column is used, both for type
                            // conversion and as the key of the uploaded value.
                            List<FieldOutputField> toPopFields = new List<FieldOutputField>();
                            foreach (Column col in defQuery.Columns)
                            {
                                toPopFields.Add(col.Fields[0]);
                            }

                            // This fills valueTypeArray with one list of typed values per column,
                            // in the same order as defQuery.Columns.
                            message = UploadDataConsolidation.ConvertToValueTypes(
                                query.DataConnection.Name, fieldTypes, fieldValueList, valueTypeArray, toPopFields, log);

                            #endregion
                        }

                        if (message == null)
                        {
                            #region Upload Data

                            QueryResult qrow = new QueryResultImpl(defQuery);

                            // valueTypeArray is indexed by column and then by row, and the row
                            // count is taken from the first column. For example, 2 columns with 3
                            // rows give three Next calls, each adding two values keyed by each
                            // column's first field. This needs at least one column and lists of
                            // equal length.
                            for (int rowIdx = 0; rowIdx < valueTypeArray[0].Count; rowIdx++)
                            {
                                qrow.Next();

                                int colIdx = 0;
                                foreach (Column col in defQuery.Columns)
                                {
                                    qrow.Add(col.Fields[0].Key, valueTypeArray[colIdx][rowIdx]);
                                    ++colIdx;
                                }
                            }

                            #region fill the additional query with some field if the related attribute is selected
                            // For a journal, the header rows enter dataList before the line rows,
                            // in the same order as the queries.
                            dataList.Add(qrow);

                            if (query.Attributes.ContainsKey(AtlasQueryAttributeName.UploadcheckLedger))
                            {
                                bool.Parse(query.Attributes[AtlasQueryAttributeName.UploadcheckLedger]);
                            }

                            // The log is added only once its rows are in dataList, so logList and
                            // dataList stay in step.
                            logList.Add(log);
                            #endregion
                            #endregion
                        }

                        if (message == null)
                        {
                            // Validation runs over every row collected so far. For a journal, the
                            // second pass therefore checks the header and the lines together.
                            message = UploadDataConsolidation.ValidateUploadTemplate(dataList);
                        }
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// Remove filter that has no value
        /// </summary>
        /// <param name="query">query contains DataSources</param>
        private static void RemoveEmptyFilters(Query query)
        {
            // A null query is left alone.
            if (query != null)
            {
                // The data sources are copied into a new list, so the journal header source can be
                // included without changing query.DataSources.
                List<DataSource> dsList = new List<DataSource>(query.DataSources);
                if (query.JournalHeaderDataSource != null)
                {
                    dsList.Add(query.JournalHeaderDataSource);
                }

                foreach (DataSource ds in dsList)
                {
                    if (ds.RangeFields != null)
                    {
                        List<string> keyToBeremove = new List<string>();

                        // A field is removed when its value is null or its text is empty. A value
                        // of 0 gives "0" and is kept, and null entries are skipped. Keys are
                        // collected first and removed afterwards, so RangeFields is not changed
                        // while it is being enumerated.
                        foreach (Field fld in ds.RangeFields.Values)
                        {
                            if (fld != null)
                            {
                                if (string.IsNullOrEmpty((fld.Value ?? String.Empty).ToString()))
                                {
                                    keyToBeremove.Add(fld.Key);
                                }
                            }
                        }

                        foreach (string key in keyToBeremove)
                        {
                            ds.RangeFields.Remove(key);
                        }
                    }
                }

                List<string> listAliasToBeRemoved = new List<string>();
                // CleanDataSource fills the list with aliases to drop, and the query then removes
                // those data sources.
                query.PrimaryDataSource.CleanDataSource(listAliasToBeRemoved);
                query.RemoveDataSources(listAliasToBeRemoved);
            }
        }

        // the function is maintained for update the SetControlValue for diff addins
        protected virtual void SetControlValue(string controlName, string value)
        {

        }

        /// <summary>
        /// Reading query uploaded result and transaction log
        /// </summary>
        /// <param name="dataList">List of query results</param>
        /// <param name="logList">List of transaction log</param>
        private void ShowUploadTransactionResult(List<QueryResult> dataList, List<TransactionLog> logList)
        {
            // dataUpdated records whether the active pane has already received the logs. The
            // viewer gets the inverse of it as its third argument.
            bool dataUpdated = false;

            // Only a runtime upload pane is handed the logs. With any other active control, the
            // viewer is the only place the results appear.
            if (_aucActive is IAtlasUserControlUploadRuntime)
            {
                dataUpdated = true;
                ((IAtlasUserControlUploadRuntime)_aucActive).UploadTransactionUpdated(logList);
            }

            bool hasError = false, hasWarning = false;

            foreach (TransactionLog log in logList)
            {
                // The loop stops at the first log with an error or a warning, since one such log
                // is enough to open the viewer.
                hasError |= log.ErrorMessages.Count > 0;
                hasWarning |= log.WarningMessages.Count > 0;

                if (hasError || hasWarning)
                {
                    break;
                }
            }

            // When no log has an error or a warning, nothing is shown.
            if (hasError || hasWarning)
            {
                TransactionLogViewer viewer = new TransactionLogViewer(logList, dataList, !dataUpdated);
                viewer.Show();
            }
        }

        #endregion
    }
}
