/*
 * Collects the result of one upload. Error and warning message lists are keyed by record index,
 * where -1 means the whole upload. The record counts and the header query result are also kept.
 * Every add goes through Messages, which creates a record's list on first use. Merge replays
 * another log's lists through the same add methods. ContainsError reports whether a record has at
 * least one error.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.AtlasType;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common
{
    /// <summary>
    /// Result of one upload: per-record error and warning messages keyed by record index (-1 for
    /// the whole upload), the record counts and the header rows written (journal uploads).
    /// </summary>
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    [KnownType(typeof(QueryResult))]
    [KnownType(typeof(Time))]
    public class TransactionLog
    {
        /// <summary>
        /// Both message fields are data members, so deserialisation can leave them null. Code
        /// should reach them through ErrorMessages and WarningMessages, not through the fields.
        /// </summary>
        [DataMember]
        private Dictionary<int, List<string>> _errorMessages = new Dictionary<int, List<string>>();
        [DataMember]
        private Dictionary<int, List<string>> _warningMessages = new Dictionary<int, List<string>>();

        [DataMember]
        public int DeletedRecords { get; set; }
        [DataMember]
        public int InsertedRecords { get; set; }
        [DataMember]
        public int UpdatedRecords { get; set; }
        [DataMember]
        public IQueryResult HeaderQueryResult { get; set; }

        /// <summary>
        /// Recreated when a deserialised log left it null.
        /// </summary>
        public Dictionary<int, List<string>> ErrorMessages
        {
            get { return _errorMessages ?? (_errorMessages = new Dictionary<int, List<string>>()); }
        }

        public Dictionary<int, List<string>> WarningMessages
        {
            // This uses the same lazy re-creation as ErrorMessages.
            get { return _warningMessages ?? (_warningMessages = new Dictionary<int, List<string>>()); }
        }

        public void AddErrorMessage(int recordIndex, string message)
        {
            Messages(ErrorMessages, recordIndex).Add(message);
        }

        public void AddErrorMessage(int recordIndex, List<string> messages)
        {
            // AddRange copies the items, so the log never holds the caller's list itself.
            Messages(ErrorMessages, recordIndex).AddRange(messages);
        }

        public void AddWarningMessage(int recordIndex, string message)
        {
            Messages(WarningMessages, recordIndex).Add(message);
        }

        public void AddWarningMessage(int recordIndex, List<string> messages)
        {
            Messages(WarningMessages, recordIndex).AddRange(messages);
        }

        /// <summary>
        /// Appends the other log's messages under the same indexes; counts and header rows are
        /// not merged.
        /// </summary>
        public void Merge(TransactionLog log)
        {
            foreach (var kvp in log.ErrorMessages)
            {
                // If both logs have errors at index 3, ["a"] and ["b"], the result is ["a","b"].
                // An index this log lacks gets a new list.
                AddErrorMessage(kvp.Key, kvp.Value);
            }
            foreach (var kvp in log.WarningMessages)
            {
                AddWarningMessage(kvp.Key, kvp.Value);
            }
        }

        public bool ContainsError(int recordIndex)
        {
            List<string> messages;
            // An index can hold an empty list, for example after adding an empty list. That index
            // still counts as having no error.
            return ErrorMessages.TryGetValue(recordIndex, out messages) && messages.Count > 0;
        }

        private static List<string> Messages(Dictionary<int, List<string>> messages, int recordIndex)
        {
            List<string> list;
            if (!messages.TryGetValue(recordIndex, out list))
            {
                list = new List<string>();
                // TryGetValue has just found no list for this index, so this Add never meets a
                // duplicate key.
                messages.Add(recordIndex, list);
            }
            return list;
        }
    }
}
