/*
 * Supports uploading a query result into Axapta tables. It copies default values between parent
 * and child records into the rows being uploaded, runs Axapta field and record validation and
 * moves the infolog text into the transaction log. It also assigns number sequence values to
 * upload rows and builds DataView filter strings from unique fields. Most helpers walk the result
 * with InitReader and Read and write cells through Add at the reader's current row, so the reader
 * position moves; UpdateFieldValue restores it. The AX 2012 number sequence path shares record ids
 * through ServerCache, keyed by sequence code and company.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.ServerServiceLibrary.AX.ResultExtractor;
using Microsoft.Dynamics.BusinessConnectorNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;


namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    internal class UploadUtility
    {
        #region ~

        /// <summary>
        /// Builds ServerCache keys as code.company: code CUST in company dat gives CUST.dat, and a
        /// sequence without a company scope is cached under CUST.Shared.
        /// </summary>
        private const String NUMBERSEQUENCE_CACHE_KEY_FORMAT = "{0}.{1}";

        #endregion ~

        /// <summary>
        /// Resolves the default value of the child data source fields.
        /// </summary>
        /// <param name="axapta">Axapta object</param>
        /// <param name="childDataSource">Child data source.</param>
        /// <param name="parentDataSource">Parent data source.</param>
        /// <param name="parentRecord">Parent record.</param>
        /// <param name="data">Result being uploaded.</param>
        /// <param name="updateAllRecords">Flag that indicates if all records in the <paramref name="data"/> is to be updated or only the current one.</param>
        internal static void ResolveDefaultFromParentValues(global::Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta, DataSource childDataSource, DataSource parentDataSource, AxaptaRecord parentRecord, IQueryResult data, bool updateAllRecords)
        {
            // Each child output field whose DefaultValueFromParent attribute names a parent field
            // takes that field's value from the parent record; the field number is resolved from
            // the parent table name and the field name.
            foreach (FieldOutputField field in childDataSource.OutputFields.Values)
            {
                if (field.Attributes.ContainsKey("DefaultValueFromParent") && !string.IsNullOrEmpty(field.Attributes["DefaultValueFromParent"]))
                {
                    object value = parentRecord.get_Field(ServerUtility.FieldNum(parentDataSource.Name, field.Attributes["DefaultValueFromParent"], axapta));
                    UpdateFieldValue(field, value, data, updateAllRecords);
                }
            }
        }

        private static void UpdateFieldValue(FieldOutputField field, object value, IQueryResult data, bool updateAllRecords)
        {
            // A null value leaves the data untouched. Any other value is converted through its
            // string form into the CLR type for the field type, using the current culture for both
            // ToString and Parse; types not listed, such as strings, are stored unchanged.
            if (value != null)
            {
                switch (field.Type)
                {
                    case "Date":
                    case "DateTime":
                        value = DateTime.Parse(value.ToString());
                        break;
                    case "Int64":
                        value = long.Parse(value.ToString());
                        break;
                    case "Real":
                        value = double.Parse(value.ToString());
                        break;
                    case "Integer":
                        value = int.Parse(value.ToString());
                        break;
                    case "Enum":
                        value = int.Parse(value.ToString());
                        break;
                }

                // The reader position is saved and restored with MoveTo so the caller's current
                // row is the same after every row has been written; without it the reader would be
                // left past the last row.
                if (updateAllRecords)
                {
                    int index = data.Index;
                    data.InitReader();

                    while (data.Read())
                    {
                        data.Add(field.Key, value);
                    }

                    data.MoveTo(index);
                }
                else
                {
                    data.Add(field.Key, value);
                }
            }
        }

        /// <summary>
        /// Resolves the default value of the parent data source fields.
        /// </summary>
        /// <param name="axapta">Axapta object.</param>
        /// <param name="parentDataSource">Parent data source.</param>
        /// <param name="recordsInserted">The list of records already inserted.</param>
        /// <param name="data">Result being uploaded.</param>
        /// <param name="updateAllRecords">Flag that indicates if all records in the <paramref name="data"/> is to be updated or only the current one.</param>
        internal static void ResolveDefaultFromChildValues(global::Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta, DataSource parentDataSource, Dictionary<String, List<AxaptaRecord>> recordsInserted, IQueryResult data, bool updateAllRecords)
        {
            foreach (FieldOutputField field in parentDataSource.OutputFields.Values)
            {
                // The DefaultValueFromChild attribute holds a reference to a child field whose
                // value is copied back into this parent field.
                if (field.Attributes.ContainsKey("DefaultValueFromChild") && !string.IsNullOrEmpty(field.Attributes["DefaultValueFromChild"]))
                {
                    var childField = field.Attributes["DefaultValueFromChild"];
                    String fieldname;
                    DataSource childDataSource = null;

                    // The attribute is first matched against the output field keys of each child,
                    // and the first child holding that key supplies the real field name.
                    foreach (DataSource child in parentDataSource.ChildDataSources.Values)
                    {
                        if (child.OutputFields.ContainsKey(childField))
                        {
                            childDataSource = child;
                            break;
                        }
                    }

                    if (childDataSource != null)
                    {
                        fieldname = childDataSource.OutputFields[childField].Name;
                    }
                    else
                    {
                        // When no child has such an output field, the first child data source is
                        // used and the attribute text is taken directly as the Axapta field name.
                        foreach (DataSource child in parentDataSource.ChildDataSources.Values)
                        {
                            childDataSource = child;
                            break;
                        }

                        fieldname = childField;
                    }

                    // recordsInserted lists the inserted records per child data source key in row
                    // order, so the entry at the current row index belongs to this row; a null
                    // entry means nothing is copied.
                    AxaptaRecord childRecord = recordsInserted[childDataSource.Key][data.Index];

                    if (childRecord != null)
                    {
                        var value = childRecord.get_Field(ServerUtility.FieldNum(childDataSource.Name, fieldname, axapta));
                        UpdateFieldValue(field, value, data, updateAllRecords);
                    }
                }
            }
        }

        /// <summary>
        /// Perform validation.
        /// </summary>
        /// <param name="data">Result being uploaded.</param>
        /// <param name="log">The transaction log.</param>
        internal static void PerformValidation(IQueryResult data, TransactionLog log)
        {
        }

        /// <summary>
        /// Each upload column except DataAreaId is checked with ValidateField unless its
        /// DisableFieldValidation attribute parses as true. The first failing field stops the loop,
        /// logs the infolog text against the current row index and skips ValidateWrite.
        /// ValidateWrite runs only when every checked field passed, and its failure is also logged
        /// only when the infolog has text.
        /// </summary>
        internal static void PerformValidation(global::Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta, global::Microsoft.Dynamics.BusinessConnectorNet.AxaptaRecord record, IQueryResult data, TransactionLog log)
        {
            string message;
            bool valid = true;

            foreach (string key in (CompanyOperations.GetUploadColumnsWithoutDataAreaId(data)))
            {
                FieldOutputField field = data.ServerQuery.GetField(key);
                bool disableValidation = false;

                if (field.Attributes.ContainsKey("DisableFieldValidation"))
                {
                    // bool.Parse accepts true or false in any letter case and throws
                    // FormatException on any other text.
                    disableValidation = bool.Parse(field.Attributes["DisableFieldValidation"]);
                }

                if (!disableValidation && !record.ValidateField(field.Id))
                {
                    valid = false;
                    message = UploadUtility.GetInfoLog(axapta);

                    if (!string.IsNullOrEmpty(message))
                    {
                        log.AddErrorMessage(data.Index, message);
                    }

                    break;
                }
            }

            if (valid && !record.ValidateWrite())
            {
                message = UploadUtility.GetInfoLog(axapta);

                if (!string.IsNullOrEmpty(message))
                {
                    log.AddErrorMessage(data.Index, message);
                }
            }
        }

        /// <summary>
        /// Concatenates every infolog entry, numbered from 1 to num, then clears the infolog so the
        /// next validation does not report earlier entries again. Each entry gets a leading space
        /// and ends with a space and a newline. Entries A and B give a space, A, a space, a
        /// newline, a space, B, a space and a newline. An empty infolog yields an empty string,
        /// which the validation callers skip.
        /// </summary>
        internal static string GetInfoLog(global::Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta)
        {
            string result = string.Empty;

            using (AxaptaObject infoLog = axapta.GetObject("infoLog"))
            {
                int count = (int)infoLog.Call("num");

                for (int i = 1; i <= count; i++)
                {
                    result = string.Format("{0} {1} {2}", result, infoLog.Call("text", i), Environment.NewLine);
                }

                infoLog.Call("Clear");
            }

            return result;
        }

        /// <summary>
        /// Wraps number sequence failures: the inner message, a blank line, then the field name and
        /// the sequence code in quotes.
        /// </summary>
        public static string STR_NUMBER_SEQUENCE_ERROR = "{0}\r\n\r\n{1} - \"{2}\"";

        /// <summary>
        /// Number sequences are generated only for atomic uploads. InConnectionWithBalance starts a new number
        /// each time the running balance returns to zero, EveryLine gives every row its own number,
        /// and any other condition shares one number across all rows.
        /// </summary>
        internal static void EvaluateNumberSequenceGeneration(global::Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta, QueryResult data, bool atomicTransaction)
        {
            if (atomicTransaction)
            {
                // Only upload columns whose NumberSequence attribute parses as true get numbers; a
                // non-atomic upload leaves every column untouched.
                foreach (string key in (CompanyOperations.GetUploadColumnsWithoutDataAreaId(data)))
                {
                    FieldOutputField field = data.ServerQuery.GetField(key);

                    if (field.Attributes.ContainsKey("NumberSequence") && bool.Parse(field.Attributes["NumberSequence"]))
                    {
                        switch (field.NumSeqCondition)
                        {
                            case NumberSequenceCondition.InConnectionWithBalance:
                                PerformRunningBalanceCalculation(axapta, data, field);
                                break;

                            case NumberSequenceCondition.EveryLine:
                                GenerateNumberSequence(axapta, data, field, true);
                                break;

                            default:
                                GenerateNumberSequence(axapta, data, field, false);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On the pre-2012 path a NumberSeq object is set to the sequence code, and its num call
        /// draws the next number as text.
        /// </summary>
        internal static string GenerateNumberSequence(global::Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta, string numberSeqCode)
        {
            using (AxaptaObject numberSeq = axapta.CreateAxaptaObject("NumberSeq"))
            {
                numberSeq.Call("parmNumberSequenceCode", numberSeqCode);
                return numberSeq.Call("num").ToString();
            }
        }

        internal static string GenerateNumberSequenceAx2012(global::Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta, string numberSeqCode)
        {
            string result = "";
            // The lookup tries the current company's cache entry first and then the Shared one; a
            // result of -1 is treated as a missing entry.
            long recId = ServerCache.Instance.GetNumberSequenceRecId(string.Format(NUMBERSEQUENCE_CACHE_KEY_FORMAT, numberSeqCode, ServerUtility.CompanyDefaultGet(axapta)));

            if (recId == -1)
            {
                recId = ServerCache.Instance.GetNumberSequenceRecId(string.Format(NUMBERSEQUENCE_CACHE_KEY_FORMAT, numberSeqCode, "Shared"));
            }

            if (recId == -1)
            {
                // On a cache miss the method queries NumberSequenceTable filtered by the code,
                // joined to NumberSequenceScope on scope field equals RecId, and reads each
                // matching sequence's RecId and DataArea.
                IServerQuery query = new ServerQuery();
                query.QueryType = QueryType.Join;

                DataSource numberSeqTable = DataSource.Create(DataSourceType.Table, "NumberSequenceTable", "", -1);
                query.AddDataSource(numberSeqTable);

                FieldOutputField scopeField = FieldOutputField.Create("NumberSequenceScope", Aggregation.None, false, "Int64", numberSeqTable);
                numberSeqTable.OutputFields.Add(scopeField.Key, scopeField);

                FieldOutputField recIdField = FieldOutputField.Create("RecId", Aggregation.None, false, "Int64", numberSeqTable);
                numberSeqTable.OutputFields.Add(recIdField.Key, recIdField);

                var rangeField = new FieldString(numberSeqCode, numberSeqTable, "NumberSequence");
                numberSeqTable.RangeFields.Add(rangeField.Key, rangeField);

                DataSource numberseqScope = DataSource.CreateByFieldJoin(DataSourceType.Table, "NumberSequenceScope", string.Empty, numberSeqTable, scopeField, "RecId");
                query.AddDataSource(numberseqScope);

                FieldOutputField dataAreaField = FieldOutputField.Create("DataArea", Aggregation.None, false, "String", numberseqScope);
                numberseqScope.OutputFields.Add(dataAreaField.Key, dataAreaField);

                numberSeqTable.ChildDataSources.Add(numberseqScope.Key, numberseqScope);

                // ResolveIDs fills in table and field ids before the query is turned into an
                // Axapta Query, and the result is extracted before the Query and QueryRun objects
                // are disposed.
                ServerUtility.ResolveIDs(query, axapta);

                IQueryResult queryResult;
                QueryBuilderState queryBuilderResult;
                using (AxaptaObject axQuery = AxaptaOperations.GetQuery(axapta, query, query.PrimaryDataSource, false, out queryBuilderResult))
                using (AxaptaObject axQueryRun = axapta.CreateAxaptaObject("QueryRun", axQuery))
                    queryResult = QueryResultExtractor.GenerateQueryResult(axapta, axQueryRun, query, false, queryBuilderResult);

                if (queryResult != null)
                {
                    queryResult.InitReader();

                    // Every returned row is cached, not only the current company's, so later calls
                    // for other companies can hit the cache; an empty DataArea is stored under the
                    // Shared key.
                    while (queryResult.Read())
                    {
                        recId = (long)queryResult.GetValue(recIdField.Key);

                        if ((string)queryResult.GetValue(dataAreaField.Key) == "")
                        {
                            ServerCache.Instance.AddNumberSequenceRecId(string.Format(NUMBERSEQUENCE_CACHE_KEY_FORMAT, numberSeqCode, "Shared"), recId);
                            continue;
                        }

                        ServerCache.Instance.AddNumberSequenceRecId(string.Format(NUMBERSEQUENCE_CACHE_KEY_FORMAT, numberSeqCode, (string)queryResult.GetValue(dataAreaField.Key)), recId);
                    }

                    // The company-then-Shared lookup is repeated after the cache is filled, and a
                    // code with no row for either throws. If the query returns no result object,
                    // the method returns an empty string.
                    recId = ServerCache.Instance.GetNumberSequenceRecId(string.Format(NUMBERSEQUENCE_CACHE_KEY_FORMAT, numberSeqCode, ServerUtility.CompanyDefaultGet(axapta)));

                    if (recId == -1)
                    {
                        recId = ServerCache.Instance.GetNumberSequenceRecId(string.Format(NUMBERSEQUENCE_CACHE_KEY_FORMAT, numberSeqCode, "Shared"));
                    }

                    if (recId != -1)
                    {
                        // newGetNumFromId builds the NumberSeq from the record id passed as text,
                        // and num draws the next value.
                        using (AxaptaObject war = (AxaptaObject)axapta.CallStaticClassMethod("NumberSeq", "newGetNumFromId", recId.ToString()))
                        {
                            result = (string)war.Call("num");
                        }
                    }
                    else
                    {
                        throw new Exception("Number sequence does not exist in this company");
                    }
                }
            }
            else
            {
                using (AxaptaObject war = (AxaptaObject)axapta.CallStaticClassMethod("NumberSeq", "newGetNumFromId", recId.ToString()))
                {
                    result = (string)war.Call("num");
                }
            }

            return result;
        }

        private static void GenerateNumberSequence(global::Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta, QueryResult data, FieldOutputField field, bool everyLine)
        {
            // The field's column holds the sequence code before numbering. The first row's cell is
            // read as the code for the whole column, then the reader is reset so every row is
            // overwritten.
            data.InitReader();
            data.Read();

            string numberSeqCode = data.GetStringValue(field.Key, Thread.CurrentThread.CurrentCulture, "");
            data.InitReader();

            string value;

            try
            {
                // A failure is rethrown using STR_NUMBER_SEQUENCE_ERROR so the message names the
                // field and code, and the original exception is kept as the inner exception.
                value = AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()) ?
                            GenerateNumberSequenceAx2012(axapta, numberSeqCode) :
                            GenerateNumberSequence(axapta, numberSeqCode);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(STR_NUMBER_SEQUENCE_ERROR, ex.Message, field.Name, numberSeqCode), ex);
            }

            while (data.Read())
            {
                data.Add(field.Key, value);

                // In every-line mode a new number is drawn after each row except the last, so 3
                // rows draw 3 numbers and none is drawn after the final row; otherwise the single
                // value fills all rows.
                if (everyLine && (data.Index < data.Count() - 1))
                {
                    try
                    {
                        value = AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()) ?
                                    GenerateNumberSequenceAx2012(axapta, numberSeqCode) :
                                    GenerateNumberSequence(axapta, numberSeqCode);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format(STR_NUMBER_SEQUENCE_ERROR, ex.Message, field.Name, numberSeqCode), ex);
                    }
                }
            }
        }

        private static void PerformRunningBalanceCalculation(global::Microsoft.Dynamics.BusinessConnectorNet.Axapta axapta, QueryResult data, FieldOutputField field)
        {
            // The code is read from the first row.
            data.InitReader();
            data.Read();
            string numberSeqCode = data.GetStringValue(field.Key, Thread.CurrentThread.CurrentCulture, "");
            // The PositiveFieldKey, NegativeFieldKey and OffsetAccountKey attributes name the
            // credit, debit and offset account columns and are read without a ContainsKey check.
            string credFieldName = field.Attributes["PositiveFieldKey"];
            string debFieldName = field.Attributes["NegativeFieldKey"];
            string offsetAccount = field.Attributes["OffsetAccountKey"];

            data.InitReader();
            decimal sum = new decimal();
            string value = null;

            try
            {
                value = AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()) ?
                            GenerateNumberSequenceAx2012(axapta, numberSeqCode) :
                            GenerateNumberSequence(axapta, numberSeqCode);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(STR_NUMBER_SEQUENCE_ERROR, ex.Message, field.Name, numberSeqCode), ex);
            }

            var fieldKeys = CompanyOperations.GetUploadColumnsWithoutDataAreaId(data).ToList();

            while (data.Read())
            {
                decimal valueToAdd;
                object offsetAccountValue = null;

                // Columns not among the upload columns count as absent: a missing offset column
                // means no offset, and a missing amount column adds nothing.
                if (fieldKeys.Contains(offsetAccount))
                {
                    offsetAccountValue = data.GetValue(offsetAccount);
                }

                bool CredFieldExists = fieldKeys.Contains(credFieldName);
                bool DebFieldExists = fieldKeys.Contains(debFieldName);

                // A non-null, nonzero credit amount is added; otherwise a non-null debit amount is
                // subtracted. When the row has a non-empty offset account the amount counts as
                // zero, so the sum is unchanged.
                if (CredFieldExists && data.GetValue(credFieldName) != null && System.Convert.ToDecimal(data.GetValue(credFieldName)) != decimal.Zero)
                {
                    valueToAdd = System.Convert.ToDecimal((data.GetValue(credFieldName)));

                    if (offsetAccountValue != null && !(offsetAccountValue.Equals(string.Empty)))
                    {
                        valueToAdd = new decimal();
                    }

                    sum += valueToAdd;
                }
                else if (DebFieldExists && data.GetValue(debFieldName) != null)
                {
                    valueToAdd = System.Convert.ToDecimal((data.GetValue(debFieldName)));

                    if (offsetAccountValue != null && !(offsetAccountValue.Equals(string.Empty)))
                    {
                        valueToAdd = new decimal();
                    }

                    sum -= valueToAdd;
                }

                // The current number is written before the balance test, so the row that brings
                // the sum back to zero still belongs to the current group.
                data.Add(field.Key, value);

                // Example: amounts +100, -100, +50 and -50 give rows 1 and 2 number N1. The sum is
                // 0 after row 2, so N2 is drawn and fills rows 3 and 4, and nothing is drawn after
                // row 4 because it is last. The sum is never reset, and a leading offset-account
                // row leaves it at 0, so the next row gets a new number.
                if (sum == decimal.Zero)
                {
                    if (data.Index < data.Count() - 1)
                    {
                        try
                        {
                            value = AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()) ?
                                        GenerateNumberSequenceAx2012(axapta, numberSeqCode) :
                                        GenerateNumberSequence(axapta, numberSeqCode);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format(STR_NUMBER_SEQUENCE_ERROR, ex.Message, field.Name, numberSeqCode), ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the keys of output fields, DataAreaId excluded, whose UniqueField attribute
        /// parses as true; GenerateDataViewFilter takes such a key list.
        /// </summary>
        internal static List<string> ExtractUniqueFieldKeys(DataSource dataSource)
        {
            List<string> result = new List<string>();

            foreach (FieldOutputField field in CompanyOperations.GetOutputFieldsExceptDataAreaId(dataSource))
            {
                if (field.Attributes.ContainsKey("UniqueField") && bool.Parse(field.Attributes["UniqueField"]))
                {
                    result.Add(field.Key);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a DataView row filter matching the current row on every key. Keys A and B with
        /// values x and O'Brien give [A] = 'x' AND [B] = 'O''Brien'. Single quotes in values are
        /// doubled and ] in column names is escaped with a backslash for the DataColumn expression
        /// syntax. A null value compares with '', and an empty key list gives an empty filter.
        /// </summary>
        internal static string GenerateDataViewFilter(IQueryResult data, List<String> uniqueFieldKeys)
        {
            string result = string.Empty;
            int count = 0;

            foreach (string key in uniqueFieldKeys)
            {
                object value = data.GetValue(key);
                string stringValue = string.Empty;

                if (value != null)
                {
                    stringValue = value.ToString().Replace("'", "''");
                }

                result = string.Format("{0}[{1}] = '{2}'", result, key.Replace("]", "\\]"), stringValue);
                count++;

                // AND is appended only while more keys follow, so the filter does not end with a
                // trailing AND.
                if (count < uniqueFieldKeys.Count)
                {
                    result = result + " AND ";
                }
            }

            return result;
        }
    }
}
