/*
 * Carries Atlas query results into Dynamics AX through the Business Connector and builds AX Query
 * objects from Atlas data source models. The insert path reads each result row and inserts the
 * primary data source record and its child records, in either order. It keeps one list of
 * AxaptaRecord per data source key, with positions lined up to row indexes, so children can take
 * defaults from parents and records can be disposed per row. The update path loads the existing
 * primary rows once, matches each incoming row on its unique fields, reselects the match by RecId
 * for update and writes the fields; the delete paths select rows and remove each one by RecId.
 * Per-record TTS calls go through Begin, Commit and Abort, which act only when atomicTransaction
 * is false, and errors go to the TransactionLog under the row index. GetQuery and its helpers turn
 * ranges, output fields, child joins and dimension fields into AX datasource calls, and they
 * change the passed DataSource models as they go.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator;
using AfsIds = CyriRen.Atlas40.AtlasCommon.AxConstants.AxFieldAttributeName;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary
{
    /// <summary>
    /// Contains the calls to perform task across Ax and Atlas
    /// </summary>
    static class AxaptaOperations
    {
        /// <summary>
        /// Join and fetch mode integers for the dimension view datasources: INNER_JOIN when a
        /// dimension value is filtered, OUTER_JOIN when it is only shown or unfiltered,
        /// NO_EXISTS_JOIN when the filter value is empty, and ONE_TO_ONE as the fetch mode in every
        /// case.
        /// </summary>
        private const int INNER_JOIN = 0;
        private const int OUTER_JOIN = 1;
        private const int NO_EXISTS_JOIN = 3;
        private const int ONE_TO_ONE = 0;
        /// <summary>
        /// Logged by UpdateRecord when the primary data source has no unique field, because
        /// incoming rows are matched to existing records only through those fields.
        /// </summary>
        private const string UNIQUE_FIELD_REQUIRED = "At least one unique field is required.";
        /// <summary>
        /// Warning format used by UpdateRecord for a field that the AOT marks as not editable; {0}
        /// is the field name, and the field keeps its stored value.
        /// </summary>
        private const string WRITING_TO_READONLY_FIELD_WARNING = "Attempting to write to a readonly field ({0}).";

        internal const string MANDATORY_FIELD_ERROR_MSG = "{0} is a mandatory field." ;
        
        /// <summary>
        /// Extended data type name whose fields stay updatable in UpdateRecord even when their AOT
        /// AllowEdit is false.
        /// </summary>
        private const string INVENT_DIM_ID_EXTENDED_DATA_TYPE = "InventDimId";

        /// <summary>
        /// Logged by UpdateField just before it rethrows; {0} is the field label (empty when there
        /// is none) and {1} is the field name.
        /// </summary>
        private const string UPDATE_FIELD_ERROR_MSG = "Error updating field {0}({1})";
        
        /// <summary>
        /// Inserts a record in system.
        /// </summary>
        /// <param name="axapta">
        /// A <see cref="Axapta"/> Microsoft.Dynamics.BusinessConnectorNet.Axapta;
        /// </param>
        /// <param name="data">
        /// A <see cref="IQueryResult"/> IQueryResult to be inserted
        /// </param>
        /// <param name="log">
        /// A <see cref="TransactionLog"/> TransactionLog in which all errors will be recorded
        /// </param>
        /// <param name="atomicTransaction">
        /// A <see cref="Boolean"/> Set to <c>True</c> to use TTSBegin,TTSCommit and TTSAbort
        /// </param>
        /// <returns>
        /// A <see cref="Dictionary<<System.String>,<List<AxaptaRecord>>>"/>
        /// </returns>
        internal static Dictionary<string, List<AxaptaRecord>> InsertRecord(Axapta axapta, IQueryResult data, TransactionLog log, bool atomicTransaction)
        {
            // One list per data source key; position i holds the record made for row i, or null
            // when that data source was skipped for that row.
            var recordsInserted = new Dictionary<string, List<AxaptaRecord>>();
            // Null or empty data returns the empty dictionary without any AX call.
            if (data != null && data.Count() > 0)
            {
                var q = data.Query;

                var disableValidation = false;

                if (q.Attributes.ContainsKey(AtlasQueryAttributeName.IGNORE_VALIDATION))
                {
                    // bool.Parse throws on any text other than true or false; this happens before
                    // the try block, so the exception reaches the caller unlogged.
                    disableValidation = bool.Parse(q.Attributes[AtlasQueryAttributeName.IGNORE_VALIDATION]);
                }

                try
                {
                    // Recursive insert not needed as linked dss have their own queries
                    // However insertchildrenfirst has to be implemented
                    var insertChildRecordsFirst = false;
                    // When true, each row's child data sources are inserted before the primary
                    // record, so the primary can take default values from the children just
                    // inserted.
                    if (q.Attributes.ContainsKey(AtlasQueryAttributeName.INSERT_CHILD_RECORD_FIRST))
                    {
                        insertChildRecordsFirst = bool.Parse(q.Attributes[AtlasQueryAttributeName.INSERT_CHILD_RECORD_FIRST]);
                    }

                    var ignoreRecordIfExists = false;
                    // Passed only to child inserts: a child whose unique fields match an existing
                    // record reuses that record instead of inserting a new one.
                    if (q.Attributes.ContainsKey(AtlasQueryAttributeName.IGNORE_RECORD_IF_EXISTS))
                    {
                        ignoreRecordIfExists = bool.Parse(q.Attributes[AtlasQueryAttributeName.IGNORE_RECORD_IF_EXISTS]);
                    }

                    var primaryDataSource = q.PrimaryDataSource;
                    // Individual-query requests skip the per-row disposal in the finally block
                    // below, so their records stay live in the returned dictionary.
                    var isIndividualRequest = (q.QueryType == QueryType.IndividualQueryRun);
                    data.InitReader();
                    // Each row adds at most one record per data source; an exception from any row
                    // leaves the loop through the outer catch, so later rows are not processed.
                    while (data.Read())
                    {
                        try
                        {
                            if (!insertChildRecordsFirst)
                            {
                                // Primary insert with no parent: no parent defaults, no existence
                                // check and a plain Insert call.
                                InsertRecord(axapta, data, log, atomicTransaction, disableValidation, primaryDataSource, recordsInserted, false, null, false, false);
                            }

                            //Inserting child records
                            InsertChildRecords(axapta, data, log, atomicTransaction, disableValidation, primaryDataSource, recordsInserted, insertChildRecordsFirst, ignoreRecordIfExists);


                            if (insertChildRecordsFirst)
                            {
                                // Children-first mode: the primary goes in last with
                                // parentDataSource null, which makes the private overload take
                                // defaults from the child records already stored for this row.
                                InsertRecord(axapta,
                                             data,
                                             log,
                                             atomicTransaction,
                                             disableValidation,
                                             primaryDataSource,
                                             recordsInserted,
                                             true,
                                             null,
                                             false, false);
                            }
                        }
                        finally
                        {
                            // Disposes this row's record in every list once the row is done; the
                            // disposed objects stay in their list slots, so later indexes still
                            // line up with rows.
                            if(!isIndividualRequest)
                            {
                                foreach (string key in recordsInserted.Keys)
                                {
                                    var list = recordsInserted[key];
                                    // The bounds check covers lists that got no entry for this row
                                    // because an exception cut the row short.
                                    if(data.Index < list.Count)
                                    {
                                        var record = list[data.Index];
                                        if (record != null)
                                        {
                                            record.Dispose();    
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The error is logged under the index of the row being read when the exception
                    // escaped, and the loop ends.
                    log.AddErrorMessage(data.Index, exception.ToString());
                    Abort(axapta, atomicTransaction);
                }
            }
            return recordsInserted;
        }


        /// <summary>
        /// Inserts one data source for the current row and always appends exactly one entry, the
        /// record or null, to that data source's list, so list position equals row index. A child
        /// (parent given) is inserted only if at least one of its output fields has a non-null,
        /// non-empty value in the row; the primary is always attempted. Example: child fields A and
        /// B both empty in row 2 give null at position 2 of the child's list.
        /// </summary>
        private static void InsertRecord(Axapta axapta, IQueryResult data, TransactionLog log, bool atomicTransaction, bool disableValidation, DataSource datasource, Dictionary<string, List<AxaptaRecord>> recordsInserted, bool insertChildRecordsFirst, DataSource parentDataSource, bool ignoreIfRecordExist, bool doInsert)
        {
            // The current data source does not contain any value .. thus skipping it
            bool validInsert = false;

            if (parentDataSource != null)
            {
                foreach (string key in datasource.OutputFields.Keys)
                {
                    if (data.FieldKeys.Contains(key))
                    {
                        object value = data.GetValue(key);
                        // Any non-null value other than the empty string counts, so a numeric zero
                        // still marks the child as present.
                        if (value != null && !value.Equals(string.Empty))
                        {
                            validInsert = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                validInsert = true;
            }

            AxaptaRecord record = null;

            if (validInsert)
            {
                // Parents-first mode: the parent's record for this row is already at
                // recordsInserted[parent][data.Index], so its values can seed the child's defaults
                // before the insert.
                if(parentDataSource != null && !insertChildRecordsFirst)
                {
                    UploadUtility.ResolveDefaultFromParentValues(axapta, datasource, parentDataSource, recordsInserted[parentDataSource.Key][data.Index], data, false);
                }
                else if(parentDataSource == null)
                {
                    // Children-first mode for the primary: this row's children are already stored,
                    // so their values feed the primary's defaults.
                    if(insertChildRecordsFirst)
                    {
                        UploadUtility.ResolveDefaultFromChildValues(axapta, datasource, recordsInserted, data, false);
                    }
                }

                // May return an existing record instead of a new one when ignoreIfRecordExist
                // finds a match, and returns the unsaved record when validation logged errors.
                record = InsertRecord(axapta, data, log, datasource, disableValidation, atomicTransaction, ignoreIfRecordExist, doInsert);
            }


            List<AxaptaRecord> records = null;

            // The list is created on the first row that reaches this data source.
            if (recordsInserted.ContainsKey(datasource.Key))
            {
                records = recordsInserted[datasource.Key];
            }

            else
            {
                records = new List<AxaptaRecord>();
                recordsInserted.Add(datasource.Key, records);
            }

            records.Add(record);
        }


        /// <summary>
        /// Inserts every direct child data source of parentDataSource for the current row, in the
        /// order of ChildDataSources.Values; grandchildren are not visited from here. The query's
        /// INSERT_RECORD_WITHOUT_VALIDATION attribute becomes the doInsert flag, so child inserts
        /// use DoInsert when it is true.
        /// </summary>
        private static void InsertChildRecords(Axapta axapta, IQueryResult data, TransactionLog log, bool atomicTransaction, bool disableValidation, DataSource parentDataSource, Dictionary<string, List<AxaptaRecord>> recordsInserted, bool insertChildRecordsFirst, bool ignoreIfRecordExist)
        {
            bool recordInsertWithoutValidation = false;
            if (data.Query.Attributes.ContainsKey(AtlasQueryAttributeName.INSERT_RECORD_WITHOUT_VALIDATION))
            {
                recordInsertWithoutValidation = bool.Parse(data.Query.Attributes[AtlasQueryAttributeName.INSERT_RECORD_WITHOUT_VALIDATION]);
            }

            foreach (DataSource childDataSource in parentDataSource.ChildDataSources.Values)
            {
                InsertRecord(axapta,
                    data,
                    log,
                    atomicTransaction,
                    disableValidation,
                    childDataSource,
                    recordsInserted,
                    insertChildRecordsFirst,
                    parentDataSource,
                    ignoreIfRecordExist,
                    recordInsertWithoutValidation);
            }
        }

        /// <summary>
        /// Creates, fills, validates and inserts one record of dataSource from the current row, or
        /// returns an existing match when ignoreIfRecordExist is set. The per-record transaction
        /// opens before the fields are set and is committed or aborted here. A record is returned
        /// on every path that creates one, even when the insert was refused because of logged
        /// errors.
        /// </summary>
        private static AxaptaRecord InsertRecord(Axapta axapta, IQueryResult data, TransactionLog log, DataSource dataSource, bool disableValidation, bool atomicTransaction, bool ignoreIfRecordExist, bool doInsert )
        {
            AxaptaRecord record = null;
            if (ignoreIfRecordExist)
            {
                // Builds a throwaway query over this data source with one range for each output
                // field flagged UniqueField, taking the values from the row.
                Query q = new QueryImpl();
                q.QueryType = QueryType.QueryRunBased;
                q.AddDataSource(dataSource);

                // The data source's own ranges are cleared because the same DataSource object
                // serves as the lookup query's primary; they are cleared again afterwards, so
                // ranges it carried before are not restored.
                dataSource.RangeFields.Clear();

                foreach (FieldOutputField field in dataSource.OutputFields.Values)
                {
                    bool uniqueField = false;
                    if (field.Attributes.ContainsKey("UniqueField"))
                    {
                        uniqueField = bool.Parse(field.Attributes["UniqueField"]);
                    }

                    if (uniqueField)
                    {
                        // A missing value becomes an empty range value, which AddRanges turns into
                        // !>0. Example: a unique field that is null in the row gives the range !>0
                        // on that field.
                        FieldString rangeField = new FieldString(data.GetStringValue(field.Key) ?? string.Empty, dataSource, field.Name);
                        rangeField.Id = field.Id;
                        dataSource.RangeFields.Add(field.Key, rangeField);
                    }
                }

                // GetQuery also adds a RecId output field to this data source if it has none,
                // because it is the query's primary.
                using (AxaptaObject oQuery = GetQuery(axapta, q, q.PrimaryDataSource, false))
                {
                    using (AxaptaObject queryRun = axapta.CreateAxaptaObject("QueryRun", oQuery))                    
                    {
                        // Only the first matching record is taken.
                        if ((bool)queryRun.Call("Next"))
                        {
                            record = (AxaptaRecord)queryRun.Call("get", q.PrimaryDataSource.Id);
                        }
                    }
                }
                dataSource.RangeFields.Clear();
            }

            if (record == null)
            {
                // The per-record transaction begins before the record is made; the outcome below
                // ends it with Commit or Abort, and if UpdateField throws, the caller's catch runs
                // Abort.
                Begin(axapta, atomicTransaction);
                record = axapta.CreateAxaptaRecord(dataSource.Name);
                // InitValue applies the table's initial values before the row values overwrite
                // them.
                record.InitValue();
                // Dimension fields are set together by Dimension.UpdateDimensions after the plain
                // fields, not one field at a time.
                var dimFields = ServerUtility.ExtractDimensionFields(axapta, dataSource, dataSource.OutputFields.Values.Cast<Field>().ToList());

                foreach (var key in dataSource.OutputFields.Keys)
                {
                    // Only fields that are both configured on the data source and present in the
                    // row are written; other fields keep their InitValue defaults.
                    if (data.FieldKeys.Contains(key) && !dimFields.Contains(dataSource.OutputFields[key]))
                    {
                        UpdateField(axapta, data, key, record, atomicTransaction, log);
                    }
                }
                
                if (dimFields.Count > 0)
                {
                    AotGenerator.Dimension.UpdateDimensions(axapta, record, data, dataSource, dimFields, log);
                }

                // Record validation runs first; the query-level validation runs only if the record
                // check logged no error for this row.
                if (!disableValidation)
                {
                    UploadUtility.PerformValidation(axapta, record, data, log);

                    // Validate with query
                    if (!log.ContainsError(data.Index))
                    {
                        UploadUtility.PerformValidation(data, log);
                    }
                }

                // Any error logged for this row index blocks the insert, including errors logged
                // by earlier data sources of the same row.
                if (!log.ContainsError(data.Index))
                {
                    try
                    {
                        // DoInsert skips the table's overridden insert logic in AX; Insert runs
                        // it.
                        if(doInsert)
                        {
                            record.DoInsert();
                        }
                        else
                        {
                            record.Insert();
                        }

                        Commit(axapta, atomicTransaction);
                        // Counted only after the insert call has returned.
                        log.InsertedRecords++;
                    }
                    catch (XppException xppException)
                    {
                        if (atomicTransaction)
                        {
                            axapta.TTSBegin();
                        }

                        log.AddErrorMessage(data.Index, xppException.ToString());
                        Abort(axapta, atomicTransaction);
                    }
                }
                else
                {
                    // Validation failed: the transaction is aborted, and the record that was not
                    // inserted is still returned and stored.
                    Abort(axapta, atomicTransaction);
                }
                
            }

            return record;
        }

        /// <summary>
        /// Writes one row value into the AX record field by its id, normalising it first. Nulls
        /// become a type default, number sequence and method call fields are resolved through AX,
        /// Time values become integers, and empty values of numeric types become zero. Any
        /// normalised value is written back into the row. Failures are logged with the field label
        /// and rethrown, so the caller stops processing the row.
        /// </summary>
        private static void UpdateField(Axapta axapta, IQueryResult data, string key, AxaptaRecord record, bool atomicTransaction, TransactionLog log)
        {
            FieldOutputField outputField = data.GetField(key);

            try
            {
                bool fieldValueChanged = false;

                object value = data.GetValue(key);
                if (value == null)
                {
                    if (!string.IsNullOrEmpty(outputField.Type))
                    {
                        if (outputField.Type.Equals("Date") || outputField.Type.Equals("DateTime"))
                        {
                            // A null Date or DateTime becomes 1900-01-01; other nulls become the
                            // empty string, which the type checks further down may turn into zero.
                            value = new DateTime(1900, 1, 1);
                        }
                        else
                        {
                            value = string.Empty;
                        }
                    }
                    else
                    {
                        value = string.Empty;
                    }
                    fieldValueChanged = true;
                }
                else
                {
                    // Number sequences are drawn only outside atomic mode: the incoming value is
                    // passed as text to the generator and replaced by the number it returns.
                    if (!atomicTransaction && outputField.Attributes.ContainsKey("NumberSequence"))
                    {
                        if (bool.Parse(outputField.Attributes["NumberSequence"]))
                        {
                            try
                            {
                                // AX 2012 uses a separate generator call.
                                if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                                {
                                    value = UploadUtility.GenerateNumberSequenceAx2012(axapta, value.ToString());
                                }
                                else
                                {
                                    value = UploadUtility.GenerateNumberSequence(axapta, value.ToString());
                                }

                            }
                            catch (Exception numSeqEx)
                            {
                                // The wrapped exception names the field and the original value, so
                                // the log shows which field failed.
                                throw new Exception(string.Format(UploadUtility.STR_NUMBER_SEQUENCE_ERROR, numSeqEx.Message, outputField.Name, value.ToString()), numSeqEx);
                            }
                        }

                        // Marked as changed even when the attribute is false, so the value is
                        // written back unchanged.
                        fieldValueChanged = true;
                    }
                    else if (outputField.Attributes.ContainsKey("MethodCall"))
                    {
                        if (bool.Parse(outputField.Attributes["MethodCall"]))
                        {
                            // Calls the static method named by the value on the table named by
                            // DsName, and keeps the result as text.
                            value = axapta.CallStaticRecordMethod(outputField.DsName, value.ToString()).ToString();
                        }
                        fieldValueChanged = true;
                    }
                }


                // A non-empty Time value is cast to Time and stored as its int value; if the value
                // is of another type the cast throws, and the catch logs it.
                if (outputField.Type != null && outputField.Type.Equals("Time") && !value.Equals(string.Empty))
                {
                    value = (int) ((Time) value);
                    fieldValueChanged = true;
                }

                // Example: a null Integer field became empty above and ends up as 0 here, while a
                // null String field stays empty.
                if (value.Equals(string.Empty))
                {
                    string fieldType = outputField.Type;
                    if (fieldType.Equals("Enum") || fieldType.Equals("Integer") || fieldType.Equals("Int64"))
                    {
                        value = 0;
                        fieldValueChanged = true;
                    }
                    else if (fieldType.Equals("Real"))
                    {
                        value = 0.00;
                        fieldValueChanged = true;
                    }
                    else if (fieldType.Equals("Time"))
                    {
                        value = 0;
                        fieldValueChanged = true;
                    }
                }

                if(fieldValueChanged)
                {
                    // Writes the normalised value back into the row, so later reads of this key
                    // from data return the value that was sent to AX.
                    data.Add(key, value);
                }

                // set_Field addresses the field by number, so outputField.Id must hold the AX
                // field id.
                record.set_Field(outputField.Id, value);
                // When MethodName is set, that instance method of the record is called with no
                // arguments after the value is set.
                if (outputField.Attributes.ContainsKey("MethodName") && !string.IsNullOrEmpty(outputField.Attributes["MethodName"]))
                {
                    record.Call(outputField.Attributes["MethodName"]);
                }
            }
            catch (Exception)
            {
                string label = string.Empty;
                if (outputField.Label != null)
                {
                    label = outputField.Label;
                }
                log.AddErrorMessage(data.Index, string.Format(UPDATE_FIELD_ERROR_MSG, label, outputField.Name));
                throw;
            }
        }

        /// <summary>
        /// Updates a record in system.
        /// </summary>
        /// <param name="axapta">
        /// A <see cref="Axapta"/> Microsoft.Dynamics.BusinessConnectorNet.Axapta;
        /// </param>
        /// <param name="data">
        /// A <see cref="IQueryResult"/> IQueryResult to be inserted
        /// </param>
        /// <param name="log">
        /// A <see cref="TransactionLog"/> TransactionLog in which all errors will be recorded
        /// </param>
        /// <param name="insertRecord">
        /// A <see cref="Boolean"/> Set to <c>True</c> to insert data not found in system
        /// </param>
        /// <param name="atomicTransaction">
        /// A <see cref="Boolean"/> Set to <c>True</c> to use TTSBegin,TTSCommit and TTSAbort
        /// </param>
        internal static void UpdateRecord(Axapta axapta, IQueryResult data, TransactionLog log, bool insertRecord, bool atomicTransaction, bool isSingleQueryRequest)
        {
            // Holds the child records inserted in children-first mode, indexed by row as on the
            // insert path, so the finally block can dispose them row by row.
            Dictionary<string, List<AxaptaRecord>> recordsToBeFreed = new Dictionary<string, List<AxaptaRecord>>();

            if (data != null && data.Count() > 0)
            {
                Query q = data.Query;
                DataSource primaryDataSource = q.PrimaryDataSource;
                IQueryResult primaryDataSourceData;
                // Single-query requests go through QueryGetIndividualRecord, which runs
                // comma-separated range values as separate queries; otherwise the query runs once.
                if (isSingleQueryRequest)
                {
                    primaryDataSourceData = QueryGetIndividualRecord(axapta, q);
                }
                else
                {
                    using (AxaptaObject oQuery = GetQuery(axapta, q, primaryDataSource, false))
                    using (AxaptaObject queryRun = axapta.CreateAxaptaObject("QueryRun", oQuery))
                    {
                        primaryDataSourceData = ResultExtractor.QueryResultExtractor.GenerateQueryResult(axapta, queryRun, q, false);
                    }
                }

                // Snapshot of the existing primary rows, loaded once before the loop; incoming
                // rows are matched against this snapshot, not against AX on each row.
                var primaryDataSourceTable = primaryDataSourceData.ToDataTable();


                List<string> uniqueKeys = UploadUtility.ExtractUniqueFieldKeys(primaryDataSource);

                // Without unique keys nothing is updated, and a single error is logged under the
                // current row index.
                if (uniqueKeys.Count == 0)
                {
                    log.AddErrorMessage(data.Index, UNIQUE_FIELD_REQUIRED);
                }
                else
                {
                    try
                    {
                        var disableValidation = false;

                        if (q.Attributes.ContainsKey(AtlasQueryAttributeName.IGNORE_VALIDATION))
                        {
                            disableValidation = bool.Parse(q.Attributes[AtlasQueryAttributeName.IGNORE_VALIDATION]);
                        }

                        var insertSubChildRecords = false;
                        if (q.Attributes.ContainsKey(AtlasQueryAttributeName.INSERT_CHILD_RECORD_FIRST))
                        {
                            insertSubChildRecords = bool.Parse(q.Attributes[AtlasQueryAttributeName.INSERT_CHILD_RECORD_FIRST]);
                        }

                        var recordInsertWithoutValidation = false;
                        if (q.Attributes.ContainsKey(AtlasQueryAttributeName.INSERT_RECORD_WITHOUT_VALIDATION))
                        {
                            recordInsertWithoutValidation = bool.Parse(q.Attributes[AtlasQueryAttributeName.INSERT_RECORD_WITHOUT_VALIDATION]);
                        }

                        data.InitReader();


                        string dsName = primaryDataSource.Name;

                        /*
                         *  To support fields that cant be updated
                         *  Init Dictionary of Bool values to true(=updateable, default) for all fields
                         *  Check each field in aot to verify if its updateable
                         *  Use the same for all instance(found atm for purchLine)
                        */
                        Aot clsTable = AotFactory.AotTable(axapta, dsName, false);

                        // Built once per call from the AOT table. A field is updatable only if the
                        // AOT has it with an AllowEdit attribute that parses to true, or with
                        // AllowEdit false and the InventDimId extended data type. Fields missing
                        // from the AOT or lacking AllowEdit count as read-only and produce
                        // warnings.
                        Dictionary<string, bool> updateableFieldArray = new Dictionary<string, bool>();
                        foreach (FieldOutputField outputfield in primaryDataSource.OutputFields.Values)
                        {
                            bool updatable = false;

                            if ((clsTable.Fields.ContainsKey(outputfield.Name)) &&
                                (clsTable.Fields[outputfield.Name].Attributes.ContainsKey("AllowEdit")))
                            {
                                updatable = bool.Parse(clsTable.Fields[outputfield.Name].Attributes["AllowEdit"]);

                                if (!updatable)
                                {
                                    string s;
                                    clsTable.Fields[outputfield.Name].Attributes.TryGetValue("ExtendedDataType", out s);
                                    if (!string.IsNullOrEmpty(s) && s.Equals(INVENT_DIM_ID_EXTENDED_DATA_TYPE))
                                    {
                                        updatable = true;
                                    }
                                }
                            }

                            updateableFieldArray.Add(outputfield.Key, updatable);
                        }


                        // Dimension fields are left out of the field loop and set through
                        // UpdateDimensions instead.
                        List<Field> generalDimensionFields = ServerUtility.ExtractDimensionFields(axapta, primaryDataSource, primaryDataSource.OutputFields.Values.Cast<Field>().ToList());

                        //Find the key field name
                        string keyName = primaryDataSource.RecId;

                        // An exception escaping a row ends the whole loop through the outer catch.
                        while (data.Read())
                        {
                            try
                            {
                                // Children-first mode: this row's children are inserted, then
                                // their values fill defaults on the primary row before it is
                                // matched.
                                if (insertSubChildRecords)
                                {
                                    InsertChildRecords(axapta, data, log, atomicTransaction, disableValidation, primaryDataSource, recordsToBeFreed, insertSubChildRecords, recordInsertWithoutValidation);
                                    UploadUtility.ResolveDefaultFromChildValues(axapta, primaryDataSource, recordsToBeFreed, data, false);
                                }

                                DataView dataView = primaryDataSourceTable.DefaultView;
                                // Filters the snapshot by the row's unique key values; the first
                                // matching snapshot row supplies the RecId.
                                dataView.RowFilter = UploadUtility.GenerateDataViewFilter(data, uniqueKeys);

                                if (dataView.Count > 0)
                                {

                                    Begin(axapta, atomicTransaction);

                                    AxaptaRecord record = axapta.CreateAxaptaRecord(primaryDataSource.Name);
                                    try
                                    {
                                        // Reselects the record by RecId with forupdate so that it
                                        // can be updated. keyName is the snapshot's RecId column,
                                        // which exists because GetQuery added a RecId output field
                                        // to the primary data source.
                                        string forUpdate = "select forupdate * from %1 where %1.recId == " + dataView[0].Row[keyName];
                                        record.ExecuteStmt(forUpdate);

                                        if (record.Found)
                                        {
                                            // Unique key fields are skipped because they
                                            // identified the record, dimension fields are handled
                                            // afterwards, and read-only fields only produce a
                                            // warning.
                                            foreach (string key in data.FieldKeys)
                                            {
                                                if (primaryDataSource.OutputFields.ContainsKey(key) && !uniqueKeys.Contains(key) && !generalDimensionFields.Contains(primaryDataSource.OutputFields[key]))
                                                {
                                                    if (updateableFieldArray[key])
                                                    {
                                                        UpdateField(axapta, data, key, record, atomicTransaction, log);
                                                    }
                                                    else
                                                    {
                                                        log.AddWarningMessage(data.Index, string.Format(WRITING_TO_READONLY_FIELD_WARNING, data.GetField(key).Name));
                                                    }
                                                }
                                            }

                                            if (generalDimensionFields.Count > 0)
                                            {
                                                AotGenerator.Dimension.UpdateDimensions(axapta, record, data, primaryDataSource, generalDimensionFields, log);
                                            }

                                            if (!disableValidation)
                                            {
                                                UploadUtility.PerformValidation(axapta, record, data, log);

                                                // Validate with query
                                                if (!log.ContainsError(data.Index))
                                                {
                                                    UploadUtility.PerformValidation(data, log);
                                                }
                                            }

                                            // Any error logged for this row, from field writes,
                                            // dimensions or validation, blocks the update.
                                            if (!log.ContainsError(data.Index))
                                            {
                                                try
                                                {
                                                    record.Update();
                                                    Commit(axapta, atomicTransaction);
                                                    log.UpdatedRecords++;
                                                }
                                                catch (XppException xppException)
                                                {
                                                    if (atomicTransaction)
                                                    {
                                                        axapta.TTSBegin();
                                                    }
                                                    log.AddErrorMessage(data.Index, xppException.ToString());
                                                    Abort(axapta, atomicTransaction);
                                                }
                                            }
                                            else
                                            {
                                                Abort(axapta, atomicTransaction);
                                            }
                                        }
                                        else
                                        {
                                            // The snapshot row no longer exists in AX: the
                                            // transaction is aborted without an error entry.
                                            Abort(axapta, atomicTransaction);
                                        }
                                    }
                                    finally
                                    {
                                        record.Dispose();    
                                    }
                                }
                                else
                                {
                                    // No snapshot match: when insertRecord is true, the row is
                                    // inserted as a new record without an existence check and with
                                    // a plain Insert.
                                    if (insertRecord)
                                    {
                                        AxaptaRecord record = InsertRecord(axapta, data, log, primaryDataSource, disableValidation, atomicTransaction, false, false);
                                        record.Dispose();
                                    }
                                    else
                                    {
                                        log.AddErrorMessage(data.Index, "No matching record found. Update failed.");
                                    }
                                }
                            }
                            finally
                            {
                                // Disposes the child records this row added, as on the insert
                                // path.
                                foreach (string key in recordsToBeFreed.Keys)
                                {
                                    var list = recordsToBeFreed[key];
                                    if(data.Index < list.Count && list[data.Index] != null)
                                    {
                                        list[data.Index].Dispose();   
                                    }
                                }    
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Aborts and logs under the index of the failing row; the remaining rows
                        // are not processed.
                        Abort(axapta, atomicTransaction);
                        log.AddErrorMessage(data.Index, ex.ToString());
                    }
                }
            }
        }


        /// <summary>
        /// Runs the query once for each position of its comma-separated range values and merges the
        /// results. Example: range A = 1,2,3 and B = X give loopCount 3 and three runs: A=1 B=X,
        /// A=2 B=X, A=3 B=X. A range whose list is shorter than the longest, such as B = X,Y here,
        /// keeps its full joined value on every run. The range values are restored afterwards
        /// because the FieldString objects belong to the query.
        /// </summary>
        private static IQueryResult QueryGetIndividualRecord(Axapta axapta, Query query)
        {
            bool rangeContainsCommaSeperatedValues = false;

            Dictionary<FieldString, List<String>> rangeFieldValues = new Dictionary<FieldString, List<string>>();
            Dictionary<FieldString, String>  rangeFieldValuesOrignal = new Dictionary<FieldString, String>();

            int loopCount = 0;

            // Records each range's original text and its split parts; loopCount ends up as the
            // length of the longest list.
            foreach (FieldString field in query.GetRangeFields())
            {
                string fieldValueString = ((field.Value ?? string.Empty).ToString());

                string[] fieldValues = fieldValueString.Split(',');
                if (fieldValues.Length > 0)
                {
                    rangeContainsCommaSeperatedValues = true;
                    rangeFieldValuesOrignal[field] = fieldValueString;
                    rangeFieldValues[field] = new List<string>(fieldValues);
                    loopCount = Math.Max(rangeFieldValues[field].Count, loopCount);
                }
            }

            // With no range fields, loopCount stays 0 and the else branch runs the query once.
            if (rangeContainsCommaSeperatedValues)
            {
                List<IQueryResult> results = new List<IQueryResult>();

                for (int j = 0; j < loopCount; j++)
                {
                    foreach (KeyValuePair<FieldString, List<String>> rangeField in rangeFieldValues)
                    {
                        var fieldString = rangeField.Key;
                        var fieldStringValues = rangeField.Value;

                        if (fieldStringValues.Count == loopCount)
                        {
                            // Lists as long as the longest one are stepped through in parallel,
                            // one value per run.
                            fieldString.Value = fieldStringValues[j];
                        }
                        else
                        {
                            fieldString.Value = string.Join(",", fieldStringValues);
                        }
                    }
                    using (AxaptaObject oQuery = GetQuery(axapta, query, query.PrimaryDataSource, false))
                    {
                        using (AxaptaObject queryRun = axapta.CreateAxaptaObject("QueryRun", oQuery))
                        {
                            results.Add(ResultExtractor.QueryResultExtractor.GenerateQueryResult(axapta, queryRun, query, false));
                        }
                    }
                }

                // Puts the original range text back on each FieldString.
                foreach (KeyValuePair<FieldString, string> rangeField in rangeFieldValuesOrignal)
                {
                    rangeField.Key.Value = rangeField.Value;
                }

                // The per-run results are merged into one result over the same query.
                return new QueryResultImpl(query, results);
            }
            else
            {
                using (AxaptaObject oQuery = GetQuery(axapta, query, query.PrimaryDataSource, false))
                {
                    using (AxaptaObject queryRun = axapta.CreateAxaptaObject("QueryRun", oQuery))
                    {
                        return ResultExtractor.QueryResultExtractor.GenerateQueryResult(axapta, queryRun, query, false);
                    }
                }
            }
        }


        /// <summary>
        /// Deletes a record in system.
        /// </summary>
        /// <param name="axapta">
        /// A <see cref="Axapta"/> Microsoft.Dynamics.BusinessConnectorNet.Axapta;
        /// </param>
        /// <param name="data">
        /// A <see cref="IQueryResult"/> IQueryResult to be inserted
        /// </param>
        /// <param name="log">
        /// A <see cref="TransactionLog"/> TransactionLog in which all errors will be recorded
        /// </param>
        /// <param name="atomicTransaction">
        /// A <see cref="Boolean"/> Set to <c>True</c> to use TTSBegin,TTSCommit and TTSAbort
        /// </param>
        internal static void DeleteRecord(Axapta axapta, IQueryResult data, TransactionLog log, bool atomicTransaction)
        {
            // Null data does nothing; otherwise the query runs, and each returned primary record
            // is deleted by RecId.
            if (data != null)
            {
                Query q = data.Query;

                using (AxaptaObject oQuery = GetQuery(axapta, q, q.PrimaryDataSource, false))
                {
                    using (AxaptaObject queryRun = axapta.CreateAxaptaObject("QueryRun", oQuery))
                    {
                        int dsId = q.PrimaryDataSource.Id;
                        string dsName = q.PrimaryDataSource.Name;
                        // Position of the current record in the query run, used as the log index
                        // because these records are not tied to data rows.
                        int recordCount = 0;

                        while ((bool) queryRun.Call("Next"))
                        {
                            // The transaction opened here is closed by the private DeleteRecord,
                            // or by Abort in the catch.
                            Begin(axapta, atomicTransaction);

                            try
                            {
                                using (
                                    var record =
                                        (AxaptaRecord)queryRun.Call("get", dsId)
                                    )
                                {
                                    // RecId is read through its AX field number and used by the
                                    // private overload to fetch the record again.
                                    long recId = long.Parse(record.get_Field(ServerUtility.FieldNum(dsName, "RecId", axapta)).ToString());
                                    DeleteRecord(recId, recordCount, q, axapta, atomicTransaction, dsName, log);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure is logged, and the loop moves on to the next record.
                                Abort(axapta, atomicTransaction);
                                log.AddErrorMessage(recordCount, ex.ToString());
                            }

                            recordCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like DeleteRecord, but reads the records through QueryGetIndividualRecord, so
        /// comma-separated range values run as separate queries. Each RecId is taken from the
        /// result column named by the primary data source's RecId key.
        /// </summary>
        internal static void DeleteRecordAccurate(Axapta axapta, IQueryResult data, TransactionLog log, bool atomicTransaction)
        {
            if (data != null)
            {
                var q = data.Query;
                var dsName = q.PrimaryDataSource.Name;
                int recordCount;


                var iQueryResult = QueryGetIndividualRecord(axapta, q);
                dsName = q.PrimaryDataSource.Name;
                recordCount = 0;

                iQueryResult.InitReader();
                while (iQueryResult.Read())
                {
                    Begin(axapta, atomicTransaction);

                    try
                    {
                        // The boxed value must be a long; any other type makes the cast throw, and
                        // the row is logged.
                        long recId = ((long)iQueryResult.GetValue(q.PrimaryDataSource.RecId));
                        DeleteRecord(recId, recordCount, q, axapta, atomicTransaction, dsName, log);
                    }
                    catch (Exception ex)
                    {
                        Abort(axapta, atomicTransaction);
                        log.AddErrorMessage(recordCount, ex.ToString());
                    }

                    recordCount++;
                }
            }
        }

        /// <summary>
        /// Reselects the record by RecId with forupdate, checks ValidateDelete, deletes it and
        /// commits. A missing record or a failed ValidateDelete aborts the transaction and logs the
        /// AX infolog text under recordCount.
        /// </summary>
        private static void DeleteRecord(long recId, int recordCount, Query query, Axapta axapta, bool atomicTransaction, string dataSourceName, TransactionLog log)
        {
            using (var record = axapta.CreateAxaptaRecord(dataSourceName))
            {
                var forUpdate = "select forupdate * from %1 where %1.recid == " + recId;
                record.ExecuteStmt(forUpdate);

                if (record.Found && record.ValidateDelete())
                {
                    var doDelete = false;

                    if (query.Attributes.ContainsKey(AtlasQueryAttributeName.DO_DELETE))
                    {
                        doDelete = bool.Parse(query.Attributes[AtlasQueryAttributeName.DO_DELETE]);
                    }

                    // DO_DELETE true uses DoDelete, which skips the table's overridden delete
                    // logic; otherwise Delete runs it.
                    if (doDelete)
                    {
                        record.DoDelete();
                    }
                    else
                    {
                        record.Delete();
                    }

                    Commit(axapta, atomicTransaction);
                    log.DeletedRecords++;
                }
                else
                {
                    Abort(axapta, atomicTransaction);
                    log.AddErrorMessage(recordCount, UploadUtility.GetInfoLog(axapta));
                }
            }
        }


        /// <summary>
        /// Abort, Commit and Begin act only when atomicTransaction is false; when it is true they
        /// do nothing, so this class opens and closes no TTS level per record.
        /// </summary>
        private static void Abort(Axapta axapta, bool atomicTransaction)
        {
            if (!atomicTransaction)
            {
                axapta.TTSAbort();
            }
        }

        private static void Commit(Axapta axapta, bool atomicTransaction)
        {
            if (!atomicTransaction)
            {
                axapta.TTSCommit();
            }
        }

        private static void Begin(Axapta axapta, bool atomicTransaction)
        {
            if (!atomicTransaction)
            {
                axapta.TTSBegin();
            }
        }

        /// <summary>
        /// Generates a Axapta Queryobject based on the IQuery object provided.
        /// </summary>
        /// <param name="axapta">
        /// A <see cref="Axapta"/> A reference to the Axapta instance
        /// </param>
        /// <param name="query">
        /// A <see cref="IQuery"/> The IQuery to be executed
        /// </param>
        /// <param name="dataSource">
        /// A <see cref="DataSource"/> The DataSource to build the query on
        /// </param>
        /// <returns>
        /// A <see cref="AxaptaObject"/> 
        /// </returns>
        internal static AxaptaObject GetQuery(Axapta axapta, IQuery query, DataSource dataSource, bool summaryReport)
        {
            // The caller owns the returned Query object and must dispose it; on failure the partly
            // built object is disposed here before the exception is rethrown.
            AxaptaObject oQuery = null;
            try
            {
                // For the primary data source of a non-summary query, adds a RecId output field
                // when it is missing, so the update and delete paths can read RecId. This changes
                // the DataSource model, so later calls find the field already present.
                if (!summaryReport && dataSource.Key.Equals(query.PrimaryDataSource.Key) && !dataSource.OutputFields.ContainsKey(dataSource.RecId))
                {
                    var recId = new FieldOutputField("RecId", Aggregation.None, false, "Int64", dataSource);
                    recId.Id = ServerUtility.FieldNum(dataSource.Name, "RecId", axapta);
                    dataSource.OutputFields.Add(dataSource.RecId, recId);
                }

                DataSourceType dataSourceType = dataSource.DataSourceType;

                // A Query-type data source instantiates the named AOT query as it is; the Atlas
                // ranges, fields and joins are not applied to it, only the company ranges.
                if (dataSourceType == DataSourceType.Query)
                {
                    oQuery = axapta.CreateAxaptaObject("Query", dataSource.Name);
                }
                else
                {
                    oQuery = axapta.CreateAxaptaObject("Query");
                    CreateDataSource(axapta, oQuery, query, dataSource);
                }

                AddCrossCompanyQuery(oQuery, query);
            }
            catch (Exception)
            {
                if (oQuery != null)
                {
                    oQuery.Dispose();
                }
                throw;
            }
            return oQuery;
        }

        /// <summary>
        /// Builds the query the same way as GetQuery, but always from the primary data source and
        /// without adding RecId.
        /// </summary>
        internal static AxaptaObject GetQueryBalance(Axapta axapta, Query query)
        {
            AxaptaObject oQuery = null;
            try
            {
                DataSourceType dataSourceType = query.PrimaryDataSource.DataSourceType;

                if (dataSourceType == DataSourceType.Query)
                {
                    oQuery = axapta.CreateAxaptaObject("Query", query.PrimaryDataSource.Name);
                }
                else
                {
                    oQuery = axapta.CreateAxaptaObject("Query");
                    CreateDataSource(axapta, oQuery, query, query.PrimaryDataSource);
                }

                AddCrossCompanyQuery(oQuery, query);
            }
            catch (Exception)
            {
                if (oQuery != null)
                {
                    oQuery.Dispose();
                }
                throw;
            }
            return oQuery;
        }


        /// <summary>
        /// Nothing happens unless IsCrossCompany is true for the current platform version and
        /// COMPANY_ARRAY is present and non-empty. Example: COMPANY_ARRAY A,B enables cross-company
        /// and adds one company range each for A and B.
        /// </summary>
        private static void AddCrossCompanyQuery(AxaptaObject axQuery, IQuery query)
        {
            if (query.IsCrossCompany(AtlasServerService.Version()))
            {
                if(query.Attributes.ContainsKey(AtlasQueryAttributeName.COMPANY_ARRAY))
                {
                    if (!query.Attributes[AtlasQueryAttributeName.COMPANY_ARRAY].Length.Equals(0))
                    {
                        axQuery.Call("allowCrossCompany", true);
                        string[] companies = query.Attributes[AtlasQueryAttributeName.COMPANY_ARRAY].Split(',');
                        foreach (string companyId in companies)
                        {
                            axQuery.Call("addCompanyRange", companyId);                    
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Adds dataSource as the root AX datasource by its table id, then fills its ranges, its
        /// fields and, recursively, its children; on AX 2012 it also joins the dimension views onto
        /// it.
        /// </summary>
        private static void CreateDataSource(Axapta axapta, AxaptaObject inAxaptaQuery, IQuery query, DataSource dataSource)
        {
            using (AxaptaObject axDataSource = (AxaptaObject) inAxaptaQuery.Call("AddDataSource", dataSource.Id))
            {
                AddRanges(axapta, dataSource, axDataSource);

                using (AxaptaObject axFields = (AxaptaObject) axDataSource.Call("Fields"))
                {
                    AddFields(axapta, query, dataSource, axDataSource, axFields);
                    // Children are added while the parent's field list is still open.
                    CreateChildDataSources(axapta, dataSource, axDataSource, query);
                }

                if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                {
                    AddLedgerDimensions(axapta, dataSource, axDataSource, query);
                    AddDefaultDimensions(axapta, dataSource, axDataSource, query);
                }
            }
        }


        /// <summary>
        /// Works depth first: each child is added under its parent's AX datasource with its ranges,
        /// fields, join and fetch modes and link, and its own children are added before the next
        /// sibling.
        /// </summary>
        private static void CreateChildDataSources(Axapta axapta, DataSource parentDataSource, AxaptaObject axParentDataSource, IQuery query)
        {
            foreach (DataSource dataSource in parentDataSource.ChildDataSources.Values)
            {
                using (AxaptaObject axDataSource = (AxaptaObject) axParentDataSource.Call("AddDataSource", dataSource.Id))
                {
                    AddRanges(axapta, dataSource, axDataSource);

                    using (AxaptaObject oFields = (AxaptaObject) axDataSource.Call("Fields"))
                    {
                        AddFields(axapta, query, dataSource, axDataSource, oFields);

                        axDataSource.Call("joinMode", (int) dataSource.JoinMode);
                        axDataSource.Call("fetchMode", (int) dataSource.FetchMode);

                        // Plain joins link the parent field to the related field by their AX field
                        // numbers; relation joins load the named relation from the parent table
                        // through DictRelation.
                        if (!dataSource.IsRelationJoin)
                        {
                            axDataSource.Call("AddLink",
                                              ServerUtility.FieldNum(dataSource.ParentDataSourceName,
                                                                     dataSource.ParentFieldName, axapta),
                                              ServerUtility.FieldNum(dataSource.Name,
                                                                     dataSource.RelatedFieldName, axapta));
                        }
                        else
                        {
                            using (AxaptaObject oRelation = axapta.CreateAxaptaObject("DictRelation", parentDataSource.Id))
                            {
                                oRelation.Call("loadNameRelation", dataSource.ParentFieldName);
                                axDataSource.Call("addRelation", oRelation);
                            }
                        }

                        CreateChildDataSources(axapta, dataSource, axDataSource, query);
                    }

                    // After the field list is closed, AX 2012 adds ledger and default dimension
                    // joins, while Ax4 and Ax41 add dimension array ranges instead; other versions
                    // add nothing here.
                    if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                    {
                        AddLedgerDimensions(axapta, dataSource, axDataSource, query);
                        AddDefaultDimensions(axapta, dataSource, axDataSource, query);
                    }
                    else
                    {
                        if (AtlasServerService.Version().Equals(DataPlatform.Ax4) ||
                            AtlasServerService.Version().Equals(DataPlatform.Ax41))
                        {
                            AddDimensionArrayFilters(axapta, parentDataSource, axDataSource, dataSource);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds ranges for joins on dimension array fields (Ax 4).
        /// The dimension element is taken from the index in the parent field name,
        /// and the relation value of that element is used as a range on the related field.
        /// </summary>
        /// <param name="axapta"></param>
        /// <param name="parentDataSource"></param>
        /// <param name="axDataSource"></param>
        /// <param name="dataSource"></param>
        private static void AddDimensionArrayFilters(Axapta axapta, DataSource parentDataSource, AxaptaObject axDataSource, DataSource dataSource)
        {
            // Captures the index of an array field name. Example: Dimension[3] gives 3; a name
            // without brackets does not match, and element 1 is used.
            var arrayIndex = new Regex(@"^[^\[\]]+\[(\d+)\]", RegexOptions.Compiled);
            // Check if its a array dimensionfiltering

            var clsArray = ServerUtility.DataSourceAot(axapta, parentDataSource);
            // Parent fields are keyed by name regardless of case; ToDictionary throws if two
            // fields share a name under that comparison.
            var allFields = clsArray.Fields.Values.Where(field => field.Attributes.ContainsKey("Name")).ToDictionary(field => field.Attributes["Name"], StringComparer.InvariantCultureIgnoreCase);
            
            AxField fld;
            allFields.TryGetValue(dataSource.ParentFieldName, out fld);

            if (fld != null)
            {
                string isType;
                fld.Attributes.TryGetValue("ExtendedDataType", out isType);

                if (!string.IsNullOrEmpty(isType))
                {
                    // Only fields whose extended data type is Dimension go on.
                    if (!isType.Equals("Dimension", StringComparison.InvariantCultureIgnoreCase))
                        return;
                    
                    var clsDim = AotFactory.AotExtendedDataType(axapta, isType, AtlasServerService.Version());
                    if (clsDim != null)
                    {
                        // Determine the dimension element driving the filter
                        AxField dimField;
                        var regexResult = arrayIndex.Match(dataSource.ParentFieldName);// Do we have the element?

                        var dimensionField = regexResult.Success ? regexResult.Groups[1].Value : "1";
                        
                        clsDim.Fields.TryGetValue(dimensionField, out dimField);
                        
                        if (dimField != null)
                        {
                            var relations = dimField.Relations;

                            // A relation that names another table ends the whole method at once,
                            // so the relations after it are not checked.
                            foreach (var relation in relations)
                            {
                                string tableName;
                                relation.Attributes.TryGetValue("Table", out tableName);
                                if (!string.IsNullOrEmpty(tableName))
                                {
                                    if (!tableName.Equals(dataSource.Name, StringComparison.InvariantCultureIgnoreCase))
                                        return;
                                        
                                    string relatedField;
                                    relation.Attributes.TryGetValue("RelatedField", out relatedField);
                                    
                                    if (!string.IsNullOrEmpty(relatedField))
                                    {
                                        string relationFilterValue;
                                        relation.Attributes.TryGetValue("Value", out relationFilterValue);

                                        if (!string.IsNullOrEmpty(relationFilterValue))
                                        {
                                            // The range is skipped when an existing range field's
                                            // Name equals the relation value.
                                            if (!dataSource.RangeFields.Values.Any(filter => filter.Name.Equals(relationFilterValue)))
                                            {
                                                // Adds a range on the child's related field with the
                                                // relation's fixed value.
                                                using (var rangeField = (AxaptaObject)axDataSource.Call("AddRange", ServerUtility.FieldNum(dataSource.Name, relatedField, axapta)))
                                                {
                                                    rangeField.Call("value", relationFilterValue);
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This dark magic is needed to handle the way ax treats ledger dimensions.
        /// 
        /// When querying a table in AX without a ledger dimension (eg. purchline), then 
        /// querying requires negative filtering using range("!>0") on the ledger dimeniosn, which
        /// is just a bigint (and thus filterable).
        /// 
        /// When querying a vendtrans, the same approach doesnt yield any result, however as the framework
        /// understands the ledger dimension we shouldnt use negative filtering. 
        /// 
        /// In order to avoid this mess we resolve the dimension to joins on the DimensionAttributeLevelValueView
        /// thus the framework will see us having a ledger dimension field filteret.
        /// </summary>
        /// <param name="axapta"></param>
        /// <param name="parentDataSource"></param>
        /// <param name="axParentDataSource"></param>
        /// <param name="query"></param>
        private static void AddLedgerDimensions(Axapta axapta, DataSource parentDataSource, AxaptaObject axParentDataSource, IQuery query)
        {
            // Ledger dimension fields found among the ranges carry filter values, while those
            // among the outputs are shown. The two sets are merged by name, and a range entry is
            // added only when no output field has that name.
            var dimFields = ServerUtility.ExtractLedgerDimensionFields(axapta, parentDataSource, parentDataSource.RangeFields.Values.ToList());
            // ToDictionary throws if two range fields share a name.
            var dimFieldDictionary = dimFields.ToDictionary(field => field.Name, field => field);

            var allFields = ServerUtility.ExtractLedgerDimensionFields(axapta, parentDataSource, parentDataSource.OutputFields.Values.Cast<Field>().ToList());
            var allFieldDictionary = allFields.ToDictionary(ledgerDimensionField => ledgerDimensionField.Name, ledgerDimensionField => (Field)ledgerDimensionField);

            foreach (var dimensionField in dimFieldDictionary)
            {
                if (!allFieldDictionary.ContainsKey(dimensionField.Key))
                {
                    allFieldDictionary.Add(dimensionField.Key, dimensionField.Value);
                }
            }

            // Each dimension field gets its own joined DimensionAttributeLevelValueView
            // datasource.
            foreach (var dimField in allFieldDictionary.Values)
            {
                //Add's the view to the dataSource, and expects that this has to be a joined record.
                using (var queryDataSource = (AxaptaObject)axParentDataSource.Call("AddDataSource", ServerUtility.TableName2Id("DimensionAttributeLevelValueView", axapta)))
                {

                    var hasValue = false;
                    var hasEmptyValue = false;

                    //The DimensionAttributeLevelValueView contains entries in the pattern: DimensionAttributeLevelValue per Dimension Field per value
                    //eg. Main Account 1101			0			75		75
                    //eg. Cost Profit Center 1101	0			52		52
                    //This means that we only need rows, where the DimensionAttributeLevelValueView contains rows with the Dimension field in play (eg Main Account)
                    using (var queryRange = (AxaptaObject)queryDataSource.Call("AddRange", ServerUtility.FieldNum("DimensionAttributeLevelValueView", "DimensionAttribute", axapta)))
                    {
                        // The parent's AOT entry, table or view, supplies the
                        // DimensionAttributeRecId that limits the view to this dimension.
                        var clsP = parentDataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, parentDataSource.Name, false) : AotFactory.AotView(axapta, parentDataSource.Name, false);
                        queryRange.Call("value", clsP.Fields[dimField.Name].Attributes["DimensionAttributeRecId"]);
                    }

                    // Only fields present in the ranges affect the join type: an empty value means
                    // the record must lack this dimension, * means no value filter, and any other
                    // value filters DisplayValue.
                    if (dimFieldDictionary.ContainsKey(dimField.Name))
                    {
                        // ToString of the range field gives its range value, as in AddRanges.
                        var val = dimFieldDictionary[dimField.Name].ToString().Trim();

                        if (string.IsNullOrEmpty(val))
                        {
                            hasEmptyValue = true;
                        }
                        else if (!val.Equals("*"))
                        {
                            using (var queryRange = (AxaptaObject) queryDataSource.Call("AddRange", ServerUtility.FieldNum("DimensionAttributeLevelValueView", "DisplayValue", axapta)))
                            {
                                queryRange.Call("value", val);
                                hasValue = true;
                            }
                        }
                    }

                    using (AxaptaObject queryFields = (AxaptaObject) queryDataSource.Call("Fields"))
                    {
                        // DisplayValue is selected unless the query type is QueryRun.
                        if (!query.QueryType.Equals(QueryType.QueryRun))
                        {
                            queryFields.Call("addField", ServerUtility.FieldNum("DimensionAttributeLevelValueView",
                                                                                 "DisplayValue", axapta));
                        }


                        var ledgerDimensionFieldName = dimField.Name;
                        // With aggregation, dimension fields that are also outputs are grouped by
                        // DisplayValue.
                        if (query.hasAggregation() && !(query.QueryType.Equals(QueryType.QueryRun)) && allFields.Count(field => field.Name.Equals(ledgerDimensionFieldName)) > 0)
                        {

                            queryDataSource.Call("addSortField", ServerUtility.FieldNum("DimensionAttributeLevelValueView", "DisplayValue", axapta), 0);
                            queryDataSource.Call("orderMode", (int)OrderMode.GroupBy);
                        }

                        // Example: an empty range value gives NO_EXISTS_JOIN; the value 75 gives
                        // INNER_JOIN with a DisplayValue range of 75; * or no range gives
                        // OUTER_JOIN, so records without the dimension still appear.
                        if (hasEmptyValue)
                        {
                            queryDataSource.Call("joinMode", NO_EXISTS_JOIN);
                            queryDataSource.Call("fetchMode", ONE_TO_ONE);
                        }
                        else if (hasValue)
                        {
                            queryDataSource.Call("joinMode", INNER_JOIN);
                            queryDataSource.Call("fetchMode", ONE_TO_ONE);
                        }
                        else
                        {
                            queryDataSource.Call("joinMode", OUTER_JOIN);
                            queryDataSource.Call("fetchMode", ONE_TO_ONE);
                        }

                        var clsP = parentDataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, parentDataSource.Name, false) : AotFactory.AotView(axapta, parentDataSource.Name, false);
                        // The parent field named by the dimension field's DimensionFieldName
                        // attribute is linked to the view's ValueCombinationRecId.
                        queryDataSource.Call("AddLink", ServerUtility.FieldNum(parentDataSource.Name, clsP.Fields[clsP.Fields[dimField.Name].Attributes["DimensionFieldName"]].Attributes["Name"], axapta), ServerUtility.FieldNum("DimensionAttributeLevelValueView", "ValueCombinationRecId", axapta));
                    }
                }
            }
        }


        /// <summary>
        /// Follows the same steps as AddLedgerDimensions for default dimension fields, joined
        /// through DimensionAttributeValueSetItemView and linked on DimensionAttributeValueSet.
        /// </summary>
        private static void AddDefaultDimensions(Axapta axapta, DataSource parentDataSource, AxaptaObject axParentDataSource, IQuery query)
        {
            var dimFields = ServerUtility.ExtractDefaultDimensionFields(axapta, parentDataSource, parentDataSource.RangeFields.Values.ToList());
            var dimFieldDictionary = dimFields.ToDictionary(field => field.Name, field => field);

            var allFields = ServerUtility.ExtractDefaultDimensionFields(axapta, parentDataSource, parentDataSource.OutputFields.Values.Cast<Field>().ToList());
            var allFieldDictionary = allFields.ToDictionary(defaultDimensionField => defaultDimensionField.Name, defaultDimensionField => (Field)defaultDimensionField);

            foreach (var dimensionField in dimFieldDictionary)
            {
                if (!allFieldDictionary.ContainsKey(dimensionField.Key))
                {
                    allFieldDictionary.Add(dimensionField.Key, dimensionField.Value);
                }
            }

            foreach (var dimField in allFieldDictionary.Values)
            {
                //Add's the view to the dataSource, and expects that this has to be a joined record.
                using (var queryDataSource = (AxaptaObject)axParentDataSource.Call("AddDataSource", ServerUtility.TableName2Id("DimensionAttributeValueSetItemView", axapta)))
                {

                    var hasValue = false;
                    var hasEmptyValue = false;

                    //The DimensionAttributeValueSetItemView contains entries in the pattern: DimensionAttributeValueSetItemView per Dimension Field per value
                    //eg. Cost centre	62	15	HQ
                    //This means that we only need rows, where the DimensionAttributeValueSetItemView contains rows with the Dimension field in play
                    using (var queryRange = (AxaptaObject)queryDataSource.Call("AddRange", ServerUtility.FieldNum("DimensionAttributeValueSetItemView", "DimensionAttribute", axapta)))
                    {
                        var clsP = parentDataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, parentDataSource.Name, false) : AotFactory.AotView(axapta, parentDataSource.Name, false);
                        queryRange.Call("value", clsP.Fields[dimField.Name].Attributes["DimensionAttributeRecId"]);
                    }

                    if (dimFieldDictionary.ContainsKey(dimField.Name))
                    {
                        var val = dimFieldDictionary[dimField.Name].ToString().Trim();

                        // Trim has already run, so a value of only blanks counts as empty.
                        if (val.Equals(string.Empty))
                        {
                            hasEmptyValue = true;
                        }
                        else if (!val.Equals("*"))
                        {
                            using (
                                var queryRange =
                                    (AxaptaObject)
                                    queryDataSource.Call("AddRange",
                                                         ServerUtility.FieldNum(
                                                             "DimensionAttributeValueSetItemView",
                                                             "DisplayValue", axapta)))
                            {
                                queryRange.Call("value", val);
                                hasValue = true;
                            }
                        }
                    }

                    using (AxaptaObject queryFields = (AxaptaObject) queryDataSource.Call("Fields"))
                    {
                        if (!query.QueryType.Equals(QueryType.QueryRun))
                        {
                            queryFields.Call("addField", ServerUtility.FieldNum("DimensionAttributeValueSetItemView",
                                                                                 "DisplayValue", axapta));
                        }


                        var ledgerDimensionFieldName = dimField.Name;
                        if (query.hasAggregation() && !(query.QueryType.Equals(QueryType.QueryRun)) && allFields.Count(field => field.Name.Equals(ledgerDimensionFieldName)) > 0)
                        {

                            queryDataSource.Call("addSortField", ServerUtility.FieldNum("DimensionAttributeValueSetItemView", "DisplayValue", axapta), 0);
                            queryDataSource.Call("orderMode", (int)OrderMode.GroupBy);
                        }

                        if (hasEmptyValue)
                        {
                            queryDataSource.Call("joinMode", NO_EXISTS_JOIN);
                            queryDataSource.Call("fetchMode", ONE_TO_ONE);
                        }
                        else if (hasValue)
                        {
                            queryDataSource.Call("joinMode", INNER_JOIN);
                            queryDataSource.Call("fetchMode", ONE_TO_ONE);
                        }
                        else
                        {
                            queryDataSource.Call("joinMode", OUTER_JOIN);
                            queryDataSource.Call("fetchMode", ONE_TO_ONE);
                        }
                        var clsP = parentDataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, parentDataSource.Name, false) : AotFactory.AotView(axapta, parentDataSource.Name, false);
                        // The parent's default dimension field, found through its
                        // DimensionFieldName attribute, is linked to the view's
                        // DimensionAttributeValueSet.
                        queryDataSource.Call("AddLink", ServerUtility.FieldNum(parentDataSource.Name, clsP.Fields[clsP.Fields[dimField.Name].Attributes["DimensionFieldName"]].Attributes["Name"], axapta),
                                              ServerUtility.FieldNum("DimensionAttributeValueSetItemView", "DimensionAttributeValueSet", axapta));
                    }
                }
            }
        }

        /// <summary>
        /// Adds one AX range for each range field that ServerUtility.ExtractDimensionFields does
        /// not classify as a dimension, using the field's ToString as the range value.
        /// </summary>
        private static void AddRanges(Axapta axapta, DataSource dataSource, AxaptaObject axDataSource)
        {
            var dimFields = ServerUtility.ExtractDimensionFields(axapta, dataSource, dataSource.RangeFields.Values.ToList());

            foreach (Field field in dataSource.RangeFields.Values)
            {
                if (!dimFields.Contains(field))
                {
                    using (var queryRange = (AxaptaObject) axDataSource.Call("AddRange", field.Id))
                    {
                        string fieldValue = field.ToString();
                        // An empty value becomes !>0 (not greater than zero), because AX treats an
                        // empty range value as no filter.
                        if (fieldValue.Equals(string.Empty))
                            fieldValue = "!>0";

                        queryRange.Call("value", fieldValue);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the output fields to the AX field list and sets up sorting or grouping.
        /// </summary>
        private static void AddFields(Axapta axapta, IQuery query, DataSource dataSource, AxaptaObject axDataSource, AxaptaObject oQryFields)
        {
            bool hasAggregation = query.hasAggregation();

            // Non-aggregated fields are added before aggregated ones.
            var outputFields = dataSource.OutputFields.Values.Where(field => field.Aggregation == Aggregation.None).ToList();
            outputFields.AddRange(dataSource.OutputFields.Values.Where(field => field.Aggregation != Aggregation.None).ToList());
            
            List<Field> dimFields = ServerUtility.ExtractDimensionFields(axapta, dataSource, outputFields.Cast<Field>().ToList());

            foreach (FieldOutputField field in outputFields)
            {
                if (!dimFields.Contains(field))
                {
                    if (!field.Aggregation.Equals(Aggregation.None))
                    {
                        oQryFields.Call("addField", field.Id, (int)field.Aggregation);
                    }
                    else
                    {
                        oQryFields.Call("addField", field.Id);
                    }

                    // EXCLUDE_AS_SORT_FIELD true keeps the field out of both sorting and grouping.
                    if (!field.Attributes.ContainsKey(AfsIds.EXCLUDE_AS_SORT_FIELD) || !bool.Parse(field.Attributes[AfsIds.EXCLUDE_AS_SORT_FIELD]))
                    {
                        // Without aggregation, a field sorts by its own SortOrder; with
                        // aggregation, every non-aggregated field is added in ascending order as a
                        // group key. Example: Account (none) and Amount (Sum) give addField
                        // Account, addField Amount with the sum code, a sort on Account and the
                        // GroupBy order mode.
                        if (!hasAggregation && !field.SortOrder.Equals(SortOrder.NoSort))
                        {
                            axDataSource.Call("addSortField",
                                field.Id,
                                (int) field.SortOrder);
                        } else if (hasAggregation && field.Aggregation.Equals(Aggregation.None))
                        {
                            axDataSource.Call("addSortField",
                                field.Id,
                                0);
                        }
                    }
                }
            }

            // Group-by order mode is skipped for QueryRun queries.
            if (hasAggregation && query.QueryType != QueryType.QueryRun)
            {
                axDataSource.Call("orderMode", (int)OrderMode.GroupBy);
            }
        }
    }
}
