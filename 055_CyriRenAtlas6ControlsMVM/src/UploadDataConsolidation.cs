/*
 * Turns each upload template of an upload query into a query result of typed rows.
 * ResolveUploadTemplate runs the steps in a fixed order: resolve and prune the template's server
 * query, drop empty columns, and gather one list of string values per column from literal upload
 * values, from named controls referenced with "=", or from calculation queries run once per filter
 * combination. It then stretches single values to the record count, expands multi-columns, drops
 * empty or incomplete rows, numbers incremental columns, converts strings by field type and fills
 * a QueryResult. Data is held column-major, so stringValues[i], fieldTypes[i] and the template's
 * Columns[i] describe the same column. Errors that stop a template come back as a string, with
 * null meaning success, and per-value parse problems go to a TransactionLog by row index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.AtlasType;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.CommonClient.AddIn;

namespace CyriRen.Atlas6.Controls.MVM
{
    /// <summary>
    /// Holds the add-in core and the controller that the consolidation steps call into. The public
    /// steps take the column-major lists built by ExtractFieldTypesAndResolveFilter and change them
    /// in place, so a caller must keep each template's lists together and run the steps in the
    /// order used by ResolveUploadTemplate.
    /// </summary>
    public class UploadDataConsolidation
    {
        /// <summary>
        /// Used here only to ask whether the two "=" references of a number-sequence pair point at
        /// the same named range.
        /// </summary>
        private readonly IAddInCore _addin;
        /// <summary>
        /// Supplies the reference resolver for named controls and queries, runs calculation
        /// formulas, and looks up entities and enum indices during type conversion.
        /// </summary>
        private readonly IAtlasController _atlas;
        /// <summary>
        /// Format strings that take the offending text; both are written to the transaction log
        /// against the row where the value failed.
        /// </summary>
        private const string INVALID_ENUM_ERROR_MSG = "{0} is an invalid Enum";
        private const string FAILED_TO_PARSE_ERROR_MSG = "Failed to parse {0}"; 

        /// <summary>
        /// Returned by ValidateUploadTemplate when the result list is null or empty; the next
        /// constant is returned when any result in it has no rows.
        /// </summary>
        private const string STR_NO_TEMPLATES_ERROR = "No templates to upload";
        private const string STR_NO_DATA_ERROR = "No data to upload.";

        /// <summary>
        /// Label placed after each column's value count in the message built by
        /// GetInconsistentDataErrorMessage.
        /// </summary>
        private static string STR_RECORDS = "Records";

        /// <summary>
        /// An upload value that starts with this prefix names a control, and the text after the
        /// prefix is the control name. Calculation filters test for a literal "=" separately, so
        /// changing this value does not affect them.
        /// </summary>
        public static string CRITERIA_PREFIX = "=";

        /// <summary>
        /// Static and not readonly. The constructor overwrites it, so once any instance exists
        /// every inconsistency message starts with "Inconsistent data".
        /// </summary>
        private static string INCONSISTENT_DATA_ERROR_MSG = "The number of data selected is inconsistent.";

        public UploadDataConsolidation(IAddInCore addin, IAtlasController atlas)
        {
            _atlas = atlas;
            _addin = addin;
            // This assignment changes the shared static field for all instances, not just for this
            // one.
            INCONSISTENT_DATA_ERROR_MSG = "Inconsistent data";
        }

        /// <summary>
        /// Extract field type values from a template and resolve criteria if any.
        /// </summary>
        /// <param name="query">Upload template.</param>
        /// <param name="fieldTypes">Output - Field type values.</param>
        /// <param name="stringValues"></param>
        /// <returns></returns>
        private string ExtractFieldTypesAndResolveFilter(UploadTemplate query, List<string> fieldTypes, List<List<string>> stringValues)
        {
            // Walks the template's columns in order. For each column it appends one field type to
            // fieldTypes and one value list to stringValues, so on success both lists line up with
            // query.Columns. It returns null on success or an error text as soon as a column
            // fails, leaving the lists only partly filled. Unresolved calculation references throw
            // instead of returning. The two sequence keys keep the positive and negative field
            // keys of the last column whose NumberSequence attribute is true.
            string sequenceStart = string.Empty;
            string sequenceEnd = string.Empty;

            // Maps each field key to its default text. The parent default attribute comes first,
            // then the child default attribute, then the column's UploadValue. Here it is only
            // used to test whether both ends of a number sequence refer to the same named range.
            var defaultValues = new Dictionary<string, string>();

            foreach (var col in query.Columns)
            {
                // Throws when the column has no Field, so a malformed template stops the whole
                // upload rather than yielding a misaligned column.
                var outputFiled = GetUploadField(col);

                // Date-like types are resolved through the control resolver with the third
                // ResolveControlParameter argument set to true; other types pass false.
                bool isDateField = outputFiled.Type.Equals("Date") || outputFiled.Type.Equals("DateTime") || outputFiled.Type.Equals("Time");
                fieldTypes.Add(outputFiled.Type);

                string defValue = null;
                if (outputFiled.Attributes.ContainsKey("DefaultValueFromParent"))
                {
                    defValue = outputFiled.Attributes["DefaultValueFromParent"];
                }
                else if (outputFiled.Attributes.ContainsKey("DefaultValueFromChild"))
                {
                    defValue = outputFiled.Attributes["DefaultValueFromChild"];
                }
                else
                {
                    defValue = col.UploadValue;
                }

                // Null is stored as an empty string so that the StartsWith checks on the sequence
                // keys further down never see a null.
                defaultValues[outputFiled.Key] = defValue ?? string.Empty;

                // A calculation column does not use its upload value. Its values come from running
                // the column's calculation query once per combination of filter values.
                if (col.IsCalculation)
                {
                    ClientQuery calculationQuery = col.GetCalculationQuery();
                    if (calculationQuery == null)
                    {
                        return string.Format("Calculation query expected for calculation column");
                    }

                    // The clone is what gets resolved and has its filters rewritten, not the query
                    // object held by the column.
                    calculationQuery = ObjectCopier.Clone<ClientQuery>(calculationQuery);
                    ResolveQueryResult resolveResult = _atlas.Core.GetReferenceResolver().ResolveQuery(calculationQuery, false);
                    // Unlike the other failures here, a missing reference throws.
                    // ResolveUploadTemplate does not catch it, so it leaves the whole upload.
                    if (resolveResult.MissingReferences.Any())
                    {
                        throw new Exception("Failed to resolve calculation query's filter(s) : " + resolveResult.GetError());
                    }

                    MasterQuery masterQuery = (MasterQuery) calculationQuery.UnionQuery.PrimaryMasterQuery;
                    // Collects the range fields of every server query under the primary master
                    // query. These are the filters whose values drive the repeated formula runs.
                    List<FieldString> rangeFields = GetRangeFields(masterQuery);
                    foreach (var rf in rangeFields)
                    {
                        string refersToControl = string.Empty;

                        // A RefersTo attribute names the control directly. Otherwise a value such
                        // as "=Region" is taken as the control name "Region". A plain literal
                        // value leaves the control name empty and keeps the filter as it is.
                        if (!rf.Attributes.TryGetValue("RefersTo", out refersToControl))
                        {
                            string v = ((rf.Value ?? string.Empty).ToString());
                            if (v.StartsWith("="))
                            {
                                refersToControl = v.Substring(1);
                            }
                        }

                        if (!string.IsNullOrEmpty(refersToControl))
                        {
                            ReferenceResolverBase resolver = _atlas.Core.GetReferenceResolver();
                            ResolveControlResult controlValues = resolver.GetControlValues(new ResolveControlParameter(refersToControl, false, true));
                            // A referenced control that cannot be resolved throws rather than
                            // returning an error string.
                            if (!controlValues.IsResolved)
                            {
                                throw new Exception("Failed to resolve");
                            }
                            // The control's values replace the filter value as text. The next
                            // block splits that text on commas, so each comma-separated part
                            // becomes one record.
                            rf.Value = controlValues.GetTextValues();
                        }
                    }

                    try
                    {
                        // Maps each range field key to its comma-split values. A missing value
                        // becomes a single empty entry, and "A,B" becomes two entries.
                        var filterValues = new Dictionary<string, List<string>>();
                        foreach (var rf in rangeFields)
                        {
                            object filterValue = (rf.Value ?? string.Empty);
                            filterValues[rf.Key] = filterValue.ToString().Split(new[] {","}, StringSplitOptions.None).ToList();
                        }
                        // Only reachable when the master query has no range fields at all.
                        if (filterValues.Count == 0)
                        {
                            throw new Exception("Calculation query must have at least 1 filter");
                        }

                        // The longest filter list sets how many times the formula runs, and so how
                        // many values this column gets.
                        int max = filterValues.Max(entry => entry.Value.Count);
                        foreach (var rf in rangeFields)
                        {
                            // Single-entry filters are repeated to the longest length. For
                            // example, Region "N,S,E" with Year "2020" pads Year to three copies
                            // and gives three runs. A list with between two and max-1 entries is
                            // not padded, so indexing it below throws and the catch reports it.
                            if (filterValues[rf.Key].Count == 1)
                            {
                                var filterValue = filterValues[rf.Key].First();
                                for (int i = 1; i < max; i++)
                                {
                                    filterValues[rf.Key].Add(filterValue);
                                }
                            }
                        }

                        var filterValueList = new List<string>();
                        for (int i = 0; i < max; i++)
                        {
                            // A fresh clone for each run, so the filter values set for one record
                            // do not carry over. Filters are matched by key, so the order of range
                            // fields does not matter.
                            ClientQuery query2 = ObjectCopier.Clone<ClientQuery>(calculationQuery);
                            foreach (FieldString filter in GetRangeFields((MasterQuery) query2.UnionQuery.PrimaryMasterQuery))
                            {
                                filter.Value = filterValues[filter.Key][i];
                            }
                            // The formula result for record i becomes value i of this column.
                            filterValueList.Add(_atlas.RunColumnFormula(query2));
                        }

                        stringValues.Add(filterValueList);
                    }
                    catch (Exception ex)
                    {
                        // The failure is written to the event log and the full exception text is
                        // returned as the template's error.
                        AtlasEventLog.Write("Failed to run calculation query: " + ex.Message, ex, EventLogEntryType.Error);
                        return ex.ToString();
                    }
                }
                else if (col.UploadValue != null)
                {
                    string [] values;
                    // A value such as "=Accounts" asks the resolver for the values of the control
                    // named "Accounts". Each of its values becomes one record of this column.
                    if (col.UploadValue.StartsWith(CRITERIA_PREFIX))
                    {
                        string controlName = col.UploadValue.Substring(1);

                        var res = _atlas.Core.GetReferenceResolver().GetControlValues(new ResolveControlParameter(controlName, false, isDateField));
                        // An unknown control name stops extraction with a readable error instead
                        // of an exception.
                        if (!res.IsResolved) // lack
                            return string.Format("Named control '{0}' does not exist", controlName);

                        // Null control values become empty strings, so later Trim and
                        // IsNullOrEmpty calls on these lists do not meet nulls.
                        values = res.Values.Select(obj => (obj ?? string.Empty).ToString()).ToArray();

                        if (values == null) // still lack
                            return string.Format("Named control '{0}' does not exist", controlName);
                    }
                    else
                    {
                        // A literal upload value gives a one-entry list, which
                        // PopulateAdditionalData later repeats for every record.
                        values = new[] { col.UploadValue };
                    }

                    stringValues.Add(new List<string>(values));
                }
                else
                {
                    // A column with neither a calculation nor an upload value still gets a
                    // one-entry empty list, so indexes stay aligned with the columns.
                    stringValues.Add(new List<string>() { string.Empty });
                }

                string numberSequence;
                // The attribute text must be "True" or "False", in any letter case; other text
                // makes bool.Parse throw out of this method.
                if (outputFiled.Attributes.TryGetValue("NumberSequence", out numberSequence) && bool.Parse(numberSequence))
                {
                    sequenceStart = outputFiled.Attributes["PositiveFieldKey"];
                    sequenceEnd = outputFiled.Attributes["NegativeFieldKey"];
                }
            }

            bool isNamedRange = false;

            // The sequence pair is treated as a shared named range only when both keys are set,
            // both columns have defaults starting with the prefix, and the add-in confirms they
            // refer to the same range.
            if (!string.IsNullOrEmpty(sequenceStart) && !string.IsNullOrEmpty(sequenceEnd) &&
                defaultValues.ContainsKey(sequenceStart) && defaultValues.ContainsKey(sequenceEnd) &&
                defaultValues[sequenceStart].StartsWith(CRITERIA_PREFIX) && defaultValues[sequenceEnd].StartsWith(CRITERIA_PREFIX))
            {
                isNamedRange = _addin.IsSameNamedRange(defaultValues[sequenceStart], defaultValues[sequenceEnd]);
            }

            // Splits one signed range into two columns. The start column keeps values that are not
            // negative, and the end column keeps the magnitude of the negative ones. For example,
            // ["5","-3",""] gives ["5","",""] for the start column and ["","3",""] for the end
            // column.
            if (isNamedRange)
            {
                if (!string.IsNullOrEmpty(sequenceStart))
                {
                    var colIndexes = new List<int>();
                    // Finds the first column whose field key equals the start key. If that column
                    // sets NumColumns it covers c through c+NumColumns-1; for example, c=2 with
                    // NumColumns=3 gives indexes 2, 3 and 4.
                    for (var c=0; c < query.Columns.Count; c++)
                    {
                        UploadColumn column = query.Columns[c];
                        if (GetUploadField(column).Key.Equals(sequenceStart))
                        {
                            if (column.IsNumColumnsSet)
                            {
                                colIndexes.AddRange(Enumerable.Range(c, column.NumColumns));
                            }
                            else
                            {
                                colIndexes.Add(c);
                            }
                            break;
                        }
                    }

                    if (colIndexes.Any())
                    {
                        foreach (int colIndex in colIndexes)
                        {
                            // The lists are changed in place, so the blanked values are what later
                            // steps see.
                            var values2 = stringValues[colIndex];
                            for (var i = 0; i < values2.Count; i++)
                            {
                                var value = values2[i];
                                // A value starting with "-" belongs to the end column, so it is
                                // blanked in the start column.
                                if (!string.IsNullOrEmpty(value) && value.StartsWith("-")) 
                                {
                                    values2[i] = string.Empty;
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(sequenceEnd))
                {
                    // Same column search as for the start key, but for the end key.
                    var colIndexes = new List<int>();
                    for (var c = 0; c < query.Columns.Count; c++)
                    {
                        UploadColumn column = query.Columns[c];
                        if (GetUploadField(column).Key.Equals(sequenceEnd))
                        {
                            if (column.IsNumColumnsSet)
                            {
                                colIndexes.AddRange(Enumerable.Range(c, column.NumColumns));
                            }
                            else
                            {
                                colIndexes.Add(c);
                            }
                            break;
                        }
                    }

                    if (colIndexes.Any())
                    {
                        foreach (int colIndex in colIndexes)
                        {
                            var values2 = stringValues[colIndex];
                            for (int i = 0; i < values2.Count; i++)
                            {
                                string value = values2[i];
                                if (!string.IsNullOrEmpty(value))
                                {
                                    // Negative values lose their sign here, so "-3" becomes "3".
                                    // Positive values are blanked because the start column already
                                    // holds them.
                                    if (value.StartsWith("-"))
                                    {
                                        string value2 = value.Substring(1);
                                        values2[i] = value2;
                                    }
                                    else
                                    {
                                        values2[i] = string.Empty;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Null tells the caller that every column was extracted without error.
            return null;
        }

        private static List<FieldString> GetRangeFields(MasterQuery masterQuery)
        {
            // Gathers the range fields of each server query into one list, in server order.
            return masterQuery.ServerQueries.SelectMany(server => server.GetRangeFields()).ToList();
        }

        private FieldOutputField GetUploadField(UploadColumn col)
        {
            // Every step that maps a column to its field goes through here, so a column without a
            // Field fails early with a clear message.
            FieldOutputField field = col.Field;
            if (field == null)
            {
                throw new Exception("UploadColumn's Field property was null. This property must always be set.");
            }
            return field;
        }
        

        /// <summary>
        /// Replicate values of columns with a single entry or no entry at all for all records.
        /// </summary>
        /// <param name="stringValues"></param>
        /// <returns></returns>
        public string PopulateAdditionalData(List<List<string>> stringValues, UploadTemplate query)
        {
            // Makes every column as long as the longest one, which counts as the record count. For
            // example, with counts [1,4,4] the single value of the first column is repeated to
            // four entries. Any other mismatch, including an empty list when the record count is
            // above zero, yields the inconsistency message. The loop still continues, so later
            // single-entry columns are stretched anyway.
            string error = null;

            // determine the record count
            int recordCount = GetRecordCount(stringValues);

            // populate additional data for columns with a single entry
            for (int i = 0; i < stringValues.Count; i++)
            {
                var values = stringValues[i];
                // Only one-entry columns are stretched. A column with two or more entries must
                // already match the record count exactly.
                if (values.Count == 1)
                {
                    string value = values[0];
                    for (var j = 1; j < recordCount; j++)
                    {
                        values.Add(value);
                    }
                }
                else if (values.Count != recordCount)
                {
                    // inconsitent the number of selected data
                    error = GetInconsistentDataErrorMessage(stringValues, query); 
                }
            }

            return error;
        }

        /// <summary>
        /// Process the incremental columns: add the values if empty.
        /// </summary>
        /// <param name="stringValues"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public string ProcessIncrementalColumns(List<List<string>> stringValues, UploadTemplate query)
        {
            // The record count is read once, before any column changes. Filling stops at the first
            // incremental column whose length cannot be reconciled and returns the inconsistency
            // message for it.
            string result = null;
            var recordCount = GetRecordCount(stringValues);
            for (var i = 0; i < stringValues.Count; i++)
            {
                var values = stringValues[i];
                // Relies on stringValues and query.Columns sharing indexes; columns past the
                // template's count are never treated as incremental.
                if (IsColumnIncremental(i, query))
                {
                    var success = PopulateIncrementalColumn(recordCount, values);
                    if (!success)
                    {
                        result = GetInconsistentDataErrorMessage(stringValues, query);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get the maximum number of the items in the col values
        /// </summary>
        /// <param name="stringValues"></param>
        /// <returns></returns>
        private int GetRecordCount(List<List<string>> stringValues)
        {
            // Returns the largest list length, or zero when there are no columns.
            int count = 0;
            foreach (var values in stringValues)
            {
                var valueCount = values.Count;
                if (valueCount > count)
                {
                    count = valueCount;
                }
            }

            return count;
        }

        /// <summary>
        /// Fill the items By incremental
        /// </summary>
        /// <param name="recordCount"></param>
        /// <param name="valueList"></param>
        /// <returns>false if there is error</returns>
        private bool PopulateIncrementalColumn(int recordCount, List<string> valueList)
        {
            // remove the trailing empty values
            int removeStartIndex = -1;
            // Trims trailing empty entries first, so ["5","",""] becomes ["5"] and is then treated
            // as a single seed value.
            for (int i = valueList.Count - 1; i >= 0; i--)
            {
                string value = valueList[i];
                if (!string.IsNullOrEmpty(value))
                {
                    break;
                }
                removeStartIndex = i;
            }

            if (removeStartIndex >= 0)
            {
                // Removes everything from the first trailing empty entry to the end in one call.
                valueList.RemoveRange(removeStartIndex, valueList.Count - removeStartIndex);
            }

            var success = true;
            // if no value, add "1"
            if (valueList.Count == 0)
            {
                // A column left with no values starts numbering at 1, giving "1","2","3" for three
                // records.
                valueList.Add("1");
            }

            // With a single seed the column is extended up to the record count. For example, "5"
            // with recordCount 3 gives "5","6","7". A seed that is not an integer stays as it is,
            // and numbering continues from 1, so ["x"] becomes ["x","2","3"].
            if (valueList.Count == 1)
            {
                int value; 
                if (!int.TryParse(valueList[0], out value))
                {
                    value = 1;
                }

                for (var i = 1; i < recordCount; i++)
                {
                    value++;
                    valueList.Add(value.ToString());
                }
            }
            else if (valueList.Count == recordCount)
            {
                int value;
                if (!int.TryParse(valueList[0], out value))
                {
                    value = 1;
                }

                for (var i = 1; i < recordCount; i++)
                {
                    value++;
                    valueList[i] = value.ToString();
                }

            }
            else
            {
                // error condition
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Check whether the column if flagged as incremental
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        private bool IsColumnIncremental(int columnIndex, UploadTemplate query)
        {
            // A null template or an index past the column count counts as not incremental, so
            // extra value lists are left untouched.
            bool isIncremental = false;
            if (query != null)
            {
                var columns = query.Columns;
                if (columnIndex < columns.Count)
                {
                    var column = columns[columnIndex];
                    isIncremental = column.Incremental;
                }
            }
            return isIncremental;
        }

        /// <summary>
        /// Convert the string values into their proper value types.
        /// </summary>
        /// <param name="connectionName"></param>
        /// <param name="fieldTypes"></param>
        /// <param name="stringValues"></param>
        /// <param name="actualValues"></param>
        /// <param name="outputFields"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        public string ConvertToValueTypes(string connectionName, List<string> fieldTypes, List<List<string>> stringValues, List<List<object>> actualValues, List<FieldOutputField> outputFields, TransactionLog log)
        {
            // Converts column by column, following fieldTypes. Each column's strings become one
            // list of typed values, appended to actualValues in the same order. Blank values
            // become null, or 0 for Time. Unparseable values keep their original string and log an
            // error against their row. An exception anywhere is caught and returned as text, and
            // actualValues then holds only the columns converted before it.
            string error = null;
            int colCount = 0;

            try
            {
                foreach (var fieldType in fieldTypes)
                {
                    var row = 0;
                    var correctedValues = new List<object>();
                    switch (fieldType)
                    {
                        // Time values that parse as numbers are read as OLE Automation dates, so
                        // 0.5 means noon. Other text is handed to the Time constructor, and the
                        // stored value is the Time cast to int.
                        case "Time":
                            {
                                foreach (var stringValue in stringValues[colCount])
                                {
                                    if (stringValue.Trim().Equals(string.Empty))
                                    {
                                        correctedValues.Add(0);
                                    }
                                    else
                                    {
                                        Time time;
                                        double dTime;
                                        if (double.TryParse(stringValue, out dTime))
                                        {
                                            time = new Time(DateTime.FromOADate(dTime));
                                        }
                                        else
                                        {
                                            time = new Time(stringValue);
                                        }
                                        correctedValues.Add((int)time);
                                    }
                                    row++;
                                }
                                break;
                            }
                        case "Date":
                        case "DateTime":
                            {
                                row = 0;
                                foreach (var stringValue in stringValues[colCount])
                                {
                                    string value = stringValue.Trim();

                                    if (value.Equals(string.Empty))
                                    {
                                        correctedValues.Add(null);
                                    }
                                    else
                                    {
                                        DateTime dateTime;
                                        // Dates are parsed with the current culture. A DateTime
                                        // value is marked local and then converted to UTC, so
                                        // midnight shifts by the machine's offset. A Date value is
                                        // marked UTC, so ToUniversalTime leaves it unchanged.
                                        if (DateTime.TryParse(value, out dateTime))
                                        {
                                            if (fieldType.Equals("DateTime"))
                                            {
                                                dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
                                            }
                                            else
                                            {
                                                dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                                            }
                                            correctedValues.Add(dateTime.ToUniversalTime());
                                        }
                                        else
                                        {
                                            // The untrimmed original text is kept so the log and
                                            // the result show exactly what was uploaded.
                                            correctedValues.Add(stringValue);
                                            log.AddErrorMessage(row, string.Format(FAILED_TO_PARSE_ERROR_MSG, stringValue));
                                        }
                                    }

                                    row++;
                                }
                                break;
                            }
                        case "Integer":
                        case "Int16":
                        case "Int64":
                            {
                                row = 0;
                                foreach (var stringValue in stringValues[colCount])
                                {
                                    string value = stringValue.Trim();
                                    if (value.Equals(string.Empty))
                                    {
                                        correctedValues.Add(null);
                                    }
                                    else
                                    {
                                        int intValue;
                                        short shortValue;
                                        long longValue;
                                        // The parser is chosen by field type, so a value outside
                                        // the type's range fails. For example, "40000" for Int16
                                        // fails short.TryParse and is logged as a parse failure.
                                        if (fieldType == "Integer" && int.TryParse(value, out intValue))
                                        {
                                            correctedValues.Add(intValue);
                                        }
                                        else if (fieldType == "Int16" && short.TryParse(value, out shortValue))
                                        {
                                            correctedValues.Add(shortValue);
                                        }
                                        else if (fieldType == "Int64" && long.TryParse(value, out longValue))
                                        {
                                            correctedValues.Add(longValue);
                                        }
                                        else
                                        {
                                            correctedValues.Add(stringValue);
                                            log.AddErrorMessage(row, string.Format(FAILED_TO_PARSE_ERROR_MSG, stringValue));
                                        }
                                    }
                                    row++;
                                }
                                break;
                            }
                        case "Real":
                            {
                                row = 0;
                                foreach (var stringValue in stringValues[colCount])
                                {
                                    // Only this branch guards against null strings before
                                    // trimming.
                                    var value = (stringValue ?? string.Empty).Trim();
                                    if (value.Equals(string.Empty))
                                    {
                                        correctedValues.Add(null);
                                    }
                                    else
                                    {
                                        double doubleValue;
                                        // Parsed with the current culture, so the decimal
                                        // separator depends on the machine's settings.
                                        if (double.TryParse(value, out doubleValue))
                                        {
                                            correctedValues.Add(doubleValue);
                                        }
                                        else
                                        {
                                            correctedValues.Add(stringValue);
                                            log.AddErrorMessage(row, string.Format(FAILED_TO_PARSE_ERROR_MSG, stringValue));

                                        }
                                    }
                                    row++;
                                }
                                break;
                            }

                        case "Enum":
                            {
                                // Enum values are resolved through the entity named by the field's
                                // data source, using the field's EnumType attribute. If the entity
                                // is missing, the error is set but later columns are still
                                // converted, and this column's list stays empty.
                                var fieldOutput = outputFields[colCount];
                                var entity = _atlas.EntityByName(connectionName, fieldOutput.DsName);
                                if (entity == null)
                                    error = string.Format("{0} does not exist", fieldOutput.DsName);
                                else
                                {
                                    var field = entity.Fields[fieldOutput.Name];
                                    var indices =
                                        new List<int>(_atlas.ResolveEnum(connectionName, stringValues[colCount], field.Attributes["EnumType"]));

                                    row = 0;

                                    // The code treats -1 as "no match". The row counter then
                                    // indexes back into the original strings to tell a blank
                                    // value, stored as null, from an invalid one, which is logged.
                                    foreach (int index in indices)
                                    {
                                        if (index != -1)
                                        {
                                            correctedValues.Add(index);
                                        }
                                        else
                                        {
                                            string value = stringValues[colCount][row].Trim();
                                            if (value.Equals(string.Empty))
                                            {
                                                correctedValues.Add(null);
                                            }
                                            else
                                            {
                                                correctedValues.Add(value);
                                                log.AddErrorMessage(row, string.Format(INVALID_ENUM_ERROR_MSG, value));
                                            }
                                        }
                                        row++;
                                    }
                                }
                                break;
                            }

                        default:
                            {
                                // Any other field type keeps its trimmed text, with blank values
                                // becoming null.
                                foreach (var stringValue in stringValues[colCount])
                                {
                                    var value = stringValue.Trim();
                                    if (value.Equals(string.Empty))
                                    {
                                        correctedValues.Add(null);
                                    }
                                    else
                                    {
                                        correctedValues.Add(value);
                                    }
                                }
                                break;
                            }
                    }
                    // One typed list per field type, so actualValues lines up with fieldTypes and
                    // the template's columns.
                    actualValues.Add(correctedValues);
                    colCount++;
                }
            }
            catch (Exception ex)
            {
                error = ex.ToString();
            }

            return error;
        }

        /// <summary>
        /// Process multicolumn settings.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="stringValues"></param>
        /// <param name="fieldTypes"></param>
        public void ProcessMultiColumns(UploadTemplate query, List<List<string>> stringValues, List<string> fieldTypes)
        {
            // Expands multi-columns into extra records. A multi-column that sets NumColumns acts
            // as the template column. Each later multi-column without NumColumns supplies another
            // batch of values for it. For each such batch, every ordinary column's values are
            // copied again, with the start-date column shifted by the period. The batch columns
            // are then removed from stringValues, fieldTypes and the template.
            var multiColumnIndices = new Dictionary<int, int>();
            var index = 0;
            var stringValueIndex = 0;
            DateTime dateTime;
            string refColumnKey = null;
            MultiColumnPeriod period = MultiColumnPeriod.Day;
            int periodCount = 1;
            var removeColumnIdx = new List<int>();
            var removeColumns = new List<UploadColumn>();
            int numCols = 0;

            List<UploadColumn> columnList = query.Columns;

            // Segregate the existing multiColumn columns into 2.
            // 1. A first column, which is specific and is used as a 'template' column
            // for the multicolumn population. 
            // 2. The rest of the columns, which are predefined by the user [NumColumns] 
            // but where the data is populated based on the 'template' column.
            foreach (UploadColumn column in columnList)
            {
                // Maps each multi-column index to the index of the most recent template column
                // seen before it. A template column maps to itself, and that is how the template
                // columns are skipped below.
                if (column.MultiColumn)
                {
                    if (column.IsNumColumnsSet)
                    {
                        // Only one column count, start-date key and period are kept; a later
                        // template column overwrites the values of an earlier one.
                        numCols = column.NumColumns;

                        // User is able to specify what fields to populate the StartDate and the number of periods to reference against
                        string startDateFieldKey = column.StartDateFieldKey;
                        if (!string.IsNullOrEmpty(startDateFieldKey))
                        {
                            refColumnKey = startDateFieldKey;
                            period = column.Period;
                            periodCount = column.PeriodCount;
                        }
                        stringValueIndex = index;
                    }
                    else
                    {
                        removeColumnIdx.Add(index);
                        removeColumns.Add(column);
                    }
                    multiColumnIndices.Add(index, stringValueIndex);
                }
                index++;
            }

            // Add column number that represent the 'template' column
            int refIndex = 0;
            // The start-date column index is the last column whose field key matches; it stays 0
            // when no start-date key was set.
            if (refColumnKey != null)
            {
                index = 0;
                foreach (UploadColumn columnSel in columnList)
                {
                    if (GetUploadField(columnSel).Key.Equals(refColumnKey))
                    {
                        refIndex = index;
                    }
                    index++;
                }
            }

            // New records to add contains a maximum of this record count
            int numRecords = ((numCols*stringValues[0].Count) - stringValues[0].Count);

            // Keeping a buffer of records that we will insert into the columns
            var columnRecordList = new Dictionary<int, List<string>>();

            // Keeping a buffer of records that we will remove from the main upload because we are reultilising this record to make the actual multicolumn record
            var removeColumnRecordList = new List<List<string>>();

            // Current offset.
            int counter = 0;

            // Each non-template multi-column adds one batch. For example, with template column T
            // set to NumColumns 3 and extra columns E1 and E2, each holding 2 records, T grows
            // from 2 to 6 values and every ordinary column also grows to 6 values.
            foreach (var key in multiColumnIndices.Keys)
            {
                // Template columns map to themselves and are skipped; only the extra columns
                // produce batches.
                if (key != multiColumnIndices[key])
                {
                    index = 0;
                    foreach (var values2 in stringValues)
                    {
                        var defaultList = new List<string>(values2);
                        // There are no reference column keys to use. Make a copy of the original columns
                        if (!multiColumnIndices.ContainsKey(index))
                        {
                            // If this record do not exist at all, create a new one
                            if (!columnRecordList.ContainsKey(index))
                            {
                                // Buffers hold the new values separately so that the lists being
                                // enumerated are not changed until the loop ends.
                                columnRecordList.Add(index, new List<string>());
                            }

                            // Add new data into the recordlist, upto its limit
                            if (columnRecordList[index].Count < numRecords)
                            {
                                // If the column we are populating is exactly the column we wish to use as our 'template'
                                if (refColumnKey != null && index == refIndex)
                                {
                                    // Start processing date type
                                    counter++;
                                    // The counter is shared across batches, so the first batch
                                    // moves the date by one period and the second by two. The date
                                    // comes from the first record and is parsed with
                                    // DateTime.Parse, which throws on text it cannot read.
                                    dateTime = DateTime.Parse(values2[0]);

                                    // add time based on period selected
                                    switch (period)
                                    {
                                        case MultiColumnPeriod.Day:
                                            dateTime = dateTime.AddDays(counter*periodCount);
                                            break;
                                        case MultiColumnPeriod.Week:
                                            dateTime = dateTime.AddDays(counter*7*periodCount);
                                            break;
                                        case MultiColumnPeriod.Month:
                                            dateTime = dateTime.AddMonths(counter*periodCount);
                                            break;
                                        case MultiColumnPeriod.Quarter:
                                            dateTime = dateTime.AddMonths(counter*3*periodCount);
                                            break;
                                        case MultiColumnPeriod.Year:
                                            dateTime = dateTime.AddYears(counter*periodCount);
                                            break;
                                    }

                                    // Every value in the copied batch gets the same shifted date,
                                    // written with the current culture's default format.
                                    List<string> list = new List<string>();
                                    for (int i = 0; i < values2.Count; i++)
                                    {
                                        list.Add(dateTime.ToString());
                                    }
                                    defaultList = list;
                                    // End processing date type
                                }
                                columnRecordList[index].AddRange(defaultList);
                            }
                        }
                        else
                        {
                            // The current key index [key] matches and dependent column [index]
                            if (key == index)
                            {
                                // The extra column's values are added to the template column's
                                // buffer. The list itself is queued for removal because its data
                                // now lives in the template column.
                                List<string> multiString = new List<string>(values2);

                                if (!columnRecordList.ContainsKey(multiColumnIndices[key]))
                                {
                                    columnRecordList.Add(multiColumnIndices[key], new List<string>());
                                }
                                columnRecordList[multiColumnIndices[key]].AddRange(multiString);

                                removeColumnRecordList.Add(values2);
                            }
                        }
                        index++;
                    }
                }
            }

            // Populate the multicolumn insert set
            foreach (KeyValuePair<int, List<string>> keyPair in columnRecordList)
            {
                // Only after enumeration are the buffered values appended, so the ordinary and
                // template columns grow to the same length.
                stringValues[keyPair.Key].AddRange(keyPair.Value);
            }

            // Remove the extra multicolumn original data that we utilised to populate the multicolumn insert set
            foreach (List<string> toRemoveList in removeColumnRecordList)
            {
                // Removes by list reference, so only the exact extra-column lists are taken out.
                stringValues.Remove(toRemoveList);
            }

            // Remove unused upload template data
            for (int i = removeColumnIdx.Count - 1; i >= 0; i--)
            {
                // Removes from the highest index down so that each remaining index still points at
                // the same field type.
                fieldTypes.RemoveAt(removeColumnIdx[i]);
            }

            // Clean up removal of unused columns
            foreach (UploadColumn removeColumn in removeColumns)
            {
                // The template loses the extra columns too, keeping Columns aligned with the
                // shortened stringValues and fieldTypes.
                query.RemoveUploadColumn(removeColumn);
            }
        }

        /// <summary>
        /// Remove empty columns
        /// </summary>
        /// <param name="query"></param>
        private void RemoveEmptyColumns(UploadTemplate query)
        {
            // Marks a column for removal when it has no default and is visible, not unique, not
            // mandatory, not a calculation and not incremental. The default comes from the parent
            // attribute when present, even if that value is empty. Otherwise it comes from the
            // child attribute, and otherwise from the column's UploadValue. Columns are collected
            // first so query.Columns is not changed while it is being enumerated.
            List<UploadColumn> removeColumns = new List<UploadColumn>();

            foreach (UploadColumn column in query.Columns)
            {
                string defValue = null;
                FieldOutputField field = GetUploadField(column);
                if (!field.Attributes.TryGetValue("DefaultValueFromParent", out defValue))
                {
                    if (string.IsNullOrEmpty(defValue))
                    {
                        if (!field.Attributes.TryGetValue("DefaultValueFromChild", out defValue))
                        {
                            if (string.IsNullOrEmpty(defValue))
                            {
                                defValue = column.UploadValue;
                            }
                        }
                    }
                }

                string visible;
                // A missing Visible attribute counts as visible and a missing UniqueField as not
                // unique. Present values must parse as booleans, or bool.Parse throws.
                if (!field.Attributes.TryGetValue("Visible", out visible))
                {
                    visible = true.ToString();
                }

                string unique;
                if (!field.Attributes.TryGetValue("UniqueField", out unique))
                {
                    unique = false.ToString();
                }

                bool mandatory = column.IsMandatory;
                bool isCalculation = column.IsCalculation;

                bool isEmpty = string.IsNullOrEmpty(defValue);
                bool isInvisible = !bool.Parse(visible);
                bool isUnique = bool.Parse(unique);
                bool incremental = column.Incremental;

                if (isEmpty && !isInvisible && !isUnique && !mandatory && !isCalculation && !incremental)
                {
                    removeColumns.Add(column);
                }
            }

            // After dropping a column, its output field is also removed from the data source when
            // that field's Value is not a non-empty string, so the server query stops returning
            // it.
            foreach (var uploadColumn in removeColumns)
            {
                query.RemoveUploadColumn(uploadColumn);

                var uploadField = GetUploadField(uploadColumn);
                var dataSource = query.Query.GetDataSource(uploadField.DataSourceKey);
                FieldOutputField fieldOutput;
                if (dataSource.OutputFields.TryGetValue(uploadField.Key, out fieldOutput))
                {
                    var value = fieldOutput.Value as string;
                    if (string.IsNullOrEmpty(value))
                    {
                        dataSource.OutputFields.Remove(uploadField.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Remove empty rows if all values in the on the whole column in the row is empty
        /// </summary>
        /// <param name="stringValues"></param>
        /// <param name="fieldTypes"></param>
        public void RemoveEmptyRowsAndEmptyMandatoryColumn(List<List<string>> stringValues, List<string> fieldTypes, UploadTemplate query, TransactionLog log)
        {
            // Rows are counted by the first column, which must exist. Collected row indexes are
            // removed from every column at the end. A row is dropped when all its values are
            // empty, when a mandatory column has no value, or when every skip-zero column holds
            // zero or nothing.
            var removeRows = new List<int>();

            for (int row = 0; row < stringValues[0].Count; row++)
            {
                bool removeRow = true;

                foreach (List<string> column in stringValues)
                {
                    // A shorter column counts as empty for this row, so only a value that is
                    // present and non-empty keeps the row.
                    if ((column.Count > row) && !string.IsNullOrEmpty(column[row]))
                    {
                        removeRow = false;
                        break;
                    }
                }

                if (removeRow)
                {
                    removeRows.Add(row);
                }
                else
                {
                    // are empty columns be mandatory and there is an empty column)
                    var mandatoryColumns = new List<bool>();
                    foreach (var columnValue in query.Columns)
                    {
                        var mandatoryValue = false;
                        var columnValueField = GetUploadField(columnValue);
                        // A column counts as mandatory only when it has no non-empty parent or
                        // child default, because such a default supplies the value.
                        if (!columnValueField.Attributes.ContainsKey("DefaultValueFromParent") || 
                            string.IsNullOrEmpty(columnValueField.Attributes["DefaultValueFromParent"]))
                        {
                            if (!columnValueField.Attributes.ContainsKey("DefaultValueFromChild") ||
                                string.IsNullOrEmpty(columnValueField.Attributes["DefaultValueFromChild"]))
                            {
                                mandatoryValue = columnValue.IsMandatory;
                            }
                        }
                        mandatoryColumns.Add(mandatoryValue);
                    }
                    bool hasEmptyMandatoryCol = false;
                    int idx = 0;
                    foreach (var columnValue in stringValues)
                    {
                        // Only the first empty mandatory column of a row is logged. With no log
                        // the row is still dropped, just without a warning.
                        if (string.IsNullOrEmpty(columnValue[row]) && mandatoryColumns[idx])
                        {
                            hasEmptyMandatoryCol = true;

                            // no log
                            if (log == null) break;

                            string colName = string.Empty;

                            if (idx < query.Columns.Count)
                            {
                                var field = GetUploadField(query.Columns[idx]);
                                string id = query.Columns[idx].FieldKey;
                                colName = string.Format(": {0} ({1})", field.Name, id);
                            }

                            // The warning uses row -1 and names the field and its field key, such
                            // as ": Amount (F12)".
                            log.AddWarningMessage(-1, "Mandatory fields must be filled in to proceed " + colName);
                            break;
                        }
                        idx++;
                    }

                    if (hasEmptyMandatoryCol)
                    {
                        removeRows.Add(row);
                    }
                    else
                    {
                        // are be empty fields ignored)
                        var skipZeros = new List<int>();
                        int colCount = 0;
                        foreach (var columnValue in query.Columns)
                        {
                            // Collects the indexes of columns that ask for zero rows to be
                            // skipped.
                            if (columnValue.IsSkipZero)
                            {
                                skipZeros.Add(colCount);
                            }
                            colCount++;
                        }
                        if (skipZeros.Count > 0)
                        {
                            bool isEmptyRow = true;
                            
                            foreach (var colIdx in skipZeros)
                            {
                                var value = stringValues[colIdx][row];
                                // check if its a number
                                var fieldType = fieldTypes[colIdx];
                                // Numeric types count as empty when their value is zero or does
                                // not parse. For example, "0" and "0.0" drop the row, while "0"
                                // and "2" keep it. Any other type, Int16 included, counts as empty
                                // only when its value is blank.
                                if (fieldType.Equals("Int64") || fieldType.Equals("Integer") || fieldType.Equals("Real"))
                                {
                                    switch (fieldType)
                                    {
                                        case "Int64": //Int64
                                            long intValue;
                                            if (long.TryParse(value, out intValue))
                                            {
                                                if (!intValue.Equals(0))
                                                {
                                                    isEmptyRow = false;
                                                }
                                            }
                                            break;
                                        case "Integer": //int
                                            int int32Value;
                                            if (int.TryParse(value, out int32Value))
                                            {
                                                if (!int32Value.Equals(0))
                                                {
                                                    isEmptyRow = false;
                                                }
                                            }
                                            break;
                                        case "Real": //real
                                            double doubleValue;
                                            if (double.TryParse(value, out doubleValue))
                                            {
                                                if (!doubleValue.Equals(0.0))
                                                {
                                                    isEmptyRow = false;
                                                }
                                            }
                                            break;

                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        isEmptyRow = false;
                                    }
                                }

                                if (!isEmptyRow)
                                {
                                    break;
                                }

                                colCount++;
                            }

                            if (isEmptyRow)
                            {
                                removeRows.Add(row);
                            }
                        }
                    }
                }
            }

            // Reversed so removal goes from the highest index down and does not shift indexes
            // still waiting to be removed.
            removeRows.Reverse();

            foreach (List<string> column in stringValues)
            {
                foreach (var row in removeRows)
                {
                    column.RemoveAt(row);
                    
                }
            }
        }
        
        /// <summary>
        /// Get inconsistent data error message.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GetInconsistentDataErrorMessage(List<List<string>> data, UploadTemplate query)
        {
            // Starts with the inconsistency text. With a template, each column gets a line of its
            // name, left-aligned in 10 characters, and its value count, right-aligned in 15, such
            // as "Amount     :               4 Records". "#" stands in for the count when the
            // column has no value list.
            StringBuilder builder = new StringBuilder();
            builder.Append(INCONSISTENT_DATA_ERROR_MSG);

            if (query != null)
            {
                builder.AppendLine();
                builder.AppendLine();
                
                List<UploadColumn> columns = query.Columns;
                for (int i = 0; i < columns.Count; i++)
                {
                    UploadColumn col = columns[i];
                    FieldOutputField field = GetUploadField(col);

                    string count = (i < data.Count) ? data[i].Count.ToString() : "#";
                    builder.AppendLine(string.Format("{0,-10} : {1,15} {2}", field.Name, count, STR_RECORDS));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Validate upload templates.
        /// </summary>
        /// <param name="dataList"></param>
        /// <returns></returns>
        public string ValidateUploadTemplate(List<IQueryResult> dataList)
        {
            // check if it has data
            if ((dataList == null) || (dataList.Count == 0))
            {
                return STR_NO_TEMPLATES_ERROR;
            }
            foreach (IQueryResult dataUploaded in dataList)
            {
                // One result without any rows is enough to fail the whole upload with the no-data
                // message.
                if (dataUploaded.Count() == 0)
                {
                    return STR_NO_DATA_ERROR;
                }
            }
            return null;
        }

        /// <summary>
        /// Entry point for the whole consolidation. It first resolves every template's server query
        /// and strips empty filters, stopping at the first missing reference. It then runs the
        /// per-template steps in order until one returns an error. Successful templates add a
        /// QueryResult to dataList and their log to logList.
        /// </summary>
        public static string ResolveUploadTemplate(UploadQuery uploadquery, List<IQueryResult> dataList,
            List<TransactionLog> logList, IAtlasController atlas)
        {
            // The controller's Core is passed as the add-in core, so the named-range check and the
            // other lookups go through the same controller.
            var uploadDataConsolidation = new UploadDataConsolidation(atlas.Core, atlas);

            string error = null;

            foreach (var uploadTemplate in uploadquery.UploadTemplates)
            {
                IServerQuery query = (uploadTemplate).Query;
                var result = atlas.Core.GetReferenceResolver().ResolveServerQuery(query, false);
                if (result.MissingReferences.Any())
                {
                    error = result.GetError();
                    break;
                }

                // Filters left empty after resolution are removed so they do not restrict the
                // upload query.
                RemoveEmptyFilters(query);
            }

            for (var i = 0; i < uploadquery.UploadTemplates.Count && error == null; i++)
            {
                var log = new TransactionLog();

                var template = uploadquery.UploadTemplates[i];

                // Empty columns go first, so the value lists built next line up with the columns
                // that remain.
                uploadDataConsolidation.RemoveEmptyColumns(template);

                // extract field type values from a template
                // resolve the criteria if any
                var fieldTypes = new List<string>();
                var stringValues = new List<List<string>>();

                // Builds fieldTypes and stringValues for the remaining columns.
                error = uploadDataConsolidation.ExtractFieldTypesAndResolveFilter(template, fieldTypes, stringValues);

                if (!string.IsNullOrEmpty(error))
                {
                    // The loop condition sees this error and stops after the current template.
                    log.AddErrorMessage(0, error);
                }
                else
                {
                    // Single values must be stretched before multi-column expansion, because that
                    // step sizes its batches from the first column's length.
                    error = uploadDataConsolidation.PopulateAdditionalData(stringValues, template);

                    var actualValues = new List<List<object>>();

                    IServerQuery returnServerQuery = template.Query;

                    if (error == null)
                    {
                        // Multi-column expansion changes the template's columns, so later steps
                        // read the adjusted template.
                        if (template.HasMultiColumn())
                        {
                            // if there's a multicolumn, processs stringValues and fieldTypes
                            uploadDataConsolidation.ProcessMultiColumns(template, stringValues, fieldTypes);
                        }

                        // the template and its column are changed here when it has multicolumn
                        uploadDataConsolidation.RemoveEmptyRowsAndEmptyMandatoryColumn(stringValues, fieldTypes, template, log);

                        // Numbering runs after empty rows are dropped, so incremental values stay
                        // consecutive over the rows that remain.
                        error = uploadDataConsolidation.ProcessIncrementalColumns(stringValues, template);

                        if (error == null)
                        {
                            var outputFields = new List<FieldOutputField>();
                            // Built from the columns left after multi-column removal, so index i
                            // matches fieldTypes[i] and stringValues[i].
                            foreach (var column in template.Columns)
                            {
                                outputFields.Add(column.Field);
                            }

                            // convert the string values into the actual value types
                            error =
                                uploadDataConsolidation.ConvertToValueTypes(
                                    returnServerQuery.DataConnection.Name, fieldTypes,
                                    stringValues, actualValues, outputFields, log);
                        }
                    }

                    // create a query result with actual values.
                    if (error == null)
                    {
                        var queryResult = new QueryResult(returnServerQuery);
                        // The row count is taken from the first converted column. Each row is
                        // opened with Next and filled by field key in column order.
                        for (var rowCount = 0; rowCount < actualValues[0].Count; rowCount++)
                        {
                            queryResult.Next();

                            int colCount = 0;
                            foreach (var column in template.Columns)
                            {
                                queryResult.Add(column.Field.Key, actualValues[colCount][rowCount]);
                                colCount++;
                            }
                        }
                        dataList.Add(queryResult);

                        // When present, the attribute's text must parse as a boolean; otherwise
                        // bool.Parse throws out of this method.
                        if (returnServerQuery.Attributes.ContainsKey(AtlasQueryAttributeName.OverwritePreviousImportedData))
                        {
                            var overWritePrevImportData =
                                bool.Parse(returnServerQuery.Attributes[AtlasQueryAttributeName.OverwritePreviousImportedData]);

                        }

                        // Logs are added only for templates that produced a result.
                        logList.Add(log);
                    }

                    if (error == null)
                    {
                        // check - no data
                        error = uploadDataConsolidation.ValidateUploadTemplate(dataList);
                    }
                }
            }
            // Null when every template was consolidated; otherwise the first error, which ends
            // processing of later templates.
            return error;
        }
        
        private static void RemoveEmptyFilters(IServerQuery query)
        {
            // Removes range fields whose value is null or empty text from each data source. The
            // data sources are enumerated from a copied list and the keys are gathered first, so
            // neither collection changes while it is being enumerated. It then passes an empty
            // list to CleanDataSource on the primary data source and removes whatever data source
            // keys that list holds afterwards.
            if (query != null)
            {
                // remove rangeFields
                foreach (DataSource primaryDs in new List<DataSource>(query.DataSourcesList))
                {
                    if (primaryDs.RangeFields != null)
                    {
                        var removeKeys = new List<string>();

                        foreach (Field field in primaryDs.RangeFields.Values)
                        {
                            if (field != null)
                            {
                                // A null value and an empty value are treated alike; both mark the
                                // range field for removal.
                                var value = (field.Value ?? string.Empty).ToString();
                                if (string.IsNullOrEmpty(value))
                                {
                                    removeKeys.Add(field.Key);
                                }
                            }
                        }

                        foreach (var key in removeKeys)
                        {
                            primaryDs.RangeFields.Remove(key);
                        }
                    }
                }

                // remove unused data sources.
                var removeDataSourceKeys = new List<string>();

                // The list starts empty and is filled by CleanDataSource; the next call removes
                // exactly the keys it holds.
                query.PrimaryDataSource.CleanDataSource(removeDataSourceKeys);

                // remove the removeDataSourceKeys.
                query.RemoveDataSources(removeDataSourceKeys);
            }
        }
    }
}
