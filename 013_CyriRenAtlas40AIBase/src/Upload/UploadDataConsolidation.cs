/*
 * Turns the columns of an upload Query into one list of string values per column, then reshapes
 * those lists and converts them into typed values for upload. ExtractFieldTypesAndResolveFilter
 * fills the parallel fieldTypes and stringValues lists in query column order. It reads each
 * column's values from a literal upload value, a named control, or one calculation query run per
 * row. The other public methods then work on the same lists by position: padding, incremental
 * numbering, folding multi columns, dropping empty rows or columns, and converting strings to
 * typed objects. Because column i, fieldTypes[i] and stringValues[i] are matched only by index,
 * any removal must be applied to all of them together. Most methods report failure by returning a
 * message string and return null on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.UserControlsWPF;

namespace CyriRen.Atlas40.AIBase.Upload
{
    /// <summary>
    /// Holds no per-call state; the only static fields are message texts, and every method works on
    /// the lists and query passed to it.
    /// </summary>
    public static class UploadDataConsolidation
    {
        /// <summary>
        /// Format strings used by ConvertToValueTypes for per-row log entries; {0} receives the raw
        /// cell text.
        /// </summary>
        public const string INVALID_ENUM_ERROR_MSG = "{0} is an invalid Enum";
        public const string FAILED_TO_PARSE_ERROR_MSG = "Failed to parse {0}";

        private const String STR_NO_TEMPLATES_ERROR = "No templates to upload";
        private const String STR_NO_DATA_ERROR = "No data to upload.";
        /// <summary>
        /// Label ids resolved through AtlasLabelResource when the type is initialized.
        /// </summary>
        private static String STR_VALIDATION_FAILED_ID = "@LBL351";
        private static String STR_INCONSISTENCY_IN_DATA_ID = "@LBL258";
        /// <summary>
        /// Resolved once, at type initialization, and appended to every line of the
        /// inconsistent-data report.
        /// </summary>
        private static String STR_RECORDS = AtlasLabelResource.GetLabel("@LBL21");
        /// <summary>
        /// The English text here is replaced by the static constructor before any method can read
        /// it.
        /// </summary>
        public static String INCONSISTENT_DATA_ERROR_MSG = "The number of data selected is inconsistent.";

        static UploadDataConsolidation()
        {
            // Builds the localized message as: validation-failed label, newline, inconsistency
            // label, newline.
            INCONSISTENT_DATA_ERROR_MSG = String.Format("{0}{1}{2}{1}", AtlasLabelResource.GetLabel(STR_VALIDATION_FAILED_ID), Environment.NewLine, AtlasLabelResource.GetLabel(STR_INCONSISTENCY_IN_DATA_ID));
        }

        /// <summary>
        /// Extract column types and string values for upload, Parse and resolve those values
        /// </summary>
        /// <param name="query">query to parse</param>
        /// <param name="fieldTypes">list to hold field types for output</param>
        /// <returns>error messages</returns>
        public static string ExtractFieldTypesAndResolveFilter(Query query, List<string> fieldTypes, List<List<string>> stringValues, AddInBase addIn)
        {
            // Set from the last column whose NumberSequence attribute is true; empty keys turn the
            // sign split after the loop off.
            string positiveFieldKey = String.Empty;
            string negativeFieldKey = String.Empty;
            // Maps each column's first field key to its raw default source, so the sign split can
            // later check whether both sequence columns read the same named range.
            Dictionary<string, string> defaultValues = new Dictionary<string, string>();
            foreach (Column column in query.Columns)
            {
                // Passed to GetControlValues below so that values of named controls are read as
                // dates for date and time fields.
                bool isDate = column.Fields[0].Type.Equals("Date") || column.Fields[0].Type.Equals("DateTime") || column.Fields[0].Type.Equals("Time");
                // One field type per column, appended before the values, so fieldTypes[i]
                // describes stringValues[i].
                fieldTypes.Add(column.Fields[0].Type);

                string defaultValue = null;
                // Precedence for the default: the parent default attribute first, then the child
                // default, then the column's own UploadValue.
                if (column.Fields[0].Attributes.ContainsKey(ColumnAttributes.DefaultValueFromParent.ToString()))
                {
                    defaultValue = column.Fields[0].Attributes[ColumnAttributes.DefaultValueFromParent.ToString()];
                }
                else if (column.Fields[0].Attributes.ContainsKey(ColumnAttributes.DefaultValueFromChild.ToString()))
                {
                    defaultValue = column.Fields[0].Attributes[ColumnAttributes.DefaultValueFromChild.ToString()];
                }
                else
                {
                    defaultValue = column.UploadValue;
                }
                // A null default is stored as empty so the StartsWith checks after the loop cannot
                // meet a null.
                defaultValues[column.Fields[0].Key] = defaultValue ?? String.Empty;

                // A calculated column gets one value per row by running its calculation query once
                // for each combination of range-field values.
                if (column.ColumnType == ColumnType.CalculatedField)
                {
                    // Run calculation query
                    Query calculationQuery = column.CalculationQuery;
                    if (calculationQuery == null)
                    {
                        // The returned text ends the whole extraction; columns after this one are
                        // not processed.
                        return String.Format("Calculation query expected for calculation column {0}", column.Name);
                    }

                    // Ensure associated data connection
                    calculationQuery.DataConnection = query.DataConnection;

                    // Clone calculation query to avoid modifying the original calculation query
                    calculationQuery = ObjectCopier.Clone(calculationQuery);

                    // Resolve attributes, e.g. consider the upload value of TOTAL[VIR]
                    addIn.ResolveAttributeReference(calculationQuery);

                    // Set named range values
                    foreach (FieldString field in calculationQuery.GetRangeFields())
                    {
                        // A range field's source is its REFERS_TO attribute or, failing that, a
                        // value written as a formula, so "=Period" gives the source "Period".
                        string refersTo = String.Empty;
                        if (!field.Attributes.TryGetValue(AxConstants.AxFieldAttributeName.REFERS_TO, out refersTo))
                        {
                            string value = (((Field)field).Value ?? String.Empty).ToString();
                            if (value.StartsWith("="))
                            {
                                refersTo = value.Substring(1);
                            }
                        }
                        // When a source is found, the field value becomes the comma-joined control
                        // values, for example "A,B,C".
                        if (!String.IsNullOrEmpty(refersTo))
                        {
                            ((Field)field).Value = String.Join(",", addIn.GetControlValues(refersTo, false));
                        }
                    }

                    // Any failure while building or running the per-row queries is caught below
                    // and ends the extraction with the exception text.
                    try
                    {
                        // Splits each range field's comma list into per-row values, so X = "A,B,C"
                        // becomes [A,B,C] and Y = "P1" becomes [P1].
                        Dictionary<string, List<string>> calculationQueryRangeFieldValues = new Dictionary<string, List<string>>();
                        foreach (FieldString field in calculationQuery.GetRangeFields())
                        {
                            object fieldValue = ((Field)field).Value ?? String.Empty;
                            calculationQueryRangeFieldValues[((Field)field).Key] = fieldValue.ToString().Split(new string[]{","}, StringSplitOptions.None).ToList();
                        }

                        // The row count is the longest list, 3 in the example; with no range
                        // fields the dictionary is empty, Max throws, and the catch returns that
                        // text.
                        int maxFilterValues = calculationQueryRangeFieldValues.Max(entry => entry.Value.Count);
                        foreach (FieldString field in calculationQuery.GetRangeFields())
                        {
                            // A single value is repeated for every row, so Y becomes [P1,P1,P1]
                            // and pairs with each value of X.
                            if (calculationQueryRangeFieldValues[((Field)field).Key].Count == 1)
                            {
                                string first = calculationQueryRangeFieldValues[((Field)field).Key].First();
                                for (int i = 1; i < maxFilterValues; i++)
                                {
                                    calculationQueryRangeFieldValues[((Field)field).Key].Add(first);
                                }
                            }
                        }

                        List<string> results = new List<string>();
                        // One run per row: row i clones the calculation query and sets every range
                        // field to its i-th value, so row 0 runs with X=A and Y=P1.
                        for (int i = 0; i < maxFilterValues; i++)
                        {
                            Query newQuery = ObjectCopier.Clone(calculationQuery);
                            List<FieldString> fieldList = newQuery.GetRangeFields();
                            foreach (FieldString field in fieldList)
                            {
                                ((Field)field).Value = calculationQueryRangeFieldValues[((Field)field).Key][i];
                            }
                            // Only the first element of the table result is kept; an empty result
                            // becomes an empty string, so results has exactly maxFilterValues
                            // entries.
                            string[] resultArray = AddInBase.Client(true).Table(newQuery);
                            if (resultArray.Any())
                            {
                                results.Add(resultArray[0]);
                            }
                            else
                            {
                                results.Add(String.Empty);
                            }
                        }
                        // The column's list is added only after every row has run, so a failure
                        // never leaves a partial list in stringValues.
                        stringValues.Add(results);
                    }
                    catch (Exception ex)
                    {
                        AtlasEventLog.Write("Failed to run calculation query: " + ex.Message, ex);
                        // The full exception text, including the stack trace, is returned as the
                        // error message.
                        return ex.ToString();
                    }
                }
                else if (column.UploadValue != null)
                {
                    // An upload value starting with CRITERIA_PREFIX names a control; Substring(1)
                    // drops exactly one leading character to get the control name.
                    if (column.UploadValue.StartsWith(AtlasUserContentControlRangeField.CRITERIA_PREFIX))
                    {
                        string cellName = column.UploadValue.Substring(1);
                        string[] values = addIn.GetControlValues(cellName, isDate);
                        // A null result means no control has that name, and the extraction stops
                        // with a message naming it.
                        if (values == null)
                        {
                            return String.Format("Named control '{0}' does not exist", cellName);
                        }
                        stringValues.Add(new List<string>(values));
                    }
                    else
                    {
                        // A literal upload value becomes a one-element list;
                        // PopulateAdditionalData can later repeat it for every row.
                        stringValues.Add(new List<string>(new string[] { column.UploadValue }));
                    }
                }
                else
                {
                    // A column with no upload value still gets one empty entry, which keeps
                    // stringValues aligned with the query columns.
                    stringValues.Add(new List<string>() { String.Empty });
                }

                // Initial balance of net sum
                string isSequence;
                // Boolean.Parse throws on text other than true or false, and this call is outside
                // the try block, so the exception leaves the method.
                if (column.Fields[0].Attributes.TryGetValue(ColumnAttributes.NumberSequence.ToString(), out isSequence) && Boolean.Parse(isSequence))
                {
                    positiveFieldKey = column.Fields[0].Attributes[ColumnAttributes.PositiveFieldKey.ToString()];
                    negativeFieldKey = column.Fields[0].Attributes[ColumnAttributes.NegativeFieldKey.ToString()];
                }
            }

            bool applyNumberSequence = false;
            // The sign split applies only when both keys are set, both columns default to a named
            // control, and IsSameNamedRange reports that they read the same range.
            if (!String.IsNullOrEmpty(positiveFieldKey) && !String.IsNullOrEmpty(negativeFieldKey) 
                && defaultValues.ContainsKey(positiveFieldKey) && defaultValues.ContainsKey(negativeFieldKey)
                && defaultValues[positiveFieldKey].StartsWith(AtlasUserContentControlRangeField.CRITERIA_PREFIX) 
                && defaultValues[negativeFieldKey].StartsWith(AtlasUserContentControlRangeField.CRITERIA_PREFIX))
            {
                applyNumberSequence = addIn.IsSameNamedRange(defaultValues[positiveFieldKey], defaultValues[negativeFieldKey]);
            }

            // Splits one signed range into two columns: the positive column keeps non-negative
            // values, and the negative column keeps the magnitude of negative ones. With range
            // values "5" and "-3", the positive column becomes "5","" and the negative column
            // becomes "","3".
            if (applyNumberSequence)
            {
                if (!String.IsNullOrEmpty(positiveFieldKey))
                {
                    int positiveColumnIndex = -1;
                    // Finds the first column whose first field key matches; its position is also
                    // its index in stringValues.
                    for (int i = 0; i < query.Columns.Count; i++)
                    {
                        if (query.Columns[i].Fields[0].Key.Equals(positiveFieldKey))
                        {
                            positiveColumnIndex = i;
                            break;
                        }
                    }
                    // If positive field has a value, remove the rows with negative value
                    if (positiveColumnIndex >= 0)
                    {
                        List<string> strValues = stringValues[positiveColumnIndex];
                        for (int i = 0; i < strValues.Count; i++)
                        {
                            string strValue = strValues[i];
                            if (!String.IsNullOrEmpty(strValue))
                            {
                                // The sign test is on text only: just a leading "-" counts, so "
                                // -3" or "(3)" stay in the positive column.
                                Boolean isNegative = strValue.StartsWith("-");
                                if (isNegative)
                                {
                                    // Negative rows are blanked rather than removed, so every
                                    // column keeps the same row count.
                                    strValues[i] = String.Empty;
                                }
                            }
                        }
                    }
                }
                if (!String.IsNullOrEmpty(negativeFieldKey))
                {
                    int negativeColumnIndex = -1;
                    for (int i = 0; i < query.Columns.Count; i++)
                    {
                        if (query.Columns[i].Fields[0].Key.Equals(negativeFieldKey))
                        {
                            negativeColumnIndex = i;
                            break;
                        }
                    }
                    // Then, trim the negative sign
                    if (negativeColumnIndex >= 0)
                    {
                        List<string> strValues = stringValues[negativeColumnIndex];
                        for (int i = 0; i < strValues.Count; i++)
                        {
                            string strValue = strValues[i];
                            if (!String.IsNullOrEmpty(strValue))
                            {
                                Boolean isNegative = strValue.StartsWith("-");
                                if (isNegative)
                                {
                                    // Only the sign is stripped, so "-3.50" becomes "3.50" and
                                    // keeps its formatting.
                                    string newValue = strValue.Substring(1);
                                    strValues[i] = newValue;
                                }
                                else
                                {
                                    // Non-negative values, including "0", belong to the positive
                                    // column and are blanked here.
                                    strValues[i] = String.Empty;
                                }
                            }
                        }
                    }
                }
            }
            // Null signals success; every earlier return carries an error message.
            return null;
        }

        /// <summary>
        /// Populate additional data for the columns which only have one record
        /// </summary>
        public static string PopulateAdditionalData(List<List<string>> stringValues, Query query)
        {
            // Stays null unless some column's length matches neither 1 nor the record count.
            string errorMessage = null;
            // The record count is the length of the longest column list.
            int recordCount = GetRecordCount(stringValues);
            // With one record or none there is nothing to pad.
            if (recordCount > 1)
            {
                for(int i=0; i<stringValues.Count; i++)
                {
                    List<string> valueList = stringValues[i];
                    // A single value is repeated across all records, so ["X"] with a record count
                    // of 3 becomes X,X,X.
                    if (valueList.Count == 1)
                    {
                        String value = valueList[0];
                        for (int j = 1; j < recordCount; j++)
                        {
                            valueList.Add(value);
                        }
                    }
                    else if (valueList.Count > 0 && valueList.Count != recordCount)
                    {
                        errorMessage = GetInconsistentDataErrorMessage(stringValues, query);
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Populate values for incremental columns
        /// </summary>
        public static string ProcessIncrementalColumns(List<List<string>> stringValues, Query query)
        {
            // Null on success; set from the first incremental column that cannot be filled.
            string errorMessage = null;
            // Counted once, before any incremental column is rewritten, from the longest list.
            int recordCount = GetRecordCount(stringValues);
            for (int i = 0; i < stringValues.Count; i++)
            {
                List<string> valueList = stringValues[i];
                // The incremental flag is read from the query column at the same index as the
                // value list.
                bool isIncremental = IsColumnIncremental(i, query);
                if (isIncremental)
                {
                    // Rewrites the list in place; the first failure stops processing, and later
                    // incremental columns are left unchanged.
                    bool success = PopulateIncrementalColumn(recordCount, valueList);
                    if (!success)
                    {
                        errorMessage = GetInconsistentDataErrorMessage(stringValues, query);
                        break;
                    }
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Returns the maximum list length, or 0 when there are no lists.
        /// </summary>
        private static int GetRecordCount(List<List<string>> stringValues)
        {
            int recordCount = 0;
            foreach (List<string> valueList in stringValues)
            {
                int count = valueList.Count;
                if (count > recordCount)
                {
                    recordCount = count;
                }
            }

            return recordCount;
        }

        /// <summary>
        /// Removes trailing blank cells, then fills the list up to recordCount with consecutive
        /// numbers. An empty list is seeded with "1", and a single value is counted up from:
        /// ["5","",""] with a count of 3 gives 5,6,7. A full-length list keeps its first cell and
        /// overwrites the rest. Any other length fails.
        /// </summary>
        private static bool PopulateIncrementalColumn(int recordCount, List<string> valueList)
        {
            // Get the index of the first empty cell
            // Remove all empty cells at the end of the value list
            int start = -1;
            // Scans from the end; start ends at the first index of the trailing blank run, and
            // stays -1 when the last cell is not blank.
            for (int i = valueList.Count -1; i >= 0; i--)
            {
                if (!String.IsNullOrEmpty(valueList[i]))
                {
                    break;
                }
                start = i;
            }

            if (start >= 0)
            {
                // Removes the whole trailing blank run, so ["5","",""] becomes ["5"].
                valueList.RemoveRange(start, valueList.Count - start);
            }

            bool success = true;

            // If there are no value, add 1 as default value
            if (valueList.Count == 0)
            {
                // An empty column, or one with only blank cells, starts from 1.
                valueList.Add("1");
            }

            if (valueList.Count == 1)
            {
                // Only the value in the first cell is given, generate incremental value list
                string value = valueList[0];
                int initial;
                // A non-numeric seed falls back to 1, but the original text stays in the first
                // cell, so ["a"] with a count of 3 gives a,2,3.
                if (!Int32.TryParse(value, out initial)) 
                {
                    initial = 1;
                }
                // With a record count of 0 or 1, no values are added and the list keeps its single
                // seed.
                for (int j = 1; j < recordCount; j++)
                {
                    ++initial;
                    valueList.Add(initial.ToString());
                }
            }
            else if (valueList.Count == recordCount)
            {
                string value = valueList[0];
                int initial;
                if (!Int32.TryParse(value, out initial))
                {
                    initial = 1;
                }
                for (int j = 1; j < recordCount; j++)
                {
                    ++initial;
                    valueList[j] = initial.ToString();
                }
            }
            else
            {
                // A list with more than one value but fewer than recordCount cannot be extended,
                // which the caller reports as inconsistent data.
                success = false;
            }

            return success;
        }

        /// <summary>
        /// False when the query is null, the index is past the last column, or the Incremental
        /// attribute is missing or not a boolean; TryParse leaves false on bad text.
        /// </summary>
        private static Boolean IsColumnIncremental(int columnIndex, Query query)
        {
            bool isIncremental = false;
            if (query != null && columnIndex < query.Columns.Count)
            {
                Column column = query.Columns[columnIndex];
                string strIncremental;
                if (column.Attributes.TryGetValue(ColumnAttributes.Incremental, out strIncremental)) 
                {
                    Boolean.TryParse(strIncremental, out isIncremental);
                }
            }
            return isIncremental;
        }

        /// <summary>
        /// Convert string values to required value types
        /// </summary>
        /// <param name="connectionName">Retrieve connection name</param>
        /// <param name="fieldTypes">column types of the values to convert</param>
        /// <param name="stringValues">values to convert as string</param>
        /// <param name="actualValues">converted values</param>
        /// <returns>error message</returns>
        public static string ConvertToValueTypes(string connectionName, List<string> fieldTypes, List<List<string>> stringValues, List<List<object>> actualValues, List<FieldOutputField> outputFields, TransactionLog log)
        {
            // Null on success; it holds the text of a missing data set or of an exception.
            string errorMessage = null;
            try
            {
                // Indexes stringValues and outputFields in step with fieldTypes, so all three
                // lists must share column positions.
                int columnCounter = 0;
                foreach (string fieldType in fieldTypes)
                {
                    List<object> values = new List<object>();
                    switch (fieldType)
                    {
                        // Blank time cells become 0 rather than null; other cells pass through the
                        // Time type and are stored as its int value. The untrimmed text is what
                        // gets parsed.
                        case AxConstants.AxType.AX_TIME:
                            int rowCounter = 0;
                            foreach (string value in stringValues[columnCounter])
                            {
                                string trimmedValue = value.Trim();
                                if (trimmedValue.Equals(String.Empty))
                                {
                                    values.Add(0);
                                }
                                else
                                {
                                    Atlas40.AtlasCommon.Type.Time time = new Atlas40.AtlasCommon.Type.Time(value);
                                    values.Add((int)time);
                                }
                                rowCounter++;
                            }
                            break;
                        // Blank cells become null. A value that parses is treated as local time
                        // for AX_DATETIME and converted to UTC. A plain date is marked as UTC, so
                        // ToUniversalTime leaves it unchanged and midnight stays midnight.
                        case AxConstants.AxType.AX_DATE:
                        case AxConstants.AxType.AX_DATETIME:
                            rowCounter = 0;

                            foreach (String value in stringValues[columnCounter])
                            {
                                String trimmedValue = value.Trim();
                                if (trimmedValue.Equals(String.Empty))
                                {
                                    values.Add(null);
                                }
                                else
                                {
                                    DateTime date;
                                    // DateTime.TryParse uses the current culture, so the accepted
                                    // formats depend on the user's settings.
                                    if (DateTime.TryParse(trimmedValue, out date))
                                    {
                                        if (fieldType.Equals(AxConstants.AxType.AX_DATETIME))
                                        {
                                            date = DateTime.SpecifyKind(date, DateTimeKind.Local);
                                        }
                                        else
                                        {
                                            date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
                                        }
                                        values.Add(date.ToUniversalTime());
                                    }
                                    else
                                    {
                                        // An unparseable cell is kept as its original string and
                                        // logged under its row index; conversion goes on, so
                                        // callers must check the log as well as the return value.
                                        values.Add(value);
                                        log.AddErrorMessage(rowCounter, String.Format(FAILED_TO_PARSE_ERROR_MSG, value));
                                    }
                                }
                                rowCounter++;
                            }
                            break;
                        // Blank cells become null, and parsed values are stored as Int64; text
                        // that does not parse is kept and logged.
                        case AxConstants.AxType.AX_INT64:
                            rowCounter = 0;
                            foreach (String value in stringValues[columnCounter])
                            {
                                String trimmedValue = value.Trim();
                                if (trimmedValue.Equals(String.Empty))
                                {
                                    values.Add(null);
                                }
                                else
                                {
                                    Int64 intValue;
                                    if (Int64.TryParse(trimmedValue, out intValue))
                                    {
                                        values.Add(intValue);
                                    }
                                    else
                                    {
                                        values.Add(value);
                                        log.AddErrorMessage(rowCounter, String.Format(FAILED_TO_PARSE_ERROR_MSG, value));
                                    }
                                }
                                rowCounter++;
                            }
                            break;
                        // Text that does not fit in Int32, such as "3000000000", fails TryParse
                        // and is logged like any other bad text.
                        case AxConstants.AxType.AX_INTEGER:
                            rowCounter = 0;
                            foreach (String value in stringValues[columnCounter])
                            {
                                String trimmedValue = value.Trim();
                                if (trimmedValue.Equals(String.Empty))
                                {
                                    values.Add(null);
                                }
                                else
                                {
                                    Int32 intValue;
                                    if (Int32.TryParse(trimmedValue, out intValue))
                                    {
                                        values.Add(intValue);
                                    }
                                    else
                                    {
                                        values.Add(value);
                                        log.AddErrorMessage(rowCounter, String.Format(FAILED_TO_PARSE_ERROR_MSG, value));
                                    }
                                }
                                rowCounter++;
                            }
                            break;
                        // Double.TryParse follows the current culture, so the decimal separator
                        // must match it.
                        case AxConstants.AxType.AX_REAL:
                            rowCounter = 0;
                            foreach (string value in stringValues[columnCounter])
                            {
                                String trimmedValue = value.Trim();
                                if (trimmedValue.Equals(String.Empty))
                                {
                                    values.Add(null);
                                }
                                else
                                {
                                    Double realValue;
                                    if (Double.TryParse(trimmedValue, out realValue))
                                    {
                                        values.Add(realValue);
                                    }
                                    else
                                    {
                                        values.Add(value);
                                        log.AddErrorMessage(rowCounter, String.Format(FAILED_TO_PARSE_ERROR_MSG, value));
                                    }
                                }
                                rowCounter++;
                            }
                            break;
                        // Enum cells are turned into numbers by the client, using the enum type of
                        // the field in the output field's data set.
                        case AxConstants.AxType.AX_ENUM:
                            FieldOutputField outputField = outputFields[columnCounter];
                            Aot aotTable = AddInBase.Client(true).AotTable(connectionName, outputField.DsName, false);
                            // Means dataset not existing
                            if (aotTable == null)
                            {
                                // The break leaves only the switch: an empty list is still added
                                // for this column, the loop moves on, and the last message set is
                                // the one returned.
                                errorMessage = String.Format("{0} does not exist", outputField.DsName);
                                break;
                            }

                            // Get field values
                            AxField field = aotTable.Fields[outputField.Name];
                            // ResolveEnum returns one number per input string; -1 is treated below
                            // as a string that did not resolve.
                            List<int> enums = new List<int>(AddInBase.Client(true).ResolveEnum(connectionName, stringValues[columnCounter], field.Attributes["EnumType"]));

                            rowCounter = 0;
                            foreach (int enumValue in enums)
                            {
                                if (enumValue != -1)
                                {
                                    values.Add(enumValue);
                                }
                                else
                                {
                                    // rowCounter pairs each resolved number with its source
                                    // string, so a blank cell becomes null instead of an enum
                                    // error.
                                    string value = stringValues[columnCounter][rowCounter].Trim();
                                    if (value.Equals(String.Empty))
                                    {
                                        values.Add(null);
                                    }
                                    else
                                    {
                                        values.Add(value);
                                        log.AddErrorMessage(rowCounter, String.Format(INVALID_ENUM_ERROR_MSG, value));
                                    }
                                }
                                rowCounter++;
                            }
                            break;
                        // Other types pass through as trimmed strings, with blank cells becoming
                        // null.
                        default:
                            foreach (String value in stringValues[columnCounter])
                            {
                                String trimmedValue = value.Trim();
                                if (trimmedValue.Equals(String.Empty))
                                {
                                    values.Add(null);
                                }
                                else
                                {
                                    values.Add(trimmedValue);
                                }
                            }
                            break;
                    }
                    // Each field type adds exactly one list, so actualValues[i] lines up with
                    // fieldTypes[i].
                    actualValues.Add(values);
                    columnCounter++;
                }
            }
            catch (Exception ex)
            {
                // Any exception is returned as full text, and actualValues keeps the columns
                // converted before it.
                errorMessage = ex.ToString();
            }

            return errorMessage;
        }

        /// <summary>
        /// Process data and query for multi columns
        /// </summary>
        public static void ProcessMultiColumns(Query query, List<List<string>> stringValues, List<string> fieldTypes)
        {
            // Maps each multi column's index to the index of its first column. The first column
            // maps to itself, and every follower maps to the most recent first column seen (0 if
            // none came before it).
            Dictionary<int, int> multiColumns = new Dictionary<int, int>();
            int firstMultiColumnIndex = 0;
            int columnCounter = 0;
            DateTime firstMultiColumnDate;
            String keyOfDateColumnWithOffset = null;
            MultiColumnPeriod offset = MultiColumnPeriod.Day;
            int multiplier = 1;
            List<int> columnsToBeRemoved = new List<int>();
            List<Column> datasourceColumnToBeRemoved = new List<Column>();
            // The first column's MultiColumnFirstColumn attribute gives how many column groups are
            // folded into it.
            int firstMultiColumnNumOfValues = 0;
            // Taken before any lists are extended, so the area-id check below compares against the
            // original row count.
            int rowCount = stringValues.Count > 0 ? stringValues[0].Count : 0;
            foreach (Column column in query.Columns)
            {
                if (column.Attributes.ContainsKey(ColumnAttributes.MultiColumn) && Boolean.Parse(column.Attributes[ColumnAttributes.MultiColumn]))
                {
                    if (column.Attributes.ContainsKey(ColumnAttributes.MultiColumnFirstColumn))
                    {
                        // Only the first column can set a date offset: DateKey names the column
                        // whose date is shifted one period per group, with the period and its
                        // multiplier read from attributes.
                        firstMultiColumnNumOfValues = Int32.Parse(column.Attributes[ColumnAttributes.MultiColumnFirstColumn]);
                        if (column.Attributes.ContainsKey(ColumnAttributes.DateKey))
                        {
                            keyOfDateColumnWithOffset = column.Attributes[ColumnAttributes.DateKey];
                            offset = (MultiColumnPeriod)Enum.Parse(typeof(MultiColumnPeriod), column.Attributes[ColumnAttributes.MultiColumnPeriod]);
                            multiplier = Int32.Parse(column.Attributes[ColumnAttributes.MultiColumnPeriodMultiplier]);
                        }
                        firstMultiColumnIndex = columnCounter;
                    }
                    else
                    {
                        // Followers are dropped from the field types and from the query after
                        // their values have been moved into the first column.
                        columnsToBeRemoved.Add(columnCounter);
                        datasourceColumnToBeRemoved.Add(column);
                    }
                    multiColumns.Add(columnCounter, firstMultiColumnIndex);
                }
                columnCounter++;
            }

            int dateColumnIndex = 0;
            if (keyOfDateColumnWithOffset != null)
            {
                columnCounter = 0;
                foreach (Column column in query.Columns)
                {
                    // Locates the date column by its first field key; if several match, the last
                    // wins, and the index stays 0 when none does.
                    if ((column.Fields[0]).Key.Equals(keyOfDateColumnWithOffset))
                    {
                        dateColumnIndex = columnCounter;
                    }
                    columnCounter++;
                }
            }

            List<string> newValues;
            Dictionary<int, List<string>> valuesToAdd = new Dictionary<int, List<string>>();
            List<List<string>> valuesToBeRemoved = new List<List<string>>();
            // The number of rows each plain column must gain, (groups - 1) * rows: 3 groups of 2
            // rows give 3*2 - 2 = 4.
            int dateColumnOffset = firstMultiColumnNumOfValues * stringValues[0].Count - stringValues[0].Count;
            int periodCounter = 0;
            foreach (int multiColumnToAppendKey in multiColumns.Keys)
            {
                // Only followers are processed; the first column maps to itself and is skipped.
                if (multiColumnToAppendKey != multiColumns[multiColumnToAppendKey])
                {
                    columnCounter = 0;
                    foreach (List<string> values in stringValues)
                    {
                        if (!multiColumns.ContainsKey(columnCounter))
                        {
                            if (!valuesToAdd.ContainsKey(columnCounter))
                            {
                                valuesToAdd.Add(columnCounter, new List<string>());
                            }
                            // Plain columns gain one copy of their rows per follower until they
                            // reach the offset. With columns A, Date, M1 (first, 3 groups), M2 and
                            // M3 and 2 rows, A becomes a0,a1,a0,a1,a0,a1.
                            if (valuesToAdd[columnCounter].Count < dateColumnOffset)
                            {
                                // The date column gets its own shifted copy: group k repeats the
                                // date in its first row moved by k periods, so Date becomes d0,d1,
                                // d0+1,d0+1, d0+2,d0+2.
                                if (keyOfDateColumnWithOffset != null && columnCounter == dateColumnIndex)
                                {
                                    periodCounter++;
                                    // DateTime.Parse throws on text that is not a date, and the
                                    // method has no catch for it.
                                    firstMultiColumnDate = DateTime.Parse(values[0]);
                                    switch (offset)
                                    {
                                        case MultiColumnPeriod.Day:
                                            firstMultiColumnDate = firstMultiColumnDate.AddDays(periodCounter * multiplier);
                                            break;
                                        case MultiColumnPeriod.Week:
                                            firstMultiColumnDate = firstMultiColumnDate.AddDays(periodCounter * 7 * multiplier);
                                            break;
                                        case MultiColumnPeriod.Month:
                                            firstMultiColumnDate = firstMultiColumnDate.AddMonths(periodCounter * multiplier);
                                            break;
                                        case MultiColumnPeriod.Quarter:
                                            firstMultiColumnDate = firstMultiColumnDate.AddMonths(periodCounter * 3 * multiplier);
                                            break;
                                        case MultiColumnPeriod.Year:
                                            firstMultiColumnDate = firstMultiColumnDate.AddYears(periodCounter * multiplier);
                                            break;
                                    }
                                    newValues = new List<string>();
                                    for (int i = 0; i < values.Count; i++)
                                    {
                                        newValues.Add(firstMultiColumnDate.ToString());
                                    }
                                }
                                else
                                {
                                    newValues = new List<string>(values);
                                }
                                valuesToAdd[columnCounter].AddRange(newValues);
                            }
                        }
                        else if (multiColumnToAppendKey == columnCounter)
                        {
                            // The follower's values are queued onto its first column, so M1 ends
                            // up as M1,M2,M3 for 6 rows, and the follower's own list is marked for
                            // removal.
                            newValues = new List<string>(values);
                            if (!valuesToAdd.ContainsKey(multiColumns[multiColumnToAppendKey]))
                            {
                                valuesToAdd.Add(multiColumns[multiColumnToAppendKey], new List<string>());
                            }
                            valuesToAdd[multiColumns[multiColumnToAppendKey]].AddRange(newValues);
                            valuesToBeRemoved.Add(values);
                        }
                        columnCounter++;
                    }
                }
            }

            // Queued values are appended only after the scan, so the scan always copies the
            // original rows.
            foreach (KeyValuePair<int, List<string>> entry in valuesToAdd)
            {
                stringValues[entry.Key].AddRange(entry.Value);
            }

            foreach (List<string> values in valuesToBeRemoved)
            {
                // Lists are removed by reference, so positions shift without affecting which lists
                // go.
                stringValues.Remove(values);
            }

            // Removed from the highest index down, so each removal leaves the indexes still to be
            // removed valid.
            for (int i = columnsToBeRemoved.Count - 1; i >= 0; i--)
            {
                fieldTypes.RemoveAt(columnsToBeRemoved[i]);
            }

            foreach (Column column in datasourceColumnToBeRemoved)
            {
                query.Columns.Remove(column);
            }

            // Modify area id if needed
            String areaId = query.DataAreaId;
            // When there is one area id per original row and more than one row, the whole comma
            // list is repeated once per group, so "A,B" with 3 groups becomes "A,B,A,B,A,B" for 6
            // rows.
            if (!String.IsNullOrEmpty(areaId))
            {
                // There should be only one area id for multi column
                List<string> areaIds = new List<string>(areaId.Split(','));
                if (rowCount == areaIds.Count && areaIds.Count > 1)
                {
                    List<string> ids = new List<string>();
                    for (int i = 0; i < firstMultiColumnNumOfValues; i++)
                    {
                        ids.Add(areaId);
                    }
                    query.DataAreaId = String.Join(",", ids);
                }
            }
        }

        /// <summary>
        /// Remove Empty Columns from the query
        /// </summary>
        public static void RemoveEmptyColumns(Query query)
        {
            // Columns are collected first and removed after the loop, since query.Columns cannot
            // change while it is being enumerated.
            List<Column> columnsToRemove = new List<Column>();
            foreach (Column column in query.Columns)
            {
                String defaultValue;
                // When an attribute is missing, defaultValue is null, so the empty check always
                // holds. The default is therefore the parent attribute if present, else the child
                // attribute if present, else UploadValue.
                if (!column.Fields[0].Attributes.TryGetValue(ColumnAttributes.DefaultValueFromParent.ToString(), out defaultValue) && String.IsNullOrEmpty(defaultValue))
                {
                    if (!column.Fields[0].Attributes.TryGetValue(ColumnAttributes.DefaultValueFromChild.ToString(), out defaultValue) && String.IsNullOrEmpty(defaultValue))
                    {
                        defaultValue = column.UploadValue;
                    }
                }

                String strIsVisible;
                // A missing Visible attribute counts as visible.
                if (!column.Fields[0].Attributes.TryGetValue(ColumnAttributes.Visible.ToString(), out strIsVisible))
                {
                    bool isVisible = true;
                    strIsVisible = isVisible.ToString();
                }

                String strKeyFieldInQuery;
                // A missing UniqueField attribute counts as false.
                if (!column.Fields[0].Attributes.TryGetValue("UniqueField", out strKeyFieldInQuery))
                {
                    bool isKeyFieldInQuery = false;
                    strKeyFieldInQuery = isKeyFieldInQuery.ToString();
                }

                String strKeyFieldInView;
                if (!column.Attributes.TryGetValue(ColumnAttributes.IsMandatory, out strKeyFieldInView))
                {
                    strKeyFieldInView = false.ToString();
                }

                Boolean isCalculationColumn = column.ColumnType == ColumnType.CalculatedField;
                Boolean isDefaultValueEmpty = String.IsNullOrEmpty(defaultValue);
                // Holds the negation of the Visible attribute, so it is true for hidden columns.
                // The test below therefore removes only visible columns.
                Boolean isColumnVisible = !Boolean.Parse(strIsVisible);
                // Boolean.Parse throws on attribute text other than true or false.
                Boolean isFieldKeyInQuery = Boolean.Parse(strKeyFieldInQuery);
                Boolean isFieldKeyInView = Boolean.Parse(strKeyFieldInView);

                // A column is removed only when it has no default, is visible, is not UniqueField,
                // is not mandatory, and is not calculated.
                if (isDefaultValueEmpty && !isColumnVisible && !isFieldKeyInQuery && !isFieldKeyInView && !isCalculationColumn)
                {
                    columnsToRemove.Add(column);
                }
            }

            foreach (Column column in columnsToRemove)
            {
                query.Columns.Remove(column);

                // Remove output field
                Field field = query.GetDataSource(((Field)column.Fields[0]).DataSourceKey).OutputFields[((Field)column.Fields[0]).Key];
                if (String.IsNullOrEmpty(field.Value as String))
                {
                    query.GetDataSource(((Field)column.Fields[0]).DataSourceKey).OutputFields.Remove(((Field)column.Fields[0]).Key);
                }
            }
        }

        /// <summary>
        /// Remove all the rows from the strin values list if empty
        /// If an mandatory column doesn't have any values, remove the entire row
        /// </summary>
        public static void RemoveEmptyRowsAndEmptyMandatoryColumn(List<List<string>> stringValues, List<string> fieldTypes, Query query, TransactionLog log)
        {
            // The original row count, used at the end to decide whether DataAreaId holds one id
            // per row.
            int rowCount = stringValues.Count > 0 ? stringValues[0].Count : 0;
            List<int> rowsToBeRemoved = new List<int>();
            // Rows are counted from the first list, and every other list is read with the same row
            // number.
            for (int rowCounter = 0; rowCounter < stringValues[0].Count; rowCounter++)
            {
                // Remove empty rows/entries
                Boolean remove = true;
                // First rule: a row whose cells are all empty is removed.
                foreach (List<string> valueList in stringValues)
                {
                    if (!String.IsNullOrEmpty(valueList[rowCounter]))
                    {
                        remove = false;
                        break;
                    }
                }

                if (remove)
                {
                    rowsToBeRemoved.Add(rowCounter);
                    continue;
                }

                // remove empty rows based on mandatory columns
                List<bool> isMandatoryColumn = new List<bool>();
                foreach (Column column in query.Columns)
                {
                    bool isColumnMandatory = false;
                    if (!column.Fields[0].Attributes.ContainsKey(ColumnAttributes.DefaultValueFromParent.ToString()) || String.IsNullOrEmpty(column.Fields[0].Attributes[ColumnAttributes.DefaultValueFromParent.ToString()]))
                    {
                        if (!column.Fields[0].Attributes.ContainsKey(ColumnAttributes.DefaultValueFromChild.ToString()) || String.IsNullOrEmpty(column.Fields[0].Attributes[ColumnAttributes.DefaultValueFromChild.ToString()]))
                        {
                            if (column.Attributes.ContainsKey(ColumnAttributes.IsMandatory))
                            {
                                isColumnMandatory = Boolean.Parse(column.Attributes[ColumnAttributes.IsMandatory]);
                            }
                        }
                    }
                    isMandatoryColumn.Add(isColumnMandatory);
                }

                Boolean found = false;
                int columnCounter = 0;
                foreach (List<string> stringValue in stringValues)
                {
                    // Mandatory flags are matched to value lists by position, the same order as
                    // query.Columns.
                    if (String.IsNullOrEmpty(stringValue[rowCounter]) && isMandatoryColumn[columnCounter])
                    {
                        found = true;
                        // Without a log, the row is still removed, just without a warning.
                        if (log == null)
                        {
                            break;
                        }
                        string columnIndex = String.Empty;
                        if (columnCounter < query.Columns.Count && query.Columns[columnCounter].Fields.Count > 0)
                        {
                            columnIndex = String.Format(": {0} ({1})", ((Field)query.Columns[columnCounter].Fields[0]).Name, query.Columns[columnCounter].FieldKey);
                        }
                        // Logs one warning per removed row, with row -1, naming only the first
                        // empty mandatory column found, for example ": Amount (key)".
                        log.AddWarningMessage(-1, AtlasLabelResource.GetLabel("@LBL158") + columnIndex);
                        break;
                    }
                    columnCounter++;
                }
                if (found)
                {
                    rowsToBeRemoved.Add(rowCounter);
                    continue;
                }   

                // remove empty rows based the columns in the unique index
                List<int> indexColumnIndexes = new List<int>();
                columnCounter = 0;
                foreach (Column column in query.Columns)
                {
                    if (column.Attributes.ContainsKey(ColumnAttributes.KeyFieldForAppend) && Boolean.Parse(column.Attributes[ColumnAttributes.KeyFieldForAppend]))
                    {
                        indexColumnIndexes.Add(columnCounter);
                    }
                    columnCounter++;
                }

                if (indexColumnIndexes.Count > 0)
                {
                    Boolean indexValueFound = true;
                    foreach (int index in indexColumnIndexes)
                    {
                        String value = stringValues[index][rowCounter];
                        // Numeric keys count as empty when they are 0 or do not parse. An Int key
                        // of "0" with a string key of "" removes the row, while "0" with "X" keeps
                        // it.
                        if (fieldTypes[index].Equals(AxConstants.AxType.AX_INT64) || fieldTypes[index].Equals(AxConstants.AxType.AX_INTEGER) || fieldTypes[index].Equals(AxConstants.AxType.AX_REAL))
                        {
                            switch (fieldTypes[index])
                            {
                                case AxConstants.AxType.AX_INT64:
                                    Int64 intValue;
                                    if (Int64.TryParse(value, out intValue) && !intValue.Equals(0))
                                    {
                                        indexValueFound = false;
                                    }
                                    break;
                                case AxConstants.AxType.AX_INTEGER:
                                    Int32 value32;
                                    if (Int32.TryParse(value, out value32) && !value32.Equals(0))
                                    {
                                        indexValueFound = false;
                                    }
                                    break;
                                case AxConstants.AxType.AX_REAL:
                                    Double doubleValue;
                                    if (Double.TryParse(value, out doubleValue) && !doubleValue.Equals(0))
                                    {
                                        indexValueFound = false;
                                    }
                                    break;
                            }
                        }
                        else if (!String.IsNullOrEmpty(value))
                        {
                            indexValueFound = false;
                        }

                        if (!indexValueFound)
                        {
                            break;
                        }
                    }
                    if (indexValueFound)
                    {
                        rowsToBeRemoved.Add(rowCounter);
                    }
                }
            }

            // Remove the rows with missing data
            rowsToBeRemoved.Reverse();
            foreach (List<string> values in stringValues)
            {
                foreach (int i in rowsToBeRemoved)
                {
                    values.RemoveAt(i);
                }
            }

            // Update dataAreaId
            String areaId = query.DataAreaId;
            if (!String.IsNullOrEmpty(areaId))
            {
                List<string> areaIds = new List<string>(areaId.Split(','));
                // Area ids are trimmed the same way, but only when there was exactly one id per
                // original row; otherwise DataAreaId is left unchanged.
                if (areaIds.Count == rowCount)
                {
                    // Remove data area ids
                    foreach (int i in rowsToBeRemoved)
                    {
                        areaIds.RemoveAt(i);
                    }
                    query.DataAreaId = String.Join(",", areaIds);
                }
            }
        }

        /// <summary>
        /// Appends one line per query column to the inconsistency header: the name padded to 10
        /// characters, the list length right-aligned in 15, then the records label. "#" is shown
        /// when no list exists at that index.
        /// </summary>
        public static String GetInconsistentDataErrorMessage(List<List<string>> data, Query query)
        {
            StringBuilder message = new StringBuilder();
            message.Append(INCONSISTENT_DATA_ERROR_MSG);

            if (query != null)
            {
                // Two line breaks separate the header from the per-column lines; a null query
                // gives only the header.
                message.AppendLine();
                message.AppendLine();

                for (int i = 0; i < query.Columns.Count; i++)
                {
                    Column column = query.Columns[i];
                    if (column.Fields.Count > 0)
                    {
                        FieldOutputField field = column.Fields[0];
                        string columnCount = i < data.Count ? data[i].Count.ToString(): "#";
                        message.AppendLine(String.Format("{0,-10} : {1,15} {2}", field.Name, columnCount, STR_RECORDS));
                    }
                }
            }

            return message.ToString();
        }

        /// <summary>
        /// Validates the query result, returns the error messages.
        /// Null is returned if no errors found.
        /// </summary>
        public static String ValidateUploadTemplate(List<QueryResult> dataList)
        {
            // A null or empty list means no templates; a template whose result has no rows
            // (Count() of 0) stops the check with the no-data message.
            if (dataList == null || dataList.Count == 0)
            {
                return STR_NO_TEMPLATES_ERROR;
            }
            foreach (QueryResult result in dataList)
            {
                if (result.Count() == 0)
                {
                    return STR_NO_DATA_ERROR;
                }
            }
            return null;
        }
    }
}
