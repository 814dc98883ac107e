/*
 * Moves rows between the Atlas query model and an Axapta Business Connector session: it inserts,
 * updates and deletes table records and builds X++ Query objects from DataSource trees. The upload
 * paths walk an IQueryResult row by row. They set fields through UpdateField, run validation, then
 * write, and they log every outcome in the TransactionLog against the row index. Begin, Commit and
 * Abort give each record its own TTS transaction only when atomicTransaction is false; in atomic
 * mode they do nothing and the caller controls the transaction. GetQuery builds a Query by
 * descending CreateDataSource, BuildDataSource, AddRanges, AddFields and CreateChildDataSources,
 * with dimension view joins on Ax2012. Field positions are recorded in a QueryBuilderState for
 * QueryResultExtractor.
 */
#region Using Directives

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator;
using CyriRen.Atlas6.ServerServiceLibrary.AX.ResultExtractor;
using Microsoft.Dynamics.BusinessConnectorNet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using Entity = CyriRen.Atlas6.Common.Metadata.Entity;
using EntityField = CyriRen.Atlas6.Common.Metadata.EntityField;
using EntityRelation = CyriRen.Atlas6.Common.Metadata.EntityRelation;
using QueryResultOperations = CyriRen.Atlas6.Common.Query.QueryResultOperations;
using AtlasType = CyriRen.Atlas6.Common.PCL.AtlasType;

