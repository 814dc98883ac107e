/*
 * Static helpers for writing uploaded rows to Axapta. They copy default values between parent and
 * child records into an IQueryResult, validate an AxaptaRecord and send infolog text to a
 * TransactionLog, assign number-sequence values, and build DataView filter strings from unique
 * fields. Several methods move the result's shared reader cursor with InitReader, Read and MoveTo,
 * so callers looping over rows must allow for it. The number-sequence routines read the sequence
 * code from the first row's field value before overwriting that field in every row. AX 2012
 * sequence RecIds are cached in ServerCache under keys of the form "code.company" or
 * "code.Shared".
 */
using CyriRen.Atlas40.AtlasCommon;
using System;
using CyriRen.Atlas40.AtlasCommon.Type;
using Microsoft.Dynamics.BusinessConnectorNet;
using CyriRen.Atlas40.AtlasServerServiceLibrary.ResultExtractor;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary
{
    internal class UploadUtility
    {
        /// <summary>
        /// The inner error message goes in {0}, followed by a blank line, then the field name {1}
        /// and the quoted sequence code {2}, for example: message, blank line, then Voucher -
        /// "ABC".
        /// </summary>
        public static string STR_NUMBER_SEQUENCE_ERROR = "{0}\r\n\r\n{1} - \"{2}\"";

        /// <summary>
        /// For each child output field whose DefaultValueFromParent attribute is non-empty, that
        /// attribute names a field of the parent table. Its value is read from parentRecord and
        /// stored under the child field's key in data. Fields without the attribute are left alone.
        /// </summary>
        internal static void ResolveDefaultFromParentValues(Axapta axapta, DataSource childDataSource, DataSource parentDataSource, AxaptaRecord parentRecord, IQueryResult data, bool updateAllRecords)
        {
            foreach (FieldOutputField field in childDataSource.OutputFields.Values)
            {
                if (field.Attributes.ContainsKey("DefaultValueFromParent") && !string.IsNullOrEmpty(field.Attributes["DefaultValueFromParent"]))
                {
                    // The field number is resolved from the parent data source's Name together
                    // with the attribute text.
                    object value = parentRecord.get_Field(ServerUtility.FieldNum(parentDataSource.Name, field.Attributes["DefaultValueFromParent"], axapta));
                    UpdateFieldValue(field, value, data, updateAllRecords);
                }
            }
        }

        /// <summary>
        /// A null value leaves data untouched. Other values are converted through their string form
        /// to the CLR type for field.Type, and Parse throws if the text does not fit. Types not
        /// listed in the switch are stored unchanged.
        /// </summary>
        private static void UpdateFieldValue(FieldOutputField field, object value, IQueryResult data, bool updateAllRecords)
        {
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
                    case "Enum":
                        value = int.Parse(value.ToString());
                        break;
                }

                // With updateAllRecords, every row gets the same value. The current Index is saved
                // first because InitReader rewinds the cursor, and MoveTo puts it back so a
                // caller's row loop continues from the same row.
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
                    // Otherwise only the row the cursor is on is changed.
                    data.Add(field.Key, value);
                }
            }
        }

        /// <summary>
        /// For each parent field with a DefaultValueFromChild attribute, the attribute is first
        /// treated as an output-field key of some child data source, and that child field's Name is
        /// used. If no child has that key, the first child in ChildDataSources order is taken and
        /// the attribute is used as the field name itself.
        /// </summary>
        internal static void ResolveDefaultFromChildValues(Axapta axapta, DataSource parentDataSource, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<AxaptaRecord>> recordsInserted, IQueryResult data, bool updateAllRecords)
        {
            foreach (FieldOutputField field in parentDataSource.OutputFields.Values)
            {
                if (field.Attributes.ContainsKey("DefaultValueFromChild") && !string.IsNullOrEmpty(field.Attributes["DefaultValueFromChild"]))
                {
                    string fieldKey = field.Attributes["DefaultValueFromChild"];
                    DataSource childDataSource = null;
                    foreach (DataSource child in parentDataSource.ChildDataSources.Values)
                    {
                        if (child.OutputFields.ContainsKey(fieldKey))
                        {
                            childDataSource = child;
                            break;
                        }
                    }

                    string fieldName;
                    if (childDataSource != null)
                    {
                        fieldName = childDataSource.OutputFields[fieldKey].Name;
                    }
                    else
                    {
                        foreach (DataSource child in parentDataSource.ChildDataSources.Values)
                        {
                            childDataSource = child;
                            break;
                        }
                        fieldName = fieldKey;
                    }
                    // recordsInserted must hold a list under the child's key, with one entry per
                    // row aligned to data.Index.
                    AxaptaRecord childRecord = recordsInserted[childDataSource.Key][data.Index];

                    // A null entry means no child record for this row, so the field keeps its
                    // value.
                    if (childRecord != null)
                    {
                        object value = childRecord.get_Field(ServerUtility.FieldNum(childDataSource.Name, fieldName, axapta));
                        UpdateFieldValue(field, value, data, updateAllRecords);
                    }
                }
            }
        }

        internal static void PerformValidation(IQueryResult data, TransactionLog log)
        {
            return;
        }

        /// <summary>
        /// Each field is checked with ValidateField unless its DisableFieldValidation attribute
        /// parses to true. The loop stops at the first failure. ValidateWrite runs only when every
        /// field passed. The outcome is reported only through log, as messages tied to data.Index.
        /// </summary>
        internal static void PerformValidation(
            Axapta axapta,
            AxaptaRecord record,
            IQueryResult data,
            TransactionLog log
        )
        {
            string infoLog;

            bool valid = true;
            foreach (string fieldKey in data.FieldKeys)
            {
                FieldOutputField field = data.GetField(fieldKey);

                // True here means validation is skipped for this field.
                bool fieldValidation = false;

                if (field.Attributes.ContainsKey("DisableFieldValidation"))
                {
                    // bool.Parse accepts only true or false, ignoring case and surrounding spaces;
                    // any other text throws.
                    fieldValidation = bool.Parse(field.Attributes["DisableFieldValidation"]);
                }

                if (!fieldValidation && !record.ValidateField(field.Id))
                {
                    valid = false;
                    infoLog = GetInfoLog(axapta);
                    // A failure still stops the loop and skips ValidateWrite even when the infolog
                    // is empty, but then nothing is logged.
                    if (string.IsNullOrEmpty(infoLog))
                    {
                        break;
                    }
                    else
                    {
                        log.AddErrorMessage(data.Index, infoLog);
                        break;
                    }
                }
            }

            if (valid)
            {
                if (!record.ValidateWrite())
                {
                    infoLog = GetInfoLog(axapta);
                    if (!string.IsNullOrEmpty(infoLog))
                    {
                        log.AddErrorMessage(data.Index, infoLog);
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates infolog entries 1 to num. Each entry is added as a space, the text, a space
        /// and a newline, so the entries "A" and "B" give " A \r\n B \r\n". With no entries it
        /// returns an empty string, which callers treat as no message.
        /// </summary>
        internal static string GetInfoLog(Axapta axapta)
        {
            string errors = string.Empty;
            using (AxaptaObject dummy = axapta.GetObject("infoLog"))
            {
                int num = (int)dummy.Call("num");
                for (int i = 1; i <= num; i++)
                {
                    errors = string.Format("{0} {1} {2}", errors, dummy.Call("text", i), Environment.NewLine);
                }

                // Clearing after reading keeps the next call from returning these messages again.
                dummy.Call("Clear");
            }

            return errors;
        }

        /// <summary>
        /// Number sequences are assigned only in atomic mode. For each field whose NumberSequence
        /// attribute parses to true, RunningBalance starts a new number whenever the balance
        /// returns to zero, ReferencingEntity draws a new number per row, and any other condition
        /// gives one number to all rows.
        /// </summary>
        internal static void EvaluateNumberSequenceGeneration(Axapta axapta, QueryResult data, bool atomicTransaction)
        {
            if (atomicTransaction)
            {
                foreach (string fieldKey in data.FieldKeys)
                {
                    FieldOutputField field = data.GetField(fieldKey);

                    if (field.Attributes.ContainsKey("NumberSequence") && bool.Parse(field.Attributes["NumberSequence"]))
                    {
                        switch (field.NumSeqCondition)
                        {
                            case NumberSequenceCondition.RunningBalance:
                                PerformRunningBalanceCalculation(axapta, data, field);
                                break;
                            case NumberSequenceCondition.ReferencingEntity:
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
        /// Pre-2012 path: a NumberSeq object is given the sequence code, and its num result is
        /// returned as a string.
        /// </summary>
        internal static string GenerateNumberSequence(Axapta axapta, string numberSeqCode)
        {
            using (AxaptaObject aux = axapta.CreateAxaptaObject("NumberSeq"))
            {
                aux.Call("parmNumberSequenceCode", numberSeqCode);
                return aux.Call("num").ToString();
            }
        }

        /// <summary>
        /// The RecId for the code is looked up in the cache, company first, then Shared; -1 means
        /// not cached. For example, code X in company ABC tries "X.ABC" and then "X.Shared". On a
        /// miss, all scopes of the code are queried and cached before the lookup is retried. The
        /// number comes from NumberSeq.newGetNumFromId.
        /// </summary>
        internal static string GenerateNumberSequenceAx2012(Axapta axapta, string numberSeqCode)
        {
            string number = "";
            long refRecId = ServerCache.Instance.GetNumberSequenceRecId(string.Format("{0}.{1}", numberSeqCode, ServerUtility.CompanyDefaultGet(axapta)));

            if (refRecId == -1)
            {
                refRecId = ServerCache.Instance.GetNumberSequenceRecId(string.Format("{0}.{1}", numberSeqCode, "Shared"));
            }


            if (refRecId == -1)
            {
                // Root NumberSequenceTable is ranged on NumberSequence equal to the code. It
                // outputs NumberSequenceScope, and its RecId becomes column 0.
                Query query = new QueryImpl();
                query.QueryType = QueryType.NoSelect;

                DataSource RootDs = new DataSource(DataSourceType.Table, "NumberSequenceTable");
                query.AddDataSource(RootDs);

                FieldOutputField scopeOutputField = new FieldOutputField("NumberSequenceScope", Aggregation.None, false, "Int64", RootDs);
                RootDs.OutputFields.Add(scopeOutputField.Key, scopeOutputField);

                FieldOutputField recIdOutputField = new FieldOutputField("RecId", Aggregation.None, false, "Int64", RootDs);
                RootDs.OutputFields.Add(recIdOutputField.Key, recIdOutputField);
                Column recIdColumn = new Column(recIdOutputField, 0);
                query.Columns.Add(recIdColumn);

                Field numberSequenceRange = new FieldString(numberSeqCode, RootDs, "NumberSequence");
                RootDs.RangeFields.Add(numberSequenceRange.Key, numberSequenceRange);

                // The scope data source is built from the root's scopeOutputField and "RecId". Its
                // DataArea output becomes column 1.
                DataSource DataAreaDS = new DataSource(DataSourceType.Table, "NumberSequenceScope", scopeOutputField, "RecId", "");
                query.AddDataSource(DataAreaDS);


                FieldOutputField fieldOutput = new FieldOutputField("DataArea", Aggregation.None, false, "String", DataAreaDS);
                DataAreaDS.OutputFields.Add(fieldOutput.Key, fieldOutput);

                Column column = new Column(fieldOutput, 1);
                query.Columns.Add(column);

                RootDs.ChildDataSources.Add(DataAreaDS.Key, DataAreaDS);

                // Ids are resolved on the query before AxaptaOperations turns it into an Axapta
                // query object.
                ServerUtility.ResolveIDs(query, axapta);

                IQueryResult intCompanyIds = null;
                using (AxaptaObject aoq = AxaptaOperations.GetQuery(axapta, query, query.PrimaryDataSource, false))
                {
                    using (AxaptaObject aor = axapta.CreateAxaptaObject("QueryRun", aoq))
                    {
                        intCompanyIds = QueryResultExtractor.GenerateQueryResult(axapta, aor, query, false);
                    }
                }

                // With a null result nothing is cached and the method returns an empty number.
                if (intCompanyIds != null)
                {
                    intCompanyIds.InitReader();

                    while (intCompanyIds.Read())
                    {
                        refRecId = (long)intCompanyIds.GetValue(recIdOutputField.Key);

                        // An empty DataArea marks a shared sequence, so it is cached under
                        // "Shared" instead of a company.
                        if ((string)intCompanyIds.GetValue(fieldOutput.Key) == "")
                        {
                            ServerCache.Instance.AddNumberSequenceRecId(string.Format("{0}.{1}", numberSeqCode, "Shared"), refRecId);
                        }
                        else
                        {
                            ServerCache.Instance.AddNumberSequenceRecId(string.Format("{0}.{1}", numberSeqCode, (string)intCompanyIds.GetValue(fieldOutput.Key)), refRecId);
                        }
                    }

                    refRecId = -1;

                    // The retry uses the same order as before, so a company-specific sequence wins
                    // over a shared one.
                    refRecId = ServerCache.Instance.GetNumberSequenceRecId(string.Format("{0}.{1}", numberSeqCode, ServerUtility.CompanyDefaultGet(axapta)));

                    if (refRecId == -1)
                    {
                        refRecId = ServerCache.Instance.GetNumberSequenceRecId(string.Format("{0}.{1}", numberSeqCode, "Shared"));
                    }

                    if (refRecId != -1)
                    {
                        using (AxaptaObject aux = (AxaptaObject)axapta.CallStaticClassMethod("NumberSeq", "newGetNumFromId", refRecId.ToString()))
                        {
                            number = (string)aux.Call("num");
                        }
                    }
                    else
                    {
                        // Callers wrap this message with STR_NUMBER_SEQUENCE_ERROR, adding the
                        // field name and code.
                        Exception ex = new Exception("Number sequence does not exist in this company");
                        throw ex;
                    }

                }
            }
            else
            {
                using (AxaptaObject aux = (AxaptaObject)axapta.CallStaticClassMethod("NumberSeq", "newGetNumFromId", refRecId.ToString()))
                {

                    number = (string)aux.Call("num");
                }
            }
            return number;
        }

        /// <summary>
        /// The first row's value of the field is the sequence code. The reader is rewound and one
        /// number is drawn, which every row then receives. With everyLine, a fresh number is drawn
        /// after each row except the last: three rows get N1, N2 and N3, and no spare number is
        /// used.
        /// </summary>
        private static void GenerateNumberSequence(Axapta axapta, QueryResult data, FieldOutputField field, bool everyLine)
        {
            data.InitReader();
            data.Read();
            string nsCode = data.GetStringValue(field.Key);
            data.InitReader();

            string value;
            try
            {
                // The platform is checked against AtlasServerService.Version() on every draw.
                if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                {
                    value = GenerateNumberSequenceAx2012(axapta, nsCode);
                }
                else
                {
                    value = GenerateNumberSequence(axapta, nsCode);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(STR_NUMBER_SEQUENCE_ERROR, ex.Message, field.Name, nsCode), ex);
            }

            while (data.Read())
            {
                data.Add(field.Key, value);

                // Index < Count() - 1 stops a draw after the final row.
                if (everyLine && data.Index < data.Count() - 1)
                {
                    try
                    {
                        if (AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
                        {
                            value = GenerateNumberSequenceAx2012(axapta, nsCode);
                        }
                        else
                        {
                            value = GenerateNumberSequence(axapta, nsCode);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format(STR_NUMBER_SEQUENCE_ERROR, ex.Message, field.Name, nsCode), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Needs PositiveFieldKey, NegativeFieldKey and OffsetAccountKey attributes. Rows share a
        /// number until the running balance returns to zero, then the next row gets a new one. For
        /// example, +100, -60, -40, +50, -50 gives balances 100, 40, 0, 50, 0: rows one to three
        /// get N1, rows four and five get N2, and nothing is drawn after the last row.
        /// </summary>
        private static void PerformRunningBalanceCalculation(Axapta axapta, QueryResult data, FieldOutputField field)
        {
            data.InitReader();
            data.Read();

            string nsCode = data.GetStringValue(field.Key);
            string positiveFieldKey = field.Attributes["PositiveFieldKey"];
            string negativeFieldKey = field.Attributes["NegativeFieldKey"];
            string offsetAccountKey = field.Attributes["OffsetAccountKey"];

            data.InitReader();

            decimal balance = 0;
            string value = null;
            try
            {
                value = AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()) ? GenerateNumberSequenceAx2012(axapta, nsCode) : GenerateNumberSequence(axapta, nsCode);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(STR_NUMBER_SEQUENCE_ERROR, ex.Message, field.Name, nsCode), ex);
            }

            while (data.Read())
            {
                decimal amount;
                object offset = null;
                if (data.FieldKeys.Contains(offsetAccountKey))
                {
                    offset = data.GetValue(offsetAccountKey);
                }

                bool hasPositivField = data.FieldKeys.Contains(positiveFieldKey);
                bool hasNegativField = data.FieldKeys.Contains(negativeFieldKey);

                // A non-zero positive amount is added. Otherwise a non-null negative-field amount
                // is subtracted as given. A row with neither leaves the balance unchanged.
                if (hasPositivField && data.GetValue(positiveFieldKey) != null && Convert.ToDecimal(data.GetValue(positiveFieldKey)) != 0)
                {
                    amount = Convert.ToDecimal(data.GetValue(positiveFieldKey));

                    // A non-empty offset account makes this row add nothing to the balance.
                    if (offset != null && !offset.Equals(string.Empty))
                    {
                        amount = 0;
                    }

                    balance += amount;
                }
                else if (hasNegativField && data.GetValue(negativeFieldKey) != null)
                {
                    amount = Convert.ToDecimal(data.GetValue(negativeFieldKey));

                    if (offset != null && !offset.Equals(string.Empty))
                    {
                        amount = 0;
                    }

                    balance -= amount;
                }

                // The number is written before the zero check, so the row that closes the balance
                // keeps the current number.
                data.Add(field.Key, value);

                if (balance == 0 && data.Index < data.Count() - 1)
                {
                    try
                    {
                        value = AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()) ? GenerateNumberSequenceAx2012(axapta, nsCode) : GenerateNumberSequence(axapta, nsCode);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format(STR_NUMBER_SEQUENCE_ERROR, ex.Message, field.Name, nsCode), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the keys of output fields whose UniqueField attribute parses to true, in
        /// OutputFields enumeration order.
        /// </summary>
        internal static System.Collections.Generic.List<string> ExtractUniqueFieldKeys(DataSource dataSource)
        {
            System.Collections.Generic.List<string> uniqueFieldKeys = new System.Collections.Generic.List<string>();
            foreach (FieldOutputField field in dataSource.OutputFields.Values)
            {
                if (field.Attributes.ContainsKey("UniqueField") && bool.Parse(field.Attributes["UniqueField"]))
                {
                    uniqueFieldKeys.Add(field.Key);
                }
            }

            return uniqueFieldKeys;
        }

        /// <summary>
        /// Builds a DataView row filter that matches the current row on all unique fields, joined
        /// with AND. For example, keys A and B with values O'Neil and 5 give [A] = 'O''Neil' AND
        /// [B] = '5'. An empty key list yields an empty string.
        /// </summary>
        internal static string GenerateDataViewFilter(IQueryResult data, System.Collections.Generic.List<string> uniqueFieldKeys)
        {
            string filter = string.Empty;
            int i = 0;

            foreach (string uniqueFieldKey in uniqueFieldKeys)
            {
                object dataValue = data.GetValue(uniqueFieldKey);

                string dataValueStr = string.Empty;
                // A null value compares as an empty string, and every value is compared as quoted
                // text.
                if (dataValue != null)
                {
                    dataValueStr = dataValue.ToString().Replace("'", "''");    // escape ' character
                }


                // A closing bracket in the key is escaped with a backslash so the bracketed column
                // name stays intact.
                filter = string.Format("{0}[{1}] = '{2}'", filter, uniqueFieldKey.Replace("]", "\\]"), dataValueStr);

                i++;
                // AND is placed only between terms, never after the last one.
                if (i < uniqueFieldKeys.Count)
                {
                    filter = filter + " AND ";
                }
            }

            return filter;
        }
    }
}
