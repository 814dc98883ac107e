/*
 * Extension methods read and write upload column settings, which live in three places: properties
 * on the column itself, string entries in the column's Attributes keyed by ColumnAttributes, and
 * string entries in the attributes of the column's Field. Booleans stored as text use bool's
 * ToString form, "True" or "False". SetNumberSequence configures the field for number sequences
 * and records which ledger journal fields hold the debit amount, the credit amount and the offset
 * account, choosing the offset account by data platform.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads {
    public static class UploadColumnExtension {
        /// <summary>
        /// Field keys written into a field's attributes by SetNumberSequence; the offset account
        /// key has a separate form for AX 2012 platforms.
        /// </summary>
        private static readonly string POSITIVE_FIELD_KEY = "Table.LedgerJournalTrans.AmountCurDebit";
        private static readonly string NEGATIVE_FIELD_KEY = "Table.LedgerJournalTrans.AmountCurCredit";
        private static readonly string OFFSET_ACCOUNT_FIELD_KEY = "Table.LedgerJournalTrans.OffsetAccount";
        private static readonly string AX_2012_OFFSET_ACCOUNT_FIELD_KEY = "Table.LedgerJournalTrans.OffsetLedgerDimension_MainAccount";
        public static string GetInstruction(this UploadColumn column) {
            string result;
            // Returns null when no instruction is stored.
            column.Attributes.TryGetValue(ColumnAttributes.Instructions, out result);
            return result;
        }

        public static bool GetIsUnique(this UploadColumn column) {
            return column.IsUnique;
        }

        public static void SetIsUnique(this UploadColumn column, bool isUnique) {
            column.IsUnique = isUnique;
        }

        public static bool GetIsVisible(this UploadColumn column) {
            return column.IsVisible;
        }

        public static void SetIsVisible(this UploadColumn uploadColumn, bool isVisible) {
            uploadColumn.IsVisible = isVisible;
        }

        public static bool GetIsSkipZero(this UploadColumn column) {
            var result = false;
            string value;
            // Missing or unparseable text yields false, because TryParse leaves the result false
            // when it fails.
            if (column.Attributes.TryGetValue(ColumnAttributes.SkipZero, out value))
                bool.TryParse(value, out result);
            return result;
        }

        public static void SetIsSkipZero(this UploadColumn column, bool isSkipZero) {
            column.Attributes[ColumnAttributes.SkipZero] = isSkipZero.ToString();
        }

        public static bool GetIsDisable(this UploadColumn column) {
            var result = false;
            string value;
            if (column.Field.Attributes.TryGetValue("DisableFieldValidation", out value))
                result = bool.Parse(value);
            return result;
        }

        public static void SetIsDisable(this UploadColumn column, bool isDisable) {
            var field = column.Field;
            // False is stored as absence: the key is always removed and written back only when
            // isDisable is true, so GetIsDisable returns false in either case.
            field.Attributes.Remove("DisableFieldValidation");
            if (isDisable)
                field.Attributes["DisableFieldValidation"] = isDisable.ToString();
        }

        public static void SetNumberSequence(this UploadColumn column, NumberSequenceCondition condition, string sequenceCode, DataPlatform platform) {
            var field = column.Field;
            field.Attributes["NumberSequence"] = bool.TrueString;
            field.NumSeqCondition = condition;
            field.Value = sequenceCode;
            field.Attributes["PositiveFieldKey"] = POSITIVE_FIELD_KEY;
            field.Attributes["NegativeFieldKey"] = NEGATIVE_FIELD_KEY;
            if (AtlasCommon.DataPlatformAx2012(platform))
                field.Attributes["OffsetAccountKey"] = AX_2012_OFFSET_ACCOUNT_FIELD_KEY;
            else
                field.Attributes["OffsetAccountKey"] = OFFSET_ACCOUNT_FIELD_KEY;

            // After the field is set up, the condition and code are also passed to the column's
            // own two-argument SetNumberSequence.
            column.SetNumberSequence(condition, sequenceCode);
        }

    }
}
