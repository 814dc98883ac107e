/*
 * Result of a batch data operation: counts of deleted, inserted and updated records, an optional
 * header query result, and per-record error and warning messages keyed by record index. The Add
 * methods create a list for an index on first use and append to it. Merge folds another log's
 * messages into this one. KnownType lets the serializer carry IQueryResult as QueryResultImpl.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommon
{
    [DataContract]
    [Serializable]
    [KnownType(typeof(QueryResultImpl))]
    public class TransactionLog
    {
        /// <summary>
        /// DataContractSerializer creates objects without running field initializers and then sets
        /// these readonly fields from the stream. A payload that lacks them leaves them null.
        /// </summary>
        [DataMember]
        private readonly Dictionary<int, List<string>> _errorMessages = new Dictionary<int, List<string>>();
        [DataMember]
        private readonly Dictionary<int, List<string>> _warningMessages = new Dictionary<int, List<string>>();

        [DataMember]
        public int DeletedRecords { get; set; }
        [DataMember]
        public int InsertedRecords { get; set; }
        [DataMember]
        public int UpdatedRecords { get; set; }
        [DataMember]
        public IQueryResult HeaderQueryResult { get; set; }

        public Dictionary<int, List<string>> ErrorMessages
        {
            get
            {
                return _errorMessages;
            }
        }

        /// <summary>
        /// Repeated messages for the same index are all kept, in the order they were added.
        /// </summary>
        public void AddErrorMessage(int recordIndex, string message)
        {
            if (!_errorMessages.ContainsKey(recordIndex))
            {
                _errorMessages.Add(recordIndex, new List<string>());
            }
            _errorMessages[recordIndex].Add(message);
        }

        /// <summary>
        /// AddRange copies the items into this log's own list, so later changes to the caller's
        /// list do not affect the log. A null list throws ArgumentNullException after the empty
        /// entry has been created.
        /// </summary>
        public void AddErrorMessage(int recordIndex, List<string> message)
        {
            if (!_errorMessages.ContainsKey(recordIndex))
            {
                _errorMessages.Add(recordIndex, new List<string>());
            }
            _errorMessages[recordIndex].AddRange(message);
        }

        public Dictionary<int, List<string>> WarningMessages
        {
            get
            {
                return _warningMessages;
            }
        }

        public void AddWarningMessage(int recordIndex, string message)
        {
            if (!_warningMessages.ContainsKey(recordIndex))
            {
                _warningMessages.Add(recordIndex, new List<string>());
            }
            _warningMessages[recordIndex].Add(message);
        }

        public void AddWarningMessage(int recordIndex, List<string> message)
        {
            if (!_warningMessages.ContainsKey(recordIndex))
            {
                _warningMessages.Add(recordIndex, new List<string>());
            }
            _warningMessages[recordIndex].AddRange(message);
        }

        /// <summary>
        /// Merges only messages. This log {3:["a"]} merged with {3:["b"], 5:["c"]} becomes
        /// {3:["a","b"], 5:["c"]}. Record counts and HeaderQueryResult are left unchanged.
        /// </summary>
        public void Merge(TransactionLog log)
        {
            foreach (KeyValuePair<int, List<string>> kvp in log.ErrorMessages)
            {
                AddErrorMessage(kvp.Key, kvp.Value);
            }
            foreach (KeyValuePair<int, List<string>> kvp in log.WarningMessages)
            {
                AddWarningMessage(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// False for an unknown index and also for an index whose list is empty. Adding an empty
        /// list creates such an index.
        /// </summary>
        public bool ContainsError(Int32 index)
        {
            bool result = false;
            List<string> msgs;
            
            this.ErrorMessages.TryGetValue(index, out msgs);
            if (msgs!=null)
            {
                result = msgs.Count > 0;
            }

            return result;
        }
    }
}