#endregion

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    /// <summary>
    /// Holds no static fields, so every piece of state reaches these methods through parameters,
    /// the DataSource objects they mutate, or the reader position of the IQueryResult.
    /// </summary>
    internal static class AxaptaOperations
    {
        #region Private Constants

        /// <summary>
        /// Join mode integers passed to joinMode on the dimension view data sources in
        /// AddLedgerDimensions and AddDefaultDimensions; the mode is picked from the filter on the
        /// dimension field.
        /// </summary>
        private const int INNER_JOIN = 0;
        private const int OUTER_JOIN = 1;
        private const int NO_EXISTS_JOIN = 3;
        /// <summary>
        /// Fetch mode passed with each of the three join modes above for the dimension view joins.
        /// </summary>
        private const int ONE_TO_ONE = 0;
        /// <summary>
        /// Passed to orderMode when aggregation turns sort fields into group-by fields; in most
        /// paths it is set only for non-Select queries.
        /// </summary>
        private const int ORDER_MODE_GROUP_BY = 1;
        /// <summary>
        /// Logged as a warning, not an error, by UpdateRecord when an uploaded column targets a
        /// field whose fieldEnableStatus is false, so the row still updates its other fields; {0}
        /// receives the field name.
        /// </summary>
        private const string WRITING_TO_READONLY_FIELD_WARNING = "Attempting to write to a readonly field ({0}).";

        #endregion

        #region Internal Constants

        internal const string MANDATORY_FIELD_ERROR_MSG = "{0} is a mandatory field.";

        #endregion

        #region Private Constants

        /// <summary>
        /// A field with AllowEdit false whose extended data type equals this name is still treated
        /// as editable in UpdateRecord.
        /// </summary>
        private const string INVENT_DIM_ID_EXTENDED_DATA_TYPE = "InventDimId";
        /// <summary>
        /// Logged by UpdateField just before it rethrows; {0} receives the field label (empty when
        /// the label is null) and {1} the field name.
        /// </summary>
        private const string UPDATE_FIELD_ERROR_MSG = "Error updating field {0}({1})";

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns the records keyed by DataSource.Key, one list entry per processed row and data
        /// source, with null where a child had nothing to insert. Null or empty data returns an
        /// empty dictionary without touching the session. Any exception that escapes a row stops
        /// the whole loop, logs the error against the current row index and aborts; rows after it
        /// are not processed.
        /// </summary>
        internal static Dictionary<string, List<AxaptaRecord>> InsertRecord(Axapta axapta, IQueryResult data,
                                                                            TransactionLog log, bool atomicTransaction)
        {
            Dictionary<string, List<AxaptaRecord>> recordsInserted = new Dictionary<string, List<AxaptaRecord>>();

            if ((data != null) && (data.Count() > 0))
            {
                IServerQuery query = data.ServerQuery;

                bool disableValidation = false;
                // bool.Parse accepts only true/false text, ignoring case. This parse happens
                // before the try, so a malformed DisableValidation value throws to the caller
                // instead of being logged.
                if (query.Attributes.ContainsKey(AtlasQueryAttributeName.DisableValidation))
                {
                    disableValidation = bool.Parse(query.Attributes[AtlasQueryAttributeName.DisableValidation]);
                }

                try
                {
                    // The next two parses are inside the try, so a malformed value there is logged
                    // against data.Index and aborted rather than thrown.
                    bool insertChildRecordsFirst = false;
                    if (query.Attributes.ContainsKey(AtlasQueryAttributeName.InsertChildRecordsFirst))
                    {
                        insertChildRecordsFirst = bool.Parse(query.Attributes[AtlasQueryAttributeName.InsertChildRecordsFirst]);
                    }
                    bool ignoreIfRecordExists = false;
                    if (query.Attributes.ContainsKey(AtlasQueryAttributeName.IgnoreIfRecordExist))
                    {
                        ignoreIfRecordExists =
                            bool.Parse(query.Attributes[AtlasQueryAttributeName.IgnoreIfRecordExist]);
                    }

                    DataSource primaryDataSource = query.PrimaryDataSource;
                    // Only for QueryType.Insert are the records left undisposed for the caller.
                    // For every other query type, the finally block below disposes each row's
                    // records once that row is done, so the returned dictionary then holds
                    // disposed records.
                    var singleInsert = query.QueryType == QueryType.Insert;

                    // Resets the reader so the loop starts at the first row; data.Index then
                    // identifies the row for logging and for the positions in recordsInserted.
                    data.InitReader();
                    while (data.Read())
                    {
                        try
                        {
                            // By default the parent record is written first so that its children
                            // can copy defaults from it. With InsertChildRecordsFirst the children
                            // go first and the parent takes its defaults from them.
                            if (!insertChildRecordsFirst)
                            {
                                // A null parentDataSource makes the primary insert unconditional.
                                // IgnoreIfRecordExist is passed as false, so the existing-record
                                // lookup applies only to child data sources.
                                InsertRecord(axapta, data, log, atomicTransaction, disableValidation, primaryDataSource,
                                             recordsInserted, false, null, false, false);
                            }

                            InsertChildRecords(axapta, data, log, atomicTransaction, disableValidation, primaryDataSource,
                                               recordsInserted, insertChildRecordsFirst, ignoreIfRecordExists);

                            if (insertChildRecordsFirst)
                            {
                                InsertRecord(axapta, data, log, atomicTransaction, disableValidation, primaryDataSource,
                                             recordsInserted, true, null, false, false);
                            }
                        }
                        finally
                        {
                            // Disposal assumes each list position equals the row index, which
                            // holds because every processed row appends exactly one entry per data
                            // source it reaches.
                            if (!singleInsert)
                            {
                                foreach (string key in recordsInserted.Keys)
                                {
                                    List<AxaptaRecord> records = recordsInserted[key];
                                    // The bound check covers a data source whose entry for this
                                    // row was never appended because an exception occurred first.
                                    if (data.Index < records.Count && records[data.Index] != null)
                                        records[data.Index].Dispose();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached once for the whole batch; data.Index still points at the failing
                    // row, which is the row the message is logged against.
                    log.AddErrorMessage(data.Index, ex.ToString());
                    Abort(axapta, atomicTransaction);
                }
            }

            return recordsInserted;
        }

        /// <summary>
        /// For a child data source, the insert happens only if at least one of its output fields is
        /// an uploaded column with a value that is neither null nor an empty string. The primary
        /// data source always inserts. An entry is appended to recordsInserted either way, null
        /// when nothing was inserted.
        /// </summary>
        private static void InsertRecord(Axapta axapta, IQueryResult data, TransactionLog log,
                                         bool atomicTransaction, bool disableValidation, DataSource datasource,
                                         Dictionary<string, List<AxaptaRecord>> recordsInserted,
                                         bool insertChildRecordsFirst, DataSource parentDataSource,
                                         bool ignoreIfRecordExist, bool doInsert)
        {
            bool insert = false;
            if (parentDataSource != null)
            {
                // Example: a child with output fields A and B, for a row where A is "" and B is
                // null, sets insert to false, so a null entry is appended for that row.
                List<string> fieldNameList = CompanyOperations.GetUploadColumnsWithoutDataAreaId(data).ToList();
                foreach (string fieldName in datasource.OutputFields.Keys)
                {
                    if (fieldNameList.Contains(fieldName))
                    {
                        var fieldValue = data.GetValue(fieldName);
                        if (fieldValue != null && !fieldValue.Equals(string.Empty))
                        {
                            insert = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                insert = true;
            }

            AxaptaRecord axaptaRecord = null;
            if (insert)
            {
                // In parent-first mode the parent's entry for this row already exists, because the
                // caller inserted the primary before its children; that record supplies the
                // child's default values.
                if (parentDataSource != null && !insertChildRecordsFirst)
                {
                    UploadUtility.ResolveDefaultFromParentValues(axapta,
                                                                 datasource,
                                                                 parentDataSource,
                                                                 recordsInserted[parentDataSource.Key][data.Index],
                                                                 data, false);
                }
                else if (parentDataSource == null && insertChildRecordsFirst)
                {
                    UploadUtility.ResolveDefaultFromChildValues(axapta,
                                                                datasource,
                                                                recordsInserted,
                                                                data, false);
                }
                axaptaRecord = InsertRecord(axapta, data, log, datasource, disableValidation, atomicTransaction,
                                            ignoreIfRecordExist, doInsert);
            }

            // Creates the list lazily on the first row a data source reaches, keyed by
            // DataSource.Key to match the lookups above and in the dispose loops.
            List<AxaptaRecord> lstRec;
            if (recordsInserted.ContainsKey(datasource.Key))
            {
                lstRec = recordsInserted[datasource.Key];
            }
            else
            {
                lstRec = new List<AxaptaRecord>();
                recordsInserted.Add(datasource.Key, lstRec);
            }

            lstRec.Add(axaptaRecord);
        }

        /// <summary>
        /// Visits only the direct children of parentDataSource; grandchildren are not walked here.
        /// DoInsert is read from the query on every call and applies only to these child inserts.
        /// </summary>
        private static void InsertChildRecords(Axapta axapta, IQueryResult data, TransactionLog log,
                                               bool atomicTransaction, bool disableValidation,
                                               DataSource parentDataSource,
                                               Dictionary<string, List<AxaptaRecord>> recordsInserted,
                                               bool insertChildRecordsFirst,
                                               bool ignoreIfRecordExist)
        {
            bool doInsert = false;
            if (data.ServerQuery.Attributes.ContainsKey(AtlasQueryAttributeName.DoInsert))
            {
                doInsert = bool.Parse(data.ServerQuery.Attributes[AtlasQueryAttributeName.DoInsert]);
            }
            foreach (DataSource datasource in parentDataSource.ChildDataSources.Values)
            {
                InsertRecord(axapta, data, log, atomicTransaction, disableValidation, datasource,
                             recordsInserted, insertChildRecordsFirst, parentDataSource, ignoreIfRecordExist, doInsert);
            }
        }

        /// <summary>
        /// When ignoreIfRecordExist is set and a record matches the UniqueField values, that record
        /// is returned as is, with nothing written and no counter changed. Otherwise a new record
        /// is created, filled, validated and inserted. The record is returned even when validation
        /// or the insert failed; those outcomes are only visible in the log.
        /// </summary>
        private static AxaptaRecord InsertRecord(Axapta axapta, IQueryResult data, TransactionLog log,
                                                 DataSource dataSource, bool disableValidation, bool atomicTransaction,
                                                 bool ignoreIfRecordExist, bool doInsert)
        {
            AxaptaRecord axaptaRecord = null;
            if (ignoreIfRecordExist)
            {
                // check if the record already exists
                IServerQuery query = new ServerQuery();
                query.QueryType = QueryType.Lookup;
                query.AddDataSource(dataSource);

                CompanyOperations.ClearFiltersExceptDataAreaId(dataSource);

                // Each output field whose UniqueField attribute parses to true becomes a string
                // range holding this row's value, formatted with the current thread culture; a
                // null value becomes an empty string.
                foreach (FieldOutputField ledgerDimensionField in dataSource.OutputFields.Values)
                {
                    bool isUniqueField = false;
                    if (ledgerDimensionField.Attributes.ContainsKey("UniqueField"))
                    {
                        isUniqueField = bool.Parse(ledgerDimensionField.Attributes["UniqueField"]);
                    }
                    if (isUniqueField)
                    {
                        FieldString field = new FieldString((data.GetStringValue(ledgerDimensionField.Key, Thread.CurrentThread.CurrentCulture, "") ?? string.Empty), dataSource, ledgerDimensionField.Name);
                        field.Id = ledgerDimensionField.Id;
                        field.Attributes["Type"] = ledgerDimensionField.Type;
                        // Dictionary.Add throws on a key already present, so this depends on the
                        // clear above having removed the previous row's range.
                        dataSource.RangeFields.Add(ledgerDimensionField.Key, field);
                    }
                }

                QueryBuilderState axQueryBuilderState;
                // GetQuery may add a RecId output field to this data source, because it is the
                // primary data source of the lookup query.
                using (AxaptaObject axaptaObjectQuery = GetQuery(axapta, query, query.PrimaryDataSource, false, out axQueryBuilderState))
                {
                    using (AxaptaObject axaptaObjectQueryRun = axapta.CreateAxaptaObject("QueryRun", axaptaObjectQuery))
                    {
                        // Only the first match is taken; any further records matching the same
                        // unique values are ignored.
                        if ((bool)axaptaObjectQueryRun.Call("Next"))
                        {
                            axaptaRecord =
                                (AxaptaRecord)axaptaObjectQueryRun.Call("get", query.PrimaryDataSource.Id);
                        }
                    }
                }

                // Clears the unique ranges so later rows, and later queries that reuse this
                // DataSource, do not inherit them.
                CompanyOperations.ClearFiltersExceptDataAreaId(dataSource);
            }

            if (axaptaRecord == null)
            {
                // Opens the per-record transaction (non-atomic mode only) before the record is
                // created; each later path ends it with Commit or Abort.
                Begin(axapta, atomicTransaction);
                axaptaRecord = axapta.CreateAxaptaRecord(dataSource.Name);
                // InitValue applies the table's defaults first, so uploaded values set afterwards
                // overwrite them and fields that are not uploaded keep the defaults.
                axaptaRecord.InitValue();

                // Dimension fields are set together by Dimension.UpdateDimensions below instead of
                // one at a time, so the loop skips them.
                List<Field> dimensionFields =
                    ServerUtility.ExtractDimensionFields(axapta,
                                                         dataSource,
                                                         dataSource.OutputFields.Values.Cast<Field>().ToList());

                // Only columns that are both uploaded and output fields of this data source are
                // written; the DataAreaId column is excluded.
                List<string> fieldNameList = CompanyOperations.GetUploadColumnsWithoutDataAreaId(data).ToList();
                foreach (string fieldName in dataSource.OutputFields.Keys)
                {
                    if (fieldNameList.Contains(fieldName))
                    {
                        if (!dimensionFields.Contains(dataSource.OutputFields[fieldName]))
                        {
                            // UpdateField logs and rethrows on failure. The exception leaves this
                            // method, skipping validation and the insert, and the caller's catch
                            // aborts.
                            UpdateField(axapta, data, fieldName, axaptaRecord, atomicTransaction, log);
                        }
                    }
                }

                if (dimensionFields.Count > 0)
                {
                    Dimension.UpdateDimensions(axapta, axaptaRecord, data, dataSource, dimensionFields, log);
                }

                // Validation runs in two stages: the record-level check through the Axapta session
                // first, then the row-level check only if the first logged no error for this row.
                if (!disableValidation)
                {
                    UploadUtility.PerformValidation(axapta, axaptaRecord, data, log);

                    // continue only if no errors exist
                    if (!log.ContainsError(data.Index))
                    {
                        UploadUtility.PerformValidation(data, log);
                    }
                }

                // continue only if no errors exist
                if (!log.ContainsError(data.Index))
                {
                    // insert record
                    try
                    {
                        // DoInsert writes without running the table's overridden insert method,
                        // while Insert runs it; DoInsert is chosen only when the query's DoInsert
                        // attribute is true.
                        if (doInsert)
                        {
                            axaptaRecord.DoInsert();
                        }
                        else
                        {
                            axaptaRecord.Insert();
                        }
                        // InsertedRecords counts only inserts that did not throw.
                        Commit(axapta, atomicTransaction);
                        log.InsertedRecords++;
                    }
                    catch (XppException ex)
                    {
                        // In atomic mode Abort does nothing, and TTSBegin is called here before
                        // the error is logged.
                        if (atomicTransaction)
                        {
                            axapta.TTSBegin();
                        }
                        log.AddErrorMessage(data.Index, ex.ToString());
                        Abort(axapta, atomicTransaction);
                    }
                }
                else
                {
                    // A validation error ends the transaction without writing; the record is still
                    // returned to the caller.
                    Abort(axapta, atomicTransaction);
                }
            }

            return axaptaRecord;
        }

        /// <summary>
        /// Turns the uploaded value into something set_Field accepts. Null becomes a type default;
        /// a NumberSequence field (non-atomic only) gets a generated number; a MethodCall field
        /// gets a static method result; Time becomes an int; an empty numeric becomes zero. Any
        /// changed value is written back into data so that later validation sees it. Every failure
        /// is logged with UPDATE_FIELD_ERROR_MSG and rethrown.
        /// </summary>
        private static void UpdateField(Axapta axapta, IQueryResult data, string key,
                                        AxaptaRecord record, bool atomicTransaction, TransactionLog log)
        {
            // Field metadata, including Id, Type and Attributes, comes from the server query by
            // key and not from the record.
            FieldOutputField field = data.ServerQuery.GetField(key);
            try
            {
                bool convertedValue = false;
                object fieldValue = data.GetValue(key);
                // assign default value if the field value is null
                if (fieldValue == null)
                {
                    // Date and DateTime get a fixed DateTime; every other type, or a missing type,
                    // gets an empty string, which the switch below turns into zero for numeric
                    // types.
                    if (!string.IsNullOrEmpty(field.Type))
                    {
                        if (field.Type.Equals("Date") || field.Type.Equals("DateTime"))
                        {
                            fieldValue = new DateTime(1900, 1, 1);
                        }
                        else
                        {
                            fieldValue = string.Empty;
                        }
                    }
                    else
                    {
                        fieldValue = string.Empty;
                    }

                    convertedValue = true;
                }
                else if (!atomicTransaction && field.Attributes.ContainsKey("NumberSequence"))
                {
                    // convertedValue becomes true even when the attribute parses to false, so the
                    // unchanged value is still written back into data.
                    if (bool.Parse(field.Attributes["NumberSequence"]))
                    {
                        try
                        {
                            // The uploaded value, as a string, is passed to the platform-specific
                            // generator, and the returned number replaces it.
                            if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                            {
                                fieldValue = UploadUtility.GenerateNumberSequenceAx2012(axapta, fieldValue.ToString());
                            }
                            else
                            {
                                fieldValue = UploadUtility.GenerateNumberSequence(axapta, fieldValue.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            // Wraps the failure in an STR_NUMBER_SEQUENCE_ERROR message with the
                            // inner message, field name and uploaded value, keeping the original
                            // as inner exception; the outer catch then logs and rethrows it.
                            throw new Exception(string.Format(UploadUtility.STR_NUMBER_SEQUENCE_ERROR, ex.Message,
                                                              field.Name, fieldValue.ToString()), ex);
                        }
                    }

                    convertedValue = true;
                }
                else if (field.Attributes.ContainsKey("MethodCall"))
                {
                    if (bool.Parse(field.Attributes["MethodCall"]))
                    {
                        // The uploaded value is passed to CallStaticRecordMethod as the method
                        // name on the table named by DsName, and the result as a string becomes
                        // the field value.
                        fieldValue = axapta.CallStaticRecordMethod(field.DsName, fieldValue.ToString()).ToString();
                    }

                    convertedValue = true;
                }

                // Casting object to AtlasType.Time requires the value's runtime type to be Time;
                // any other type throws InvalidCastException, which the catch below logs and
                // rethrows.
                if (field.Type != null && field.Type.Equals("Time") && !fieldValue.Equals(string.Empty))
                {
                    // time conversion
                    int timeValue = (int)(AtlasType.Time)fieldValue;

                    fieldValue = timeValue;
                    convertedValue = true;
                }

                // Empty strings for Enum, Integer, Int64 and Time become int 0, and for Real
                // become double 0. Example: a null Real becomes "" above and then 0d here. Other
                // types keep the empty string.
                if (fieldValue.Equals(string.Empty))
                {
                    switch (field.Type)
                    {
                        case "Enum":
                        case "Integer":
                        case "Int64":
                            fieldValue = 0;
                            convertedValue = true;
                            break;

                        case "Real":
                            fieldValue = 0d;
                            convertedValue = true;
                            break;

                        case "Time":
                            fieldValue = 0;
                            convertedValue = true;
                            break;
                    }
                }

                if (convertedValue)
                {
                    data.Add(key, fieldValue);
                }

                // Sets the value by field id rather than name; Id must already have been resolved
                // on the query field.
                record.set_Field(field.Id, fieldValue);

                // invokes methodName if the field has a MethodName attribute set.
                if (field.Attributes.ContainsKey("MethodName") &&
                    !string.IsNullOrEmpty(field.Attributes["MethodName"]))
                {
                    record.Call(field.Attributes["MethodName"]);
                }
            }
            catch (Exception)
            {
                string fieldLabel = string.Empty;
                if (field.Label != null)
                {
                    fieldLabel = field.Label;
                }
                log.AddErrorMessage(data.Index, string.Format(UPDATE_FIELD_ERROR_MSG, fieldLabel, field.Name));
                throw;
            }
        }

        /// <summary>
        /// Reads the current records matching the query into a DataTable, then matches each
        /// uploaded row on its unique field values. A match is reselected forupdate by RecId,
        /// edited and updated. An unmatched row is inserted when insertRecord is set, otherwise
        /// logged as an error. Without a unique field nothing is processed and a single error is
        /// logged. Child records are written only when InsertChildRecordsFirst is set.
        /// </summary>
        internal static void UpdateRecord(Axapta axapta, IQueryResult data, TransactionLog log,
                                          bool insertRecord, bool atomicTransaction, bool isSingleQueryRequest)
        {
            // Filled only by InsertChildRecords in child-first mode; otherwise it stays empty and
            // the dispose loop below does nothing.
            Dictionary<string, List<AxaptaRecord>> recordsInserted = new Dictionary<string, List<AxaptaRecord>>();

            if ((data != null) && (data.Count() > 0))
            {
                IServerQuery query = data.ServerQuery;

                DataSource primaryDataSource = query.PrimaryDataSource;

                IQueryResult queryResult;
                // The single-query path runs one query per comma-separated filter value so that
                // every listed value is matched on its own.
                if (isSingleQueryRequest)
                {
                    queryResult = RunQueryIndividualRecord(axapta, query);
                }
                else
                {
                    QueryBuilderState axQueryBuilderState;
                    using (AxaptaObject axaptaQueryObject = GetQuery(axapta, query, primaryDataSource, false, out axQueryBuilderState))
                    {
                        using (AxaptaObject axaptaObjectQueryRun = axapta.CreateAxaptaObject("QueryRun", axaptaQueryObject))
                        {
                            queryResult = QueryResultExtractor.GenerateQueryResult(axapta,
                                                                                   axaptaObjectQueryRun,
                                                                                   query, false,
                                                                                   axQueryBuilderState);
                        }
                    }
                }
                // The DataTable is filtered in memory for each uploaded row, so the existing
                // records are queried once per call instead of once per row.
                DataTable dataTable = QueryResultOperations.ToDataTable(queryResult, queryResult.ServerQuery);

                List<string> uniqueFieldKeys = UploadUtility.ExtractUniqueFieldKeys(primaryDataSource);
                if (uniqueFieldKeys.Count == 0)
                {
                    // Logged before the reader is initialised, so it is recorded against whatever
                    // index the reader currently reports.
                    log.AddErrorMessage(data.Index, "At least one unique field is required.");
                    return;
                }

                try
                {
                    bool disableValidation = false;
                    if (query.Attributes.ContainsKey(AtlasQueryAttributeName.DisableValidation))
                    {
                        disableValidation = bool.Parse(query.Attributes[AtlasQueryAttributeName.DisableValidation]);
                    }
                    bool insertChildRecordsFirst = false;
                    if (query.Attributes.ContainsKey(AtlasQueryAttributeName.InsertChildRecordsFirst))
                    {
                        insertChildRecordsFirst = bool.Parse(query.Attributes[AtlasQueryAttributeName.InsertChildRecordsFirst]);
                    }
                    bool ignoreIfRecordExists = false;
                    if (query.Attributes.ContainsKey(AtlasQueryAttributeName.IgnoreIfRecordExist))
                    {
                        ignoreIfRecordExists =
                            bool.Parse(query.Attributes[AtlasQueryAttributeName.IgnoreIfRecordExist]);
                    }

                    data.InitReader();
                    string axaptaDataSourceName = primaryDataSource.Name;
                    // AOT metadata for the primary table supplies the AllowEdit and
                    // ExtendedDataType attributes that decide which fields may be written.
                    var axaptaEntity = AotFactory.AotTable(axapta, axaptaDataSourceName, false);
                    // Dictionary of the enabled status of all the fields in DAX to see if it is enable to update.
                    Dictionary<string, bool> fieldEnableStatus = new Dictionary<string, bool>();
                    // A field counts as editable only if the AOT table has it with an AllowEdit
                    // attribute that is true, or AllowEdit false with the InventDimId extended
                    // data type. Fields absent from the AOT or lacking AllowEdit count as
                    // read-only.
                    foreach (FieldOutputField field in primaryDataSource.OutputFields.Values)
                    {
                        bool enableState = false;
                        if (axaptaEntity.Fields.ContainsKey(field.Name) &&
                            axaptaEntity.Fields[field.Name].Attributes.ContainsKey("AllowEdit"))
                        {
                            enableState = bool.Parse(axaptaEntity.Fields[field.Name].Attributes["AllowEdit"]);
                            if (!enableState)
                            {
                                string extendedDataType;
                                axaptaEntity.Fields[field.Name].Attributes.TryGetValue("ExtendedDataType", out extendedDataType);
                                if (!string.IsNullOrEmpty(extendedDataType) &&
                                    extendedDataType.Equals(INVENT_DIM_ID_EXTENDED_DATA_TYPE))
                                {
                                    enableState = true;
                                }
                            }
                        }
                        // Keyed by output field key, the same keys the upload column loop below
                        // uses to look up a field's status.
                        fieldEnableStatus.Add(field.Key, enableState);
                    }

                    List<Field> dimensionFields =
                        ServerUtility.ExtractDimensionFields(axapta,
                                                            primaryDataSource,
                                                            primaryDataSource.OutputFields.Values.Cast<Field>().ToList());

                    // The following line is to retrieve the primary data source's RecId. data.UniqueFieldColumns filters the primary data source values and action to change Status (agg source code)
                    // from Error to Created after this point of code, where RecId no longer exists (Error Message: Column 'RecId' does not belong to table xxx.
                    string recIdFromDataSource = primaryDataSource.RecId; 
                    while (data.Read())
                    {
                        try
                        {
                            // In child-first mode the children are inserted before matching, and
                            // their values are resolved into the row so the parent update sees
                            // them.
                            if (insertChildRecordsFirst)
                            {
                                InsertChildRecords(axapta, data, log, atomicTransaction, disableValidation,
                                                    primaryDataSource, recordsInserted, insertChildRecordsFirst,
                                                    ignoreIfRecordExists);

                                UploadUtility.ResolveDefaultFromChildValues(axapta,
                                                                            primaryDataSource,
                                                                            recordsInserted,
                                                                            data, false);
                            }

                            // The RowFilter is rebuilt from this row's unique field values on
                            // every iteration, replacing the previous row's filter on the shared
                            // DefaultView.
                            dataTable.DefaultView.RowFilter = UploadUtility.GenerateDataViewFilter(data, uniqueFieldKeys);
                            DataView dataView = dataTable.DefaultView;
                            // Only the first matching DataTable row is used; further matches on
                            // the same unique values are ignored.
                            if (dataView.Count > 0)
                            {

                                Begin(axapta, atomicTransaction);

                                // get record
                                using (AxaptaRecord axParent = axapta.CreateAxaptaRecord(axaptaDataSourceName))
                                {
                                    // %1 is the table placeholder for ExecuteStmt. The RecId comes
                                    // from the DataTable column named by recIdFromDataSource, and
                                    // forupdate is required before calling Update.
                                    string strQuery = "select forupdate * from %1 where %1.recId == " + dataView[0].Row[recIdFromDataSource];

                                    axParent.ExecuteStmt(strQuery);
                                    // If the record is no longer found, the transaction is aborted
                                    // and no message is logged for the row.
                                    if (axParent.Found)
                                    {
                                        List<string> fieldNameList = CompanyOperations.GetUploadColumnsWithoutDataAreaId(data).ToList();
                                        foreach (string fieldName in fieldNameList)
                                        {
                                            // Unique fields identify the record and are not
                                            // rewritten. Dimension fields are set together further
                                            // down, and columns that are not output fields of the
                                            // primary data source are skipped.
                                            if (primaryDataSource.OutputFields.ContainsKey(fieldName) &&
                                                !uniqueFieldKeys.Contains(fieldName) && 
                                                !dimensionFields.Contains(primaryDataSource.OutputFields[fieldName]))
                                            {
                                                if (fieldEnableStatus[fieldName])
                                                {
                                                    UpdateField(axapta, data, fieldName, axParent, atomicTransaction,
                                                                log);
                                                }
                                                else
                                                {
                                                    log.AddWarningMessage(data.Index,
                                                                          string.Format(
                                                                              WRITING_TO_READONLY_FIELD_WARNING,
                                                                              data.ServerQuery.GetField(fieldName).Name));
                                                }
                                            }
                                        }

                                        // Dimension fields are written as a group after the plain
                                        // fields, the same as on insert.
                                        if (dimensionFields.Count > 0)
                                        {
                                            Dimension.UpdateDimensions(
                                                axapta, axParent, data, primaryDataSource, dimensionFields, log);
                                        }

                                        // The same two-stage validation as on insert; the
                                        // row-level check runs only if the record-level check
                                        // logged no error for this row.
                                        if (!disableValidation)
                                        {
                                            UploadUtility.PerformValidation(axapta, axParent, data, log);

                                            // continue only if no errors exist
                                            if (!log.ContainsError(data.Index))
                                            {
                                                UploadUtility.PerformValidation(data, log);
                                            }
                                        }
                                        // continue only if no errors exist
                                        if (!log.ContainsError(data.Index))
                                        {
                                            // update record
                                            try
                                            {
                                                // UpdatedRecords counts only updates that did not
                                                // throw; in atomic mode an X++ exception is followed
                                                // by TTSBegin, since Abort does nothing there.
                                                axParent.Update();
                                                Commit(axapta, atomicTransaction);
                                                log.UpdatedRecords++;
                                            }
                                            catch (XppException ex)
                                            {
                                                if (atomicTransaction)
                                                {
                                                    axapta.TTSBegin();
                                                }
                                                log.AddErrorMessage(data.Index, ex.ToString());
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
                                        Abort(axapta, atomicTransaction);
                                    }
                                }
                            }
                            else
                            {
                                // The primary record is inserted without the existing-record
                                // lookup and with Insert rather than DoInsert; the using block
                                // disposes it right away.
                                if (insertRecord)
                                {
                                    using (AxaptaRecord rec = InsertRecord(axapta, data, log, primaryDataSource, disableValidation, atomicTransaction, false, false))
                                    { }
                                }
                                else
                                {
                                    log.AddErrorMessage(data.Index, "No matching record found. Update failed.");
                                }
                            }
                        }
                        finally
                        {
                            // Indexes each list by data.Index without a bound check; the lists
                            // hold an entry for every row because InsertChildRecords appends one
                            // per child per row.
                            foreach (string key in recordsInserted.Keys)
                            {
                                if (recordsInserted[key][data.Index] != null)
                                    recordsInserted[key][data.Index].Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One exception ends the whole update loop; it is logged against the current
                    // row, and later rows are not processed.
                    Abort(axapta, atomicTransaction);
                    log.AddErrorMessage(data.Index, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Runs the query once per position in the comma-separated filter values and merges the
        /// results. Example: filter A "1,2,3" and filter B "x" give maxCount 3 and three queries
        /// with A set to 1, 2 and 3, each with B "x". Filters with fewer parts than the maximum
        /// keep their full list. The filter values are restored afterwards.
        /// </summary>
        private static IQueryResult RunQueryIndividualRecord(Axapta axapta, IServerQuery query)
        {
            bool processSeperately = false;
            Dictionary<FieldString, List<string>> rowsValues = new Dictionary<FieldString, List<string>>();
            Dictionary<FieldString, string> unsplit = new Dictionary<FieldString, string>();
            
            int maxCount = 0;
            foreach (FieldString filter in CompanyOperations.GetFiltersExceptDataAreaId(query))
            {
                // A null filter value is treated as an empty string, which splits into one empty
                // part.
                string stringList = (filter.Value ?? string.Empty).ToString();
                string[] rows = stringList.Split(',');
                // string.Split always returns at least one element, so this is true for every
                // filter, and the split path runs whenever the query has any filter besides
                // DataAreaId.
                if (rows.Count() > 0)
                {
                    processSeperately = true;
                    unsplit[filter] = stringList;
                    rowsValues[filter] = new List<string>(rows);
                    maxCount = Math.Max(rowsValues[filter].Count, maxCount);
                }
            }

            IQueryResult queryResult;

            if (processSeperately)
            {
                List<IQueryResult> queryResults = new List<IQueryResult>();
                // get all the results
                for (int i = 0; i < maxCount; ++i)
                {
                    // set the filter value
                    foreach (KeyValuePair<FieldString, List<string>> filterBreakDown in rowsValues)
                    {
                        FieldString filter = filterBreakDown.Key;
                        // Only filters with the maximum number of parts are driven one part at a
                        // time; the others are rejoined with commas, which reproduces their
                        // original value.
                        if (filterBreakDown.Value.Count == maxCount)
                        {
                            filter.Value = filterBreakDown.Value[i];
                        }
                        else
                        {
                            filter.Value = string.Join(",", filterBreakDown.Value);
                        }
                    }

                    QueryBuilderState axQueryBuilderState;
                    using (AxaptaObject axaptaQueryObject = GetQuery(axapta, query, query.PrimaryDataSource, false, out axQueryBuilderState))
                    {
                        using (AxaptaObject axaptaObjectQueryRun = axapta.CreateAxaptaObject("QueryRun", axaptaQueryObject))
                        {
                            queryResults.Add(QueryResultExtractor.GenerateQueryResult(axapta,
                                                                                      axaptaObjectQueryRun,
                                                                                      query, false,
                                                                                      axQueryBuilderState));
                        }
                    }

                }

                // restore the filter back to original value
                foreach (KeyValuePair<FieldString, string> kvp in unsplit)
                {
                    // Restoring happens only after every query has run; if one throws, the filters
                    // keep the part they were last set to.
                    kvp.Key.Value = kvp.Value;
                }

                // Merges the results of all the queries into one QueryResult for the same server
                // query.
                queryResult = new QueryResult(query, queryResults);
            }
            else
            {
                // Reached only when the query has no filters besides DataAreaId.
                QueryBuilderState axQueryBuilderState;
                using (AxaptaObject axaptaQueryObject = GetQuery(axapta, query, query.PrimaryDataSource, false, out axQueryBuilderState))
                {
                    using (AxaptaObject axaptaObjectQueryRun = axapta.CreateAxaptaObject("QueryRun", axaptaQueryObject))
                    {
                        queryResult = QueryResultExtractor.GenerateQueryResult(axapta,
                                                                               axaptaObjectQueryRun,
                                                                               query, false,
                                                                               axQueryBuilderState);
                    }
                }
            }
            
            return queryResult;
        }

        /// <summary>
        /// Runs the query itself and deletes every record it returns, through the RecId-based
        /// overload. Only data.ServerQuery is used; the rows of data are not read. Errors are
        /// logged against recordCount, the zero-based position in the query result, and a failing
        /// record does not stop the loop.
        /// </summary>
        internal static void DeleteRecord(Axapta axapta, IQueryResult data, TransactionLog log,
                                          bool atomicTransaction)
        {
            if (data != null)
            {
                IServerQuery query = data.ServerQuery;
                QueryBuilderState axQueryBuilderState;
                using (AxaptaObject axaptaQueryObject = GetQuery(axapta, query, query.PrimaryDataSource, false, out axQueryBuilderState))
                {
                    using (AxaptaObject axaptaObjectQueryRun = axapta.CreateAxaptaObject("QueryRun", axaptaQueryObject))
                    {
                        int axaptaDataSourceId = query.PrimaryDataSource.Id;
                        string axaptaDataSourceName = query.PrimaryDataSource.Name;
                        int recordCount = 0;
                        while ((bool)axaptaObjectQueryRun.Call("Next"))
                        {
                            // get the record
                            Begin(axapta, atomicTransaction);
                            try
                            {
                                using (AxaptaRecord record = (AxaptaRecord)axaptaObjectQueryRun.Call("get", axaptaDataSourceId))
                                {
                                    // Reads RecId through its field number, then parses the boxed
                                    // value's string form to a long before reselecting the record
                                    // forupdate.
                                    DeleteRecord(long.Parse(record.get_Field(ServerUtility.FieldNum(axaptaDataSourceName, "RecId", axapta)).ToString()
                                        ), recordCount, query, axapta, atomicTransaction, axaptaDataSourceName, log);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Ends this record's transaction, logs, and continues with the
                                // next record from the QueryRun.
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
        /// Same as DeleteRecord, but the records to delete come from RunQueryIndividualRecord, so
        /// comma-separated filter values are queried one value at a time. Each RecId is read from
        /// the result column named by PrimaryDataSource.RecId.
        /// </summary>
        internal static void DeleteRecordAccurate(Axapta axapta, IQueryResult data, TransactionLog log, bool atomicTransaction)
        {
            if (data != null)
            {
                IServerQuery query = data.ServerQuery;

                string axaptaDataSourceName = query.PrimaryDataSource.Name;
                int recordCount = 0;

                IQueryResult res = RunQueryIndividualRecord(axapta, query);

                axaptaDataSourceName = query.PrimaryDataSource.Name;
                recordCount = 0;
                res.InitReader();
                while (res.Read())
                {
                    
                    // get the record
                    Begin(axapta, atomicTransaction);
                    try
                    {
                        // Casting object to long unboxes, which needs a boxed long; any other
                        // value type throws, and the catch logs it against recordCount.
                        DeleteRecord(
                            (long)res.GetValue(query.PrimaryDataSource.RecId), recordCount, query, axapta,
                            atomicTransaction, axaptaDataSourceName, log);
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
        /// Reselects the record forupdate by RecId and deletes it only if it is found and
        /// ValidateDelete returns true. The UserExtensionDeleteMethodFlag attribute picks DoDelete,
        /// which skips the table's overridden delete method, instead of Delete. Otherwise it aborts
        /// and logs the infolog text against recordCount.
        /// </summary>
        private static void DeleteRecord(long recId, int recordCount, IServerQuery query, Axapta axapta,
                                         bool atomicTransaction, string dataSourceName, TransactionLog log)
        {
            using (AxaptaRecord record = axapta.CreateAxaptaRecord(dataSourceName))
            {
                string strQuery = "select forupdate * from %1 where %1.recid == " + recId;

                record.ExecuteStmt(strQuery);
                // The && operator skips ValidateDelete when the record is not found.
                if (record.Found && record.ValidateDelete())
                {
                    bool deleteFlag = false;
                    if (query.Attributes.ContainsKey(AtlasQueryAttributeName.UserExtensionDeleteMethodFlag))
                    {
                        deleteFlag = bool.Parse(query.Attributes[AtlasQueryAttributeName.UserExtensionDeleteMethodFlag]);
                    }
                    // delete data
                    if (deleteFlag)
                    {
                        record.DoDelete();
                    }
                    else
                    {
                        record.Delete();
                    }

                    Commit(axapta, atomicTransaction);
                    // DeletedRecords counts each record deleted; in atomic mode the commit is left
                    // to the caller.
                    log.DeletedRecords++;
                }
                else
                {
                    Abort(axapta, atomicTransaction);
                    // The session's infolog text is used as the error message, covering both a
                    // record that is gone and a failed ValidateDelete.
                    log.AddErrorMessage(recordCount, UploadUtility.GetInfoLog(axapta));
                }
            }
        }

        /// <summary>
        /// Abort, Commit and Begin do nothing in atomic mode, leaving the whole batch in one
        /// transaction that the caller controls. In non-atomic mode they bracket each record with
        /// TTS calls.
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
        /// Builds an X++ Query: a Query-type data source instantiates the named AOT query, and any
        /// other type gets an empty Query filled from the DataSource tree. Cross-company ranges are
        /// added last. The caller owns the returned object and must dispose it; on any exception
        /// the partly built Query is disposed and the exception rethrown.
        /// </summary>
        internal static AxaptaObject GetQuery(Axapta axapta, IServerQuery query, DataSource dataSource, bool summaryReport, out QueryBuilderState axQueryState)
        {
            AxaptaObject axaptaQuery = null;
            axQueryState = new QueryBuilderState();
            try
            {
                // RecId is a mandatory field, therefore it is not specified in field list. Get it explicitly.
                if (!summaryReport && dataSource.Key.Equals(query.PrimaryDataSource.Key) &&
                    !dataSource.OutputFields.ContainsKey(dataSource.RecId))
                {
                    // Created without aggregation and typed Int64, with its Id resolved from the
                    // table through FieldNum.
                    FieldOutputField recIdField = FieldOutputField.Create("RecId",
                                                                          Aggregation.None,
                                                                          false, "Int64", dataSource);
                    recIdField.Id = ServerUtility.FieldNum(dataSource.Name, "RecId", axapta);
                    dataSource.OutputFields.Add(dataSource.RecId, recIdField);
                }

                // create a new query
                DataSourceType queryType = dataSource.DataSourceType;

                // For an AOT query, the ranges, fields and joins come from the query definition,
                // and axQueryState stays empty.
                if (queryType == DataSourceType.Query)
                {
                    axaptaQuery = axapta.CreateAxaptaObject("Query", dataSource.Name);
                }
                else
                {
                    axaptaQuery = axapta.CreateAxaptaObject("Query");
                    CreateDataSource(axapta, axaptaQuery, query, dataSource, axQueryState);
                }

                AddCrossCompanyQuery(axaptaQuery, query);
            }
            catch (Exception)
            {
                if (axaptaQuery != null)
                {
                    axaptaQuery.Dispose();
                }
                throw;
            }

            return axaptaQuery;
        }

        /// <summary>
        /// Same as GetQuery, but always for the primary data source, without adding RecId. Its
        /// QueryBuilderState is local and discarded, so no field positions reach the caller.
        /// </summary>
        internal static AxaptaObject GetQueryBalance(Axapta axapta, IServerQuery query)
        {
            AxaptaObject axaptaQuery = null;
            try
            {
                // create a new query
                DataSourceType queryType = query.PrimaryDataSource.DataSourceType;

                if (queryType == DataSourceType.Query)
                {
                    axaptaQuery = axapta.CreateAxaptaObject("Query", query.PrimaryDataSource.Name);
                }
                else
                {
                    axaptaQuery = axapta.CreateAxaptaObject("Query");
                    QueryBuilderState axQueryState = new QueryBuilderState();
                    CreateDataSource(axapta, axaptaQuery, query, query.PrimaryDataSource, axQueryState);
                }

                AddCrossCompanyQuery(axaptaQuery, query);
            }
            catch (Exception)
            {
                if (axaptaQuery != null)
                {
                    axaptaQuery.Dispose();
                }
                throw;
            }

            return axaptaQuery;
        }

        /// <summary>
        /// Implements cross-company lookup.
        /// </summary>
        private static void AddCrossCompanyQuery(AxaptaObject axQuery, IServerQuery query)
        {
            // dataAreaId may hold a comma-separated list. Example: "a,,b" enables cross-company
            // and adds ranges for a and b, skipping the empty part. Nothing is added when the
            // query is not cross-company for this server version or the id is empty.
            string dataAreaId = CompanyOperations.GetDataAreaId(query);
            if (query.IsCrossCompany(AtlasServerService.Version()) && !string.IsNullOrEmpty(dataAreaId))
            {
                axQuery.Call("allowCrossCompany", true);
                foreach (string singleDataAreaId in dataAreaId.Split(','))
                {
                    if (!string.IsNullOrEmpty(singleDataAreaId))
                    {
                        axQuery.Call("addCompanyRange", singleDataAreaId);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the root data source and registers it in queryState. BuildDataSource then builds
        /// the whole tree, and the sort or group-by setup for every query field follows, with each
        /// field's data source found through getQbds. Sorting runs last because it needs every data
        /// source in the tree already registered.
        /// </summary>
        private static void CreateDataSource(Axapta axapta, AxaptaObject inAxaptaQuery, IServerQuery query,
                                             DataSource dataSource, QueryBuilderState queryState)
        {
            bool hasAggregation = query.HasAggregation();
            AxaptaObject axQueryBuildDataSource =
                (AxaptaObject)inAxaptaQuery.Call("AddDataSource", dataSource.Id);

            queryState.AddDataSource(dataSource);

            queryState.AddQueryBuildDataSource(dataSource, axQueryBuildDataSource);

            // build the data source
            BuildDataSource(axQueryBuildDataSource, dataSource, query, axapta, queryState);

            // add sort fields
            if (query.Fields != null && query.Fields.Count() > 0)
            {

                // Fields whose attributes contain ExcludeAsSortFields are skipped whatever the
                // attribute's value.
                foreach (FieldOutputField field in query.Fields)
                {
                    if (!field.Attributes.ContainsKey("ExcludeAsSortFields"))
                    {
                        AxaptaObject axQueryBuilderDataSource =
                            queryState.getQbds(field.DataSourceKey);

                        // Without aggregation a field is sorted only when it has a sort order.
                        // Ax2012 uses addSortField and other platforms addOrderByField, both
                        // taking the SortOrder as an int.
                        if (!hasAggregation && field.SortOrder != SortOrder.None)
                        {
                            axQueryBuilderDataSource.Call(AtlasServerService.Version().Equals(DataPlatform.Ax2012) ? "addSortField" : "addOrderByField",
                                                          field.Id, (int)field.SortOrder);
                        }
                        else if (hasAggregation)
                        {
                            // if user wants to perform aggregation, the group by field has to be added in
                            // even when the results do not have to be sorted
                            if (field.Aggregation.Equals(Aggregation.None))
                            {
                                if (AtlasServerService.Version().Equals(DataPlatform.Ax2012))
                                {
                                    // On Ax2012 the SortOrder is passed as is, and orderMode
                                    // group-by is set only for non-Select queries.
                                    axQueryBuilderDataSource.Call("addSortField", field.Id, (int)field.SortOrder);

                                    // add group by field for all but select queries
                                    if (query.QueryType != QueryType.Select)
                                    {
                                        axQueryBuilderDataSource.Call("orderMode", ORDER_MODE_GROUP_BY);
                                    }
                                }
                                else
                                {
                                    // On other platforms Ascending maps to 0 and every other
                                    // SortOrder, None included, to 1. The field is also added as a
                                    // group-by field, and orderMode is set for every query type.
                                    axQueryBuilderDataSource.Call(
                                                      "addOrderByField", field.Id,
                                                      field.SortOrder == SortOrder.Ascending
                                                          ? 0
                                                          : 1);

                                    axQueryBuilderDataSource.Call("addGroupByField", field.Id);

                                    axQueryBuilderDataSource.Call("orderMode", ORDER_MODE_GROUP_BY);
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Create child data sources
        /// </summary>
        private static void CreateChildDataSources(Axapta axapta, DataSource parentDataSource, AxaptaObject axParentDataSource,
                                                   IServerQuery query, QueryBuilderState queryState)
        {
            // Children are added depth first: each child's QBDS is created, registered and fully
            // built, its own children included, before the link to its parent is set. A child
            // whose ParentFieldName is a dimension field of the parent's AOT entity is skipped
            // here.
            foreach (DataSource childDataSource in parentDataSource.ChildDataSources.Values)
            {
                // Skip child datasource created with dimension array field names to avoid having to join with DimensionAttributeValueSetItem view
                if (ServerUtility.DataSourceAot(axapta, parentDataSource).Fields.Values.Where(ServerUtility.IsDimensionField)
                                  .Select(field => field.Attributes["Name"]).Contains(childDataSource.ParentFieldName))
                    continue;

                AxaptaObject axChildQuerybuildDataSource =
                    (AxaptaObject)axParentDataSource.Call("AddDataSource", childDataSource.Id);
                queryState.AddDataSource(childDataSource);
                queryState.AddQueryBuildDataSource(childDataSource, axChildQuerybuildDataSource);
                BuildDataSource(axChildQuerybuildDataSource, childDataSource, query, axapta, queryState);

                // link the data sources
                if (parentDataSource != null)
                {
                    // add the relation
                    string sourceName = childDataSource.ParentDataSourceName;
                    string sourceFieldName = childDataSource.ParentFieldName;
                    string targetFieldName = childDataSource.RelatedFieldName;
                    string destName = childDataSource.Name;
                    bool relationJoin = childDataSource.IsRelationJoin;

                    // Join and fetch modes come straight from the child's enums, cast to int.
                    axChildQuerybuildDataSource.Call("joinMode", (int)childDataSource.JoinMode);
                    axChildQuerybuildDataSource.Call("fetchMode", (int)childDataSource.FetchMode);

                    // A plain join links the parent field to the child's RelatedFieldName,
                    // resolving both field ids through FieldNum by table name.
                    if (!relationJoin)
                    {
                        int sourceFieldId = ServerUtility.FieldNum(sourceName, sourceFieldName, axapta);
                        int destFieldId = ServerUtility.FieldNum(destName, targetFieldName, axapta);

                        axChildQuerybuildDataSource.Call("AddLink", sourceFieldId, destFieldId);
                    }
                    else
                    {
                        using (AxaptaObject axRelation
                            = axapta.CreateAxaptaObject("DictRelation", parentDataSource.Id))
                        {
                            // In a relation join, ParentFieldName holds the relation name, which
                            // is loaded from the parent table's DictRelation; that object is
                            // disposed once addRelation has taken it.
                            string relationName = sourceFieldName;
                            axRelation.Call("loadNameRelation", relationName);
                            axChildQuerybuildDataSource.Call("addRelation", axRelation);
                        }
                    }

                    // Dimension array filters are applied only on the Ax2012 and Ax2009 platforms.
                    if (AtlasServerService.Version().Equals(DataPlatform.Ax2012) || AtlasServerService.Version().Equals(DataPlatform.Ax2009))
                    {
                        AddDimensionArrayFilters(axapta, parentDataSource, axChildQuerybuildDataSource, childDataSource);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the parent field named by ParentFieldName has the Dimension extended data
        /// type and that EDT is found in the AOT. It then takes the array element index (default
        /// "1"), and for each relation of that element whose table is this child, adds a range on
        /// RelatedField set to the relation's Value. The first relation that points to another
        /// table ends the method.
        /// </summary>
        private static void AddDimensionArrayFilters(Axapta axapta, DataSource parentDataSource, AxaptaObject axDataSource, DataSource dataSource)
        {
            // Captures the digits in brackets after a bracket-free prefix: "Dimension[2]" yields
            // "2"; a name without brackets does not match, and the index falls back to "1".
            var indexedRegex = new Regex(@"^[^\[\]]+\[(\d+)\]", RegexOptions.Compiled);
            EntityField dimArrayField;
            // Case-insensitive lookup by field name; ToDictionary throws if two AOT fields share a
            // name when case is ignored.
            ServerUtility.DataSourceAot(axapta, parentDataSource).Fields.Values
                         .Where(field => field.Attributes.ContainsKey("Name"))
                         .ToDictionary(field => field.Attributes["Name"], StringComparer.InvariantCultureIgnoreCase)
                         .TryGetValue(dataSource.ParentFieldName, out dimArrayField);

            if (dimArrayField != null)
            {
                string extendedDataTypeName;

                dimArrayField.Attributes.TryGetValue("ExtendedDataType", out extendedDataTypeName);

                // A field without an extended data type adds no filters.
                if (!string.IsNullOrEmpty(extendedDataTypeName))
                {
                    if (!extendedDataTypeName.Equals("Dimension", StringComparison.InvariantCultureIgnoreCase))
                        return;

                    Entity extendedDataTypeAot = AotFactory.AotExtendedDataType(axapta, extendedDataTypeName, AtlasServerService.Version());

                    // Make sure the extended data type exists
                    if (extendedDataTypeAot != null)
                    {
                        EntityField dimArrayFieldInfo;
                        string dimArrayFieldName;
                        // Use regex to extract the array index of the dimension, if not found default to 1
                        Match dimensionArrayMatch = indexedRegex.Match(dataSource.ParentFieldName);

                        if (dimensionArrayMatch.Success)
                        {
                            dimArrayFieldName = dimensionArrayMatch.Groups[1].Value;
                        }
                        else
                        {
                            dimArrayFieldName = "1";
                        }

                        // Get the array field associated to the extended data type
                        extendedDataTypeAot.Fields.TryGetValue(dimArrayFieldName, out dimArrayFieldInfo);

                        // Get any relation in the array field
                        if (dimArrayFieldInfo != null)
                        {
                            foreach (EntityRelation relation in dimArrayFieldInfo.Relations)
                            {
                                string table;
                                relation.Attributes.TryGetValue("Table", out table);

                                // Stop if the relation refers to a different data source
                                if (!string.IsNullOrEmpty(table))
                                {
                                    if (!table.Equals(dataSource.Name, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        return;
                                    }

                                    string relatedFieldSourceName;
                                    relation.Attributes.TryGetValue("RelatedField", out relatedFieldSourceName);
                                    if (!string.IsNullOrEmpty(relatedFieldSourceName))
                                    {
                                        string relationFilterValue;
                                        relation.Attributes.TryGetValue("Value", out relationFilterValue);

                                        // Add filter range to data source (unless it is already there) otherwise first link might refer to the wrong relation
                                        if (!string.IsNullOrEmpty(relationFilterValue) && !CompanyOperations.GetFiltersExceptDataAreaId(dataSource).Any(filter => filter.Name.Equals(relationFilterValue)))
                                        {
                                            // Skipped when the data source already has a filter
                                            // whose Name equals the relation's Value; the range
                                            // itself is placed on the field named by RelatedField.
                                            using (AxaptaObject axRange = (AxaptaObject)axDataSource.Call("AddRange", ServerUtility.FieldNum(dataSource.Name, relatedFieldSourceName, axapta)))
                                            {
                                                axRange.Call("value", relationFilterValue);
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
        /// Runs only on Ax2012, through BuildDataSource. For every ledger dimension field among the
        /// outputs or filters, it joins a DimensionAttributeLevelValueView data source under the
        /// parent. The join has a DimensionAttribute range, an optional DisplayValue range, a join
        /// mode chosen from the filter, and a link to ValueCombinationRecId. Child data sources
        /// whose ParentFieldName names that field are joined to the view on DisplayValue.
        /// </summary>
        private static void AddLedgerDimensions(Axapta axapta, DataSource parentDataSource,
                                                AxaptaObject axParentDataSource,
                                                IServerQuery query, QueryBuilderState queryState)
        {
            List<Field> parentDataSourceFilters =
                CompanyOperations.GetFiltersExceptDataAreaId(parentDataSource).Cast<Field>().ToList();

            // Keyed by field name; ToDictionary throws if two filters share a name.
            Dictionary<string, Field> filtersLedgerDimensionFields = ServerUtility
                                                                                .ExtractLedgerDimensionFields(
                                                                                axapta, parentDataSource,
                                                                                parentDataSourceFilters)
                                                                                .ToDictionary(field => field.Name,
                                                                                              field => field);

            IList<Field> outputFieldLedgerDimensionFields = ServerUtility
                                                                .ExtractLedgerDimensionFields(
                                                                axapta, parentDataSource,
                                                                parentDataSource.OutputFields.Values.Cast<Field>()
                                                                            .ToList());
            Dictionary<string, Field> ledgerDimensionFields =
                outputFieldLedgerDimensionFields.Cast<FieldOutputField>()
                                                .ToDictionary(
                                                    ledgerDimensionField => ledgerDimensionField.Name,
                                                    ledgerDimensionField => (Field)ledgerDimensionField);

            // Output fields come first, and a filter field is added only when no output field has
            // its name, so each ledger dimension is joined once.
            foreach (KeyValuePair<string, Field> kvp in filtersLedgerDimensionFields)
            {
                if (!ledgerDimensionFields.ContainsKey(kvp.Key))
                {
                    ledgerDimensionFields.Add(kvp.Key, kvp.Value);
                }
            }

            foreach (Field ledgerDimensionField in ledgerDimensionFields.Values)
            {
                using (AxaptaObject axDimensionAttributeLevelValueData =
                    (AxaptaObject)
                    axParentDataSource.Call("AddDataSource",
                                            ServerUtility.TableName2Id("DimensionAttributeLevelValueView", axapta)))
                {
                    bool hasFilters = false;
                    bool hasEmptyFilter = false;

                    // add the range for the dimension attribute
                    using (AxaptaObject axDimAttributeRange =
                        (AxaptaObject)
                        axDimensionAttributeLevelValueData.Call("AddRange",
                                                                ServerUtility.FieldNum("DimensionAttributeLevelValueView",
                                                                                       "DimensionAttribute", axapta)))
                    {
                        Entity parentEntity = parentDataSource.DataSourceType.Equals(DataSourceType.Table)
                                                  ? AotFactory.AotTable(axapta, parentDataSource.Name, false)
                                                  : AotFactory.AotView(axapta, parentDataSource.Name, false);
                        // The AOT field's DimensionAttributeRecId limits the view to the attribute
                        // behind this ledger dimension field.
                        axDimAttributeRange.Call("value",
                                                 parentEntity.Fields[ledgerDimensionField.Name].Attributes[
                                                     "DimensionAttributeRecId"]);
                    }


                    // add the filter for the field (if necessary)
                    if (filtersLedgerDimensionFields.ContainsKey(ledgerDimensionField.Name))
                    {
                        // The filter text is trimmed. Empty means a NoExists join (records without
                        // that dimension value), "*" means no range and an outer join, and any
                        // other text adds a DisplayValue range with an inner join. Example: a
                        // filter of "  " trims to "" and gives the NoExists join.
                        string fieldValue =
                            filtersLedgerDimensionFields[ledgerDimensionField.Name].ToString().Trim();
                        if (string.IsNullOrEmpty(fieldValue))
                        {
                            hasEmptyFilter = true;
                        }
                        else if (!fieldValue.Equals("*"))
                        {
                            using (AxaptaObject axDisplayValue =
                                (AxaptaObject)
                                axDimensionAttributeLevelValueData.Call("AddRange",
                                                                        ServerUtility.FieldNum(
                                                                            "DimensionAttributeLevelValueView",
                                                                            "DisplayValue", axapta)))
                            {
                                axDisplayValue.Call("value", fieldValue);
                                hasFilters = true;
                            }
                        }
                    }

                    using (AxaptaObject axFields = (AxaptaObject)axDimensionAttributeLevelValueData.Call("Fields"))
                    {
                        // DisplayValue is selected only for non-Select queries.
                        if (!query.QueryType.Equals(QueryType.Select))
                        {
                            axFields.Call("addField",
                                          ServerUtility.FieldNum("DimensionAttributeLevelValueView", "DisplayValue",
                                                                 axapta));
                        }

                        if (query.HasAggregation())
                        {
                            if (!query.QueryType.Equals(QueryType.Select))
                            {
                                // With aggregation, DisplayValue is grouped on only when the field
                                // is an output field, not one that appears only as a filter.
                                if (
                                    outputFieldLedgerDimensionFields.Where(
                                        field => field.Name.Equals(ledgerDimensionField.Name)).Count() > 0)
                                {
                                    axDimensionAttributeLevelValueData.Call("addSortField",
                                                                            ServerUtility.FieldNum(
                                                                            "DimensionAttributeLevelValueView",
                                                                            "DisplayValue",
                                                                            axapta), (int)SortOrder.Ascending);

                                    axDimensionAttributeLevelValueData.Call("orderMode", ORDER_MODE_GROUP_BY);
                                }
                            }
                        }

                        // update the join mode
                        if (hasEmptyFilter)
                        {
                            axDimensionAttributeLevelValueData.Call("joinMode", NO_EXISTS_JOIN);
                            axDimensionAttributeLevelValueData.Call("fetchMode", ONE_TO_ONE);
                        }
                        else if (hasFilters)
                        {
                            axDimensionAttributeLevelValueData.Call("joinMode", INNER_JOIN);
                            axDimensionAttributeLevelValueData.Call("fetchMode", ONE_TO_ONE);
                        }
                        else
                        {
                            axDimensionAttributeLevelValueData.Call("joinMode", OUTER_JOIN);
                            axDimensionAttributeLevelValueData.Call("fetchMode", ONE_TO_ONE);
                        }

                        // add the link
                        Entity parentEntity = parentDataSource.DataSourceType.Equals(DataSourceType.Table)
                                                  ? AotFactory.AotTable(axapta, parentDataSource.Name, false)
                                                  : AotFactory.AotView(axapta, parentDataSource.Name, false);
                        // Links the parent column named by the AOT field's DimensionFieldName
                        // attribute, resolved to that field's Name, to the view's
                        // ValueCombinationRecId.
                        axDimensionAttributeLevelValueData.Call("AddLink",
                                                                ServerUtility.FieldNum(parentDataSource.Name, parentEntity.Fields[parentEntity.Fields[ledgerDimensionField.Name].Attributes["DimensionFieldName"]].Attributes["Name"], axapta),
                                                                ServerUtility.FieldNum("DimensionAttributeLevelValueView",
                                                                                       "ValueCombinationRecId", axapta));
                    }

                    // Registers the field against a DataSource for the view with id -1, recording
                    // where its value sits in the query results.
                    queryState.AddFieldTableIndex(ledgerDimensionField,
                                                  DataSource.Create(DataSourceType.Table,
                                                                    "DimensionAttributeLevelValueView", "", -1));

                    // These children hang under the view rather than under the parent, are linked
                    // from DisplayValue to their RelatedFieldName, and are not registered with
                    // AddQueryBuildDataSource.
                    foreach (DataSource dataSource in
                        parentDataSource.ChildDataSources.Values.Where(
                            dataSource => dataSource.ParentFieldName.Equals(ledgerDimensionField.Name)))
                    {
                        using (AxaptaObject axChildQuerybuildDataSource =
                            (AxaptaObject)
                            axDimensionAttributeLevelValueData.Call("AddDataSource",
                                                                    ServerUtility.TableName2Id(dataSource.Name, axapta)))
                        {
                            BuildDataSource(axChildQuerybuildDataSource, dataSource, query, axapta, queryState);

                            string sourceName = "DimensionAttributeLevelValueView";
                            string sourceFieldName = "DisplayValue";
                            string targetFieldName = dataSource.RelatedFieldName;
                            string destName = dataSource.Name;

                            axChildQuerybuildDataSource.Call("joinMode", (int)dataSource.JoinMode);
                            axChildQuerybuildDataSource.Call("fetchMode", (int)dataSource.FetchMode);

                            int sourceFieldId = ServerUtility.FieldNum(sourceName, sourceFieldName, axapta);
                            int destFieldId = ServerUtility.FieldNum(destName, targetFieldName, axapta);

                            axChildQuerybuildDataSource.Call("AddLink", sourceFieldId, destFieldId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does for default dimensions what AddLedgerDimensions does for ledger dimensions, and
        /// runs only on Ax2012. It uses DimensionAttributeValueSetItemView and links the parent's
        /// dimension field to DimensionAttributeValueSet. Join modes follow the filter the same
        /// way: empty means NoExists, "*" or no filter means outer, and any other value means inner
        /// with a DisplayValue range.
        /// </summary>
        private static void AddDefaultDimensions(Axapta axapta, DataSource parentDataSource,
                                                 AxaptaObject axParentDataSource,
                                                 IServerQuery query, QueryBuilderState queryState)
        {
            List<Field> parentDataSourceFilters =
                CompanyOperations.GetFiltersExceptDataAreaId(parentDataSource).Cast<Field>().ToList();

            // Keyed by field name; ToDictionary throws if two filters share a name.
            Dictionary<string, Field> filtersDefaultDimensionFields = ServerUtility
                                                                                .ExtractDefaultDimensionFields(
                                                                                axapta, parentDataSource,
                                                                                parentDataSourceFilters)
                                                                                .ToDictionary(field => field.Name,
                                                                                              field => field);

            IList<Field> outputFieldDefaultDimensionFields = ServerUtility.ExtractDefaultDimensionFields(
                axapta, parentDataSource, parentDataSource.OutputFields.Values.Cast<Field>().ToList());

            Dictionary<string, Field> defaultDimensionFields =
                outputFieldDefaultDimensionFields.Cast<FieldOutputField>().ToDictionary(
                    defaultDimensionField => defaultDimensionField.Name,
                    defaultDimensionField => (Field)defaultDimensionField);

            // Output fields take precedence; a filter field is added only when no output field has
            // the same name.
            foreach (KeyValuePair<string, Field> kvp in filtersDefaultDimensionFields)
            {
                if (!defaultDimensionFields.ContainsKey(kvp.Key))
                {
                    defaultDimensionFields.Add(kvp.Key, kvp.Value);
                }
            }

            foreach (Field defaultDimensionField in defaultDimensionFields.Values)
            {
                using (AxaptaObject axDimensionAttributeLevelValueData =
                    (AxaptaObject)
                    axParentDataSource.Call("AddDataSource",
                                            ServerUtility.TableName2Id("DimensionAttributeValueSetItemView", axapta)))
                {
                    bool hasFilters = false;
                    bool hasEmptyFilter = false;

                    // add the range for the dimension attribute
                    using (AxaptaObject axDimAttributeRange =
                        (AxaptaObject)
                        axDimensionAttributeLevelValueData.Call("AddRange",
                                                                ServerUtility.FieldNum(
                                                                    "DimensionAttributeValueSetItemView",
                                                                    "DimensionAttribute", axapta)))
                    {
                        Entity parentEntity = parentDataSource.DataSourceType.Equals(DataSourceType.Table)
                                                  ? AotFactory.AotTable(axapta, parentDataSource.Name, false)
                                                  : AotFactory.AotView(axapta, parentDataSource.Name, false);
                        // The AOT field's DimensionAttributeRecId limits the view to this
                        // dimension attribute.
                        axDimAttributeRange.Call("value",
                                                 parentEntity.Fields[defaultDimensionField.Name].Attributes[
                                                     "DimensionAttributeRecId"]);
                    }


                    // add the filter for the field (if necessary)
                    if (filtersDefaultDimensionFields.ContainsKey(defaultDimensionField.Name))
                    {
                        // Trim never returns null, so the Equals check below gives the same result
                        // as the IsNullOrEmpty check used for ledger dimensions.
                        string fieldValue =
                            filtersDefaultDimensionFields[defaultDimensionField.Name].ToString().Trim();
                        if (fieldValue.Equals(string.Empty))
                        {
                            hasEmptyFilter = true;
                        }
                        else if (!fieldValue.Equals("*"))
                        {
                            using (AxaptaObject axDisplayValue =
                                (AxaptaObject)
                                axDimensionAttributeLevelValueData.Call("AddRange",
                                                                        ServerUtility.FieldNum(
                                                                            "DimensionAttributeValueSetItemView",
                                                                            "DisplayValue", axapta)))
                            {
                                axDisplayValue.Call("value", fieldValue);
                                hasFilters = true;
                            }
                        }
                    }

                    using (AxaptaObject axFields = (AxaptaObject)axDimensionAttributeLevelValueData.Call("Fields"))
                    {
                        if (!query.QueryType.Equals(QueryType.Select))
                        {
                            axFields.Call("addField",
                                          ServerUtility.FieldNum("DimensionAttributeValueSetItemView", "DisplayValue",
                                                                 axapta));
                        }

                        // Group-by on DisplayValue applies only to non-Select aggregate queries
                        // where the field is an output field.
                        if (query.HasAggregation())
                        {
                            if (!query.QueryType.Equals(QueryType.Select))
                            {
                                if (
                                    outputFieldDefaultDimensionFields.Where(
                                        field => field.Name.Equals(defaultDimensionField.Name)).Count() > 0)
                                {
                                    axDimensionAttributeLevelValueData.Call("addSortField",
                                                                            ServerUtility.FieldNum(
                                                                                "DimensionAttributeValueSetItemView",
                                                                                "DisplayValue",
                                                                                axapta), (int)SortOrder.Ascending);

                                    axDimensionAttributeLevelValueData.Call("orderMode", ORDER_MODE_GROUP_BY);
                                }
                            }
                        }

                        // update the join mode
                        if (hasEmptyFilter)
                        {
                            axDimensionAttributeLevelValueData.Call("joinMode", NO_EXISTS_JOIN);
                            axDimensionAttributeLevelValueData.Call("fetchMode", ONE_TO_ONE);
                        }
                        else if (hasFilters)
                        {
                            axDimensionAttributeLevelValueData.Call("joinMode", INNER_JOIN);
                            axDimensionAttributeLevelValueData.Call("fetchMode", ONE_TO_ONE);
                        }
                        else
                        {
                            axDimensionAttributeLevelValueData.Call("joinMode", OUTER_JOIN);
                            axDimensionAttributeLevelValueData.Call("fetchMode", ONE_TO_ONE);
                        }

                        // add the link
                        Entity parentEntity = parentDataSource.DataSourceType.Equals(DataSourceType.Table)
                                                  ? AotFactory.AotTable(axapta, parentDataSource.Name, false)
                                                  : AotFactory.AotView(axapta, parentDataSource.Name, false);
                        // Links the parent column named through the AOT field's DimensionFieldName
                        // attribute to the view's DimensionAttributeValueSet.
                        axDimensionAttributeLevelValueData.Call("AddLink",
                                                                ServerUtility.FieldNum(parentDataSource.Name,
                                                                                       parentEntity.Fields[parentEntity.Fields[defaultDimensionField.Name].Attributes["DimensionFieldName"]].Attributes[
                                                                                           "Name"], axapta),
                                                                ServerUtility.FieldNum(
                                                                    "DimensionAttributeValueSetItemView",
                                                                    "DimensionAttributeValueSet", axapta));
                    }

                    // Registers the field against a DataSource for the view with id -1, recording
                    // where its value is read from in the results.
                    queryState.AddFieldTableIndex(defaultDimensionField,
                                                  DataSource.Create(DataSourceType.Table,
                                                                    "DimensionAttributeValueSetItemView", "", -1));

                    // Children tied to this default dimension are joined under the view on
                    // DisplayValue instead of directly under the parent.
                    foreach (DataSource dataSource in
                        parentDataSource.ChildDataSources.Values.Where(
                            dataSource => dataSource.ParentFieldName.Equals(defaultDimensionField.Name)))
                    {
                        using (AxaptaObject axChildQuerybuildDataSource =
                            (AxaptaObject)
                            axDimensionAttributeLevelValueData.Call("AddDataSource",
                                                                    ServerUtility.TableName2Id(dataSource.Name, axapta)))
                        {
                            BuildDataSource(axChildQuerybuildDataSource, dataSource, query, axapta, queryState);

                            string sourceName = "DimensionAttributeValueSetItemView";
                            string sourceFieldName = "DisplayValue";
                            string targetFieldName = dataSource.RelatedFieldName;
                            string destName = dataSource.Name;

                            axChildQuerybuildDataSource.Call("joinMode", (int)dataSource.JoinMode);
                            axChildQuerybuildDataSource.Call("fetchMode", (int)dataSource.FetchMode);

                            int sourceFieldId = ServerUtility.FieldNum(sourceName, sourceFieldName, axapta);
                            int destFieldId = ServerUtility.FieldNum(destName, targetFieldName, axapta);

                            axChildQuerybuildDataSource.Call("AddLink", sourceFieldId, destFieldId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers every filter except DataAreaId with queryState, dimension filters included,
        /// but adds ranges only for non-dimension filters. An empty value on a String or VarString
        /// field is replaced with a fixed range expression, and a pass-through filter's value is
        /// wrapped in double quotes. Example: pass-through abc becomes "abc" with the quotes
        /// included.
        /// </summary>
        private static void AddRanges(Axapta axapta, DataSource dataSource, AxaptaObject axDataSource,
                                      QueryBuilderState axQueryState)
        {
            List<Field> filters =
                CompanyOperations.GetFiltersExceptDataAreaId(dataSource).Cast<Field>().ToList();
            List<Field> dimensionFields = ServerUtility.ExtractDimensionFields(axapta, dataSource, filters);

            foreach (Field field in filters)
            {
                axQueryState.AddFieldTableIndex(field, dataSource);
                if (dimensionFields.Contains(field) == false)
                {
                    using (AxaptaObject axRange = (AxaptaObject)axDataSource.Call("AddRange", field.Id))
                    {
                        // field.ToString() supplies the range text, which is the filter's value in
                        // the form AddRange expects.
                        string axRangeValue = field.ToString();

                        if (axRangeValue.Equals(string.Empty) && field.Attributes.ContainsKey("Type") &&
                            (field.Attributes["Type"].Equals("VarString") ||
                             field.Attributes["Type"].Equals("String")))
                        {
                            axRangeValue = "!>0";
                        }
                        else if (field.IsPassThroughFilter)
                        {
                            axRangeValue = string.Format("\"{0}\"", axRangeValue);
                        }

                        axRange.Call("value", axRangeValue);
                    }
                }

            }
        }

        private static void AddFields(AxaptaObject axDataSource, DataSource dataSource, IServerQuery query,
                                      Axapta axapta, QueryBuilderState queryState)
        {
            using (AxaptaObject axFields = (AxaptaObject)axDataSource.Call("Fields"))
            {
                bool hasAggregation = query.HasAggregation();

                // Non-aggregated fields are placed before aggregated ones, so group-by columns
                // come first in the recorded result order. Example: [Sum(Amount), Account] is
                // added as [Account, Sum(Amount)].
                List<FieldOutputField> fields =
                    dataSource.OutputFields.Values.Where(
                        field => ((int)field.Aggregation) == ((int)Aggregation.None)).ToList();
                fields.AddRange(dataSource.OutputFields.Values.Where(
                    field => !((int)field.Aggregation == (int)Aggregation.None)).ToList());

                // need to find out if group by fields are used (if they are then the output fields are added as group
                // by fields instead of just normal fields)
                List<Field> dimensionFields = ServerUtility.ExtractDimensionFields(axapta, dataSource, fields.Cast<Field>().ToList());

                foreach (FieldOutputField field in fields)
                {
                    if (!dimensionFields.Contains(field))
                    {
                        // the QueryState object keeps track of the indices of the fields that will
                        // be returned to us when we run the query. keeping track of these indices
                        // makes extracting the return values afterwards a much more efficient exercise
                        // because we will know exactly what the index of the field in the results is
                        queryState.AddFieldTableIndex(field, dataSource);

                        // Aggregated fields pass their Aggregation as an int to addField; the
                        // others are added plainly.
                        if (!field.Aggregation.Equals(Aggregation.None))
                        {
                            axFields.Call("addField", field.Id, (int)field.Aggregation);
                        }
                        else
                        {
                            axFields.Call("addField", field.Id);
                        }
                    }
                    
                }

                // handle aggregation functions
                if (hasAggregation)
                {
                    if (!query.QueryType.Equals(QueryType.Select))
                    {
                        // there is no group by in the query object so we just need to set the order mode
                        // to GroupById which now serves the same purpose
                        axDataSource.Call("orderMode", ORDER_MODE_GROUP_BY);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a QBDS.
        /// </summary>
        /// <param name="axDataSource">we actually add a QBDS to the queryObject we just pass it in so we can
        /// manipulate the AxaptaHandle and check if any fields have already been added to the query
        /// (so that we don't add the same field multiple times)</param>
        /// <param name="queryState">keeps track of various values in the query construction for easy
        /// access afterwards to form the packed record</param>
        private static void BuildDataSource(AxaptaObject axDataSource, DataSource dataSource, IServerQuery query,
                                            Axapta axapta, QueryBuilderState queryState)
        {
            // The order of these calls fixes the order in which queryState records field
            // positions: this data source's filters, then its output fields, then each child
            // subtree, then the Ax2012 dimension views. QueryResultExtractor depends on those
            // positions.
            AddRanges(axapta, dataSource, axDataSource, queryState);
            AddFields(axDataSource, dataSource, query, axapta, queryState);
            
            CreateChildDataSources(axapta, dataSource, axDataSource, query, queryState);

            if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                AddLedgerDimensions(axapta, dataSource, axDataSource, query, queryState);
                AddDefaultDimensions(axapta, dataSource, axDataSource, query, queryState);
            }
        }

        #endregion
    }
}
