/*
 * Extension methods that read and write upload-designer settings for a Column by storing them as
 * strings in attribute dictionaries, some on the column itself and some on its first field as
 * returned by GetFieldFromColumn. Getters parse those strings back into bools, ints and enums and
 * fall back to a fixed default when the key is missing. Many setters remove the key first and
 * write it only for the non-default value, so a missing key and the default read back the same.
 * Number-sequence setup asks the client service for the connection's data platform to pick the
 * offset account key. Query instructions and calculated-column state are handled the same way, and
 * the calculation setters change ColumnType together with CalculationQuery.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasClientServiceAppShared;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public static class UploadDesignerUtility
    {
        #region UploadDesignerHelper

        /// <summary>
        /// Reads "UniqueField" from the column's first field, and a missing key means false.
        /// bool.Parse accepts "True" or "False" regardless of case and throws on any other text, so
        /// a malformed stored value raises an exception instead of reading as false.
        /// </summary>
        public static bool GetIsUnique(this Column column)
        {
            bool isUnique = false;
            var field = column.GetFieldFromColumn();
            string attribValue = string.Empty;
            if(field.Attributes.TryGetValue("UniqueField", out attribValue))
            {
                isUnique = bool.Parse(attribValue);
            }
            return isUnique;
        }

        /// <summary>
        /// Unlike GetIsUnique, a missing key means true here, because SetIsVisible stores only
        /// "False" and removes the key for a visible column. bool.Parse throws on non-boolean text.
        /// </summary>
        public static bool GetIsVisible(this Column column)
        {
            bool value = true;
            var field = column.GetFieldFromColumn();
            string attribValue = string.Empty;
            if(field.Attributes.TryGetValue("Visible", out attribValue))
            {
                value = bool.Parse(attribValue);
            }
            return value;
        }

        /// <summary>
        /// Parent is checked before Child, and an empty attribute counts as absent. Only then does
        /// it fall back to UploadValue, which is reported with source Normal when it is not empty.
        /// </summary>
        public static string GetDefaultValue(this Column column, out UploadDefaultValueSource uploadDefaultValueSource)
        {
            var field = column.GetFieldFromColumn();
            uploadDefaultValueSource = UploadDefaultValueSource.None;
            string uploadValue;
            if (field.Attributes.TryGetValue("DefaultValueFromParent", out uploadValue) && !string.IsNullOrEmpty(uploadValue))
            {
                uploadDefaultValueSource = UploadDefaultValueSource.Parent;
            }
            else if(field.Attributes.TryGetValue("DefaultValueFromChild", out uploadValue) && !string.IsNullOrEmpty(uploadValue))
            {
                uploadDefaultValueSource = UploadDefaultValueSource.Child;
            }
            else
            {
                // Only this path can report None, when UploadValue is null or empty. For example,
                // a Parent attribute of "" and a Child attribute of "X" return "X" with source
                // Child.
                uploadValue = column.UploadValue;
                if (!string.IsNullOrEmpty(uploadValue))
                    uploadDefaultValueSource = UploadDefaultValueSource.Normal;
            }

            return uploadValue;
        }

        /// <summary>
        /// SetNumberSequenceCondition writes "True" here or removes the key, so a missing key reads
        /// as false. Any other text makes bool.Parse throw.
        /// </summary>
        public static bool GetIsNumberSequence(this Column column)
        {
            var field = column.GetFieldFromColumn();
            bool isNumberSequence = false;
            string uploadValue;
            if (field.Attributes.TryGetValue("NumberSequence", out uploadValue))
            {
                isNumberSequence = bool.Parse(uploadValue);
            }

            return isNumberSequence;
        }

        /// <summary>
        /// These field keys are copied into the field's attributes by SetNumberSequenceCondition
        /// when numbering is on. The positive and negative keys are fixed, and the offset key is
        /// chosen between the two offset constants by data platform.
        /// </summary>
        private static readonly string POSITIVE_FIELD_KEY = "Table.LedgerJournalTrans.AmountCurDebit";
        private static readonly string NEGATIVE_FIELD_KEY = "Table.LedgerJournalTrans.AmountCurCredit";
        private static readonly string OFFSET_ACCOUNT_FIELD_KEY = "Table.LedgerJournalTrans.OffsetAccount";
        private static readonly string AX_2012_OFFSET_ACCOUNT_FIELD_KEY = "Table.LedgerJournalTrans.OffsetLedgerDimension_MainAccount";
        public static NumberSequenceCondition GetNumberSequenceCondition(this Column column)
        {
            var field = column.GetFieldFromColumn(); 
            return field.NumSeqCondition;
        }

        /// <summary>
        /// Returns exactly what GetNumberSequenceCondition returns, which is the first field's
        /// NumSeqCondition.
        /// </summary>
        public static NumberSequenceCondition GetNewSequenceNumber(this Column column)
        {
            return column.GetNumberSequenceCondition();
        }

        /// <summary>
        /// Instructions live in the column's own attributes, not in the field's. A missing key
        /// returns null because TryGetValue sets the out value to its default.
        /// </summary>
        public static string GetInstructions(this Column column)
        {
            string instructions;
            column.Attributes.TryGetValue(ColumnAttributes.Instructions, out instructions);
            return instructions;
        }

        public static string GetRangeMin(this Column column)
        {
            
            return null;
        }

        public static string GetRangeMax(this Column column)
        {
            return null;
        }

        /// <summary>
        /// Uses TryParse, so unlike the field-level flags, a malformed value leaves isMandatory
        /// false instead of throwing.
        /// </summary>
        public static bool GetIsMandatory(this Column column)
        {
            bool isMandatory = false;
            string isMandatoryValueString;
            if(column.Attributes.TryGetValue(ColumnAttributes.IsMandatory, out isMandatoryValueString))
            {
                bool.TryParse(isMandatoryValueString, out isMandatory);
            }
                
            return isMandatory;
        }

        /// <summary>
        /// Parses the same tolerant way as GetIsMandatory, from the column's own attributes, so bad
        /// text reads as false.
        /// </summary>
        public static bool GetIsSkipZero(this Column column)
        {
            bool isSkipZero = false;
            string isSkipZeroValue;
            if (column.Attributes.TryGetValue(ColumnAttributes.IsSkipZero, out isSkipZeroValue))
            {
                bool.TryParse(isSkipZeroValue, out isSkipZero);
            }
            return isSkipZero;
        }

        /// <summary>
        /// SetIsDisable stores only "True", so a missing key means validation is not disabled.
        /// bool.Parse throws on other text.
        /// </summary>
        public static bool GetIsDisable(this Column column)
        {
            bool isDisable = false;
            var field = column.GetFieldFromColumn();
            string isDisableValueString;
            if (field.Attributes.TryGetValue("DisableFieldValidation", out isDisableValueString))
            {
                isDisable = bool.Parse(isDisableValueString);
            }
            return isDisable;
        }

        /// <summary>
        /// This is a column-level flag, but unlike IsMandatory it uses bool.Parse, so malformed
        /// text throws.
        /// </summary>
        public static bool GetIsMultiColumn(this Column column)
        {
            string isMultiColumnString;
            bool isMultiColumn = false;
            if (column.Attributes.TryGetValue(ColumnAttributes.MultiColumn, out isMultiColumnString))
            {
                isMultiColumn = bool.Parse(isMultiColumnString);
            }
            return isMultiColumn;
        }

        /// <summary>
        /// When the multi flag is set but no count attribute exists, the count stays 1.
        /// The one-argument SetMultiColumn sets the flag without writing a count. A count that
        /// isn't an integer throws.
        /// </summary>
        public static int GetNumColumns(this Column column)
        {
            int value = 1;
            // When the flag is missing, any stored count is ignored. For example, flag "True" with
            // count "3" gives 3, and no flag gives 1.
            if (column.GetIsMultiColumn())
            {
                string numColumnsString;
                if (column.Attributes.TryGetValue(ColumnAttributes.MultiColumnNumColumns, out numColumnsString))
                    value = int.Parse(numColumnsString);
            }
            return value;
        }

        /// <summary>
        /// Returns null when the key is missing. SetStartDateFieldKey removes the key rather than
        /// storing an empty string.
        /// </summary>
        public static string GetStartDateFieldKey(this Column column)
        {
            string value;
            column.Attributes.TryGetValue(ColumnAttributes.MultiColumnStartDateFieldKey, out value);
            return value;
        }

        /// <summary>
        /// Defaults to Day when the key is missing. Enum.Parse reads the name written by SetPeriod
        /// through period.ToString(), is case-sensitive, and throws on an unknown name.
        /// </summary>
        public static MultiColumnPeriod GetPeriod(this Column column)
        {
            MultiColumnPeriod value = MultiColumnPeriod.Day;
            string periodVal;
            if (column.Attributes.TryGetValue(ColumnAttributes.MultiColumnPeriod, out periodVal))
            {
                value = (MultiColumnPeriod)Enum.Parse(typeof(MultiColumnPeriod), periodVal);
            }
            return value;
        }

        /// <summary>
        /// A missing key or non-integer text yields 0, since int.TryParse sets its out value to 0
        /// on failure.
        /// </summary>
        public static int GetPeriodCount(this Column column)
        {
            int value = 0;
            string periodCountString;
            if (column.Attributes.TryGetValue(ColumnAttributes.MultiColumnPeriodMultiplier, out periodCountString))
            {
                int.TryParse(periodCountString, out value);
            }
            return value;
        }

        /// <summary>
        /// Reads "MethodName" from the first field and returns null when it is missing.
        /// </summary>
        public static string GetMethodCall(this Column column)
        {
            var field = column.GetFieldFromColumn();

            string methodCall = null;
            field.Attributes.TryGetValue("MethodName", out methodCall);
            return methodCall;
        }

        /// <summary>
        /// Removes the key and writes it back only for true, so false is stored as a missing key,
        /// which matches GetIsUnique's default.
        /// </summary>
        public static void SetIsUnique(this Column column, bool isUnique)
        {
            var field = column.GetFieldFromColumn();
            field.Attributes.Remove("UniqueField");
            if(isUnique)
            {
                field.Attributes["UniqueField"] = true.ToString();
            }
        }

        /// <summary>
        /// Only false is stored, and true removes the key, which GetIsVisible reads as its default
        /// of true.
        /// </summary>
        public static void SetIsVisible(this Column column, bool isVisible)
        {
            var field = column.GetFieldFromColumn();
            field.Attributes.Remove("Visible");
            if(!isVisible)
            {
                field.Attributes["Visible"] = false.ToString();
            }
        }

        /// <summary>
        /// Both field attributes, the "DefaultValue" attribute and UploadValue are cleared first,
        /// so only the storage picked by the source is set afterwards and None leaves all of them
        /// empty. Passing Parent with an empty value stores "", which GetDefaultValue skips as if
        /// it were missing.
        /// </summary>
        public static void SetDefaultValue(this Column column, UploadDefaultValueSource uploadDefaultValueSource, string defaultValue)
        {           
            var field = column.GetFieldFromColumn();
            field.Attributes.Remove("DefaultValue");
            field.Attributes.Remove("DefaultValueFromParent");
            field.Attributes.Remove("DefaultValueFromChild");

            column.UploadValue = null;

            switch (uploadDefaultValueSource)
            {
                case UploadDefaultValueSource.Normal:
                    column.UploadValue = defaultValue;
                    break;
                case UploadDefaultValueSource.Parent:
                    field.Attributes["DefaultValueFromParent"] = defaultValue;
                    break;
                case UploadDefaultValueSource.Child:
                    field.Attributes["DefaultValueFromChild"] = defaultValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// All four numbering attributes are removed and the given condition is assigned. The
        /// attributes are written back only when isNumberSequence is true.
        /// </summary>
        public static void SetNumberSequenceCondition(this Column column, bool isNumberSequence, NumberSequenceCondition numberSequenceCondition, string connectionName)
        {
            var field = column.GetFieldFromColumn();
            field.NumSeqCondition = NumberSequenceCondition.SEQUENCE;

            field.Attributes.Remove("NumberSequence");
            field.Attributes.Remove("PositiveFieldKey");
            field.Attributes.Remove("NegativeFieldKey");
            field.Attributes.Remove("OffsetAccountKey");

            field.NumSeqCondition = numberSequenceCondition;
            if (isNumberSequence)
            {
                // Only this branch calls the client service. When isNumberSequence is false,
                // connectionName is never used.
                field.Attributes["NumberSequence"] = true.ToString();
                field.Attributes["PositiveFieldKey"] = POSITIVE_FIELD_KEY;
                field.Attributes["NegativeFieldKey"] = NEGATIVE_FIELD_KEY;

                
                // Set offset account key based on data platform
                if (AtlasCommon.AtlasCommon.DataPlatformAx2012(ClientService.Client(true).GetDataPlatform(connectionName)))
                {
                    field.Attributes["OffsetAccountKey"] = AX_2012_OFFSET_ACCOUNT_FIELD_KEY;
                }
                else
                {
                    field.Attributes["OffsetAccountKey"] = OFFSET_ACCOUNT_FIELD_KEY;
                }

                
            }

        }

        /// <summary>
        /// Assigns directly without removing, so a null instruction is stored as a null entry.
        /// GetInstructions then returns null, as it does for a missing key.
        /// </summary>
        public static void SetInstructions(this Column column, string instruction)
        {
            column.Attributes[ColumnAttributes.Instructions] = instruction;
        }

        public static void SetRangeMin(this Column column, string rangeMin)
        {
            // do nothing
        }

        public static void SetRangeMax(this Column column, string rangeMax)
        {
            // do nothing
        }

        /// <summary>
        /// Always writes "True" or "False", unlike the field-level setters that remove the key for
        /// the default value.
        /// </summary>
        public static void SetIsMandatory(this Column column, bool isMandatory)
        {
            column.Attributes[ColumnAttributes.IsMandatory] = isMandatory.ToString();
        }

        public static void SetIsSkipZero(this Column column, bool isSkipZero)
        {
            column.Attributes[ColumnAttributes.IsSkipZero] = isSkipZero.ToString();
        }

        /// <summary>
        /// Only "True" is stored, and false leaves the key removed.
        /// </summary>
        public static void SetIsDisable(this Column column, bool isDisable)
        {
            var field = column.GetFieldFromColumn(); 
            field.Attributes.Remove("DisableFieldValidation");
            if (isDisable)
            {
                field.Attributes["DisableFieldValidation"] = isDisable.ToString();
            }
        }

        /// <summary>
        /// Leaves any MultiColumnNumColumns entry in place, so a count written earlier by the
        /// two-argument overload is still read by GetNumColumns once the flag is set.
        /// </summary>
        public static void SetMultiColumn(this Column column, bool isMultiColumn)
        {
            column.Attributes.Remove(ColumnAttributes.MultiColumn);
            if (isMultiColumn)
            {
                column.Attributes[ColumnAttributes.MultiColumn] = true.ToString();
            }
        }

        /// <summary>
        /// Clears both the flag and the count and writes them together only when isMultiColumn is
        /// true. For example, (true, 4) stores "True" and "4", while (false, 4) stores neither.
        /// </summary>
        public static void SetMultiColumn(this Column column, bool isMultiColumn, int numColumns)
        {
            column.Attributes.Remove(ColumnAttributes.MultiColumn);
            column.Attributes.Remove(ColumnAttributes.MultiColumnNumColumns);
            if (isMultiColumn)
            {
                column.Attributes[ColumnAttributes.MultiColumn] = true.ToString();
                column.Attributes[ColumnAttributes.MultiColumnNumColumns] = numColumns.ToString();
            }
        }

        public static void SetStartDateFieldKey(this Column column, String dateFieldKey)
        {
            column.Attributes.Remove(ColumnAttributes.MultiColumnStartDateFieldKey);
            if (!string.IsNullOrEmpty(dateFieldKey))
            {
                column.Attributes[ColumnAttributes.MultiColumnStartDateFieldKey] = dateFieldKey;
            }
        }

        /// <summary>
        /// Writes both values on every call, with no removal, storing the count as decimal text and
        /// the period as its enum name.
        /// </summary>
        public static void SetPeriod(this Column column, int periodCount, MultiColumnPeriod period)
        {
            column.Attributes[ColumnAttributes.MultiColumnPeriodMultiplier] = periodCount.ToString();
            column.Attributes[ColumnAttributes.MultiColumnPeriod] = period.ToString();
        }

        public static void SetMethodCall(this Column column, string methodCall)
        {
            var field = column.GetFieldFromColumn();
            field.Attributes.Remove("MethodName");
            if (!string.IsNullOrEmpty(methodCall))
            {
                field.Attributes["MethodName"] = methodCall;
            }
        }

        /// <summary>
        /// Every field-level helper above goes through here. It returns the first entry of Fields,
        /// so a column with no fields makes the index fail, and other fields are never consulted.
        /// </summary>
        public static FieldOutputField GetFieldFromColumn(this Column column)
        {
            return column.Fields[0];
        }

        public static string GetValue(this Column column)
        {
            return column.UploadValue;
        }
        #endregion

        /// <summary>
        /// Compares only the Key of each column's first field, so columns that differ elsewhere
        /// still compare equal. A null key on column1 makes the instance Equals call throw.
        /// </summary>
        public static bool AreColumnsEqual(this Column column1, Column column2)
        {
            // -- RUTHLESS SIMPLIFICATION. NO NEED TO EXAMINE ALL THE FIELDS. THE KEYS OF EACH COLUMN SHOULD BE ENOUGH.
            return column1.GetFieldFromColumn().Key.Equals(column2.GetFieldFromColumn().Key);
        }

        public static string GetFieldKeyFromColumn(this Column column){return column.GetFieldFromColumn().Key;}
    
        #region Query Helpers

        /// <summary>
        /// Query instructions use the AtlasQueryAttributeName key, and a missing key returns null.
        /// </summary>
        public static string GetInstructions(this Query query)
        {
            string instructions;
            query.Attributes.TryGetValue(AtlasQueryAttributeName.Instructions, out instructions);
            return instructions;
        }

        public static void SetInstructions(this Query query, string instructions)
        {
            // A null query is ignored instead of throwing.
            if(query != null)
                query.Attributes[AtlasQueryAttributeName.Instructions] = instructions;
        }

        #endregion

        #region Calculation (computed column) helpers

        /// <summary>
        /// Both conditions must hold: a CalculatedField column without a query, or a query on any
        /// other column type, reports false.
        /// </summary>
        public static bool GetIsCalculation(this Column column)
        {
            return column.ColumnType == ColumnType.CalculatedField && column.CalculationQuery != null;
        }

        public static Query GetCalculationQuery(this Column column)
        {
            return column.CalculationQuery;
        }

        /// <summary>
        /// This is not an extension method, so it is called through the class. It sets the type
        /// together with the query, so GetIsCalculation reports true whenever the query is
        /// non-null.
        /// </summary>
        public static void SetCalculationQuery(Column column, Query query)
        {
            column.CalculationQuery = query;
            column.ColumnType = ColumnType.CalculatedField;
        }
        /// <summary>
        /// Resets the type to AXField only when it was CalculatedField, and leaves every other type
        /// unchanged.
        /// </summary>
        public static void UnsetCalculationQuery(Column column)
        {
            column.CalculationQuery = null;
            if(column.ColumnType == ColumnType.CalculatedField)
                column.ColumnType = ColumnType.AXField;
        }

        /// <summary>
        /// GetDefaultValue uses this to report where the default came from, and SetDefaultValue
        /// uses it to pick which storage to write. None means no default is stored.
        /// </summary>
        public enum UploadDefaultValueSource
        {
            None,
            Normal,
            Parent,
            Child,
        }

        #endregion
    }
}
