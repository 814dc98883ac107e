/*
 * Reports the outcome of a run: state, elapsed time, success text, and lists of error and warning
 * messages. UploadExecutionStatus adds counts of deleted, inserted and updated records for
 * uploads. The message lists are created on demand, so callers can add to them or clear them even
 * when deserialization left them null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class ExecutionStatus
    {
        /// <summary>
        /// These initializers cover objects built by the constructor. The getters below cover
        /// deserialized objects, where initializers do not run.
        /// </summary>
        private List<string> _errorMessages = new List<string>();
        private List<string> _warningMessages = new List<string>();

        [DataMember]
        public TimeSpan ElapsedTime { get; set; }

        [DataMember]
        public List<string> ErrorMessages
        {
            get { return _errorMessages ?? (_errorMessages = new List<string>()); }
            set { _errorMessages = value; }
        }

        [DataMember]
        public ExecutionState State { get; set; }

        [DataMember]
        public string SuccessMessage { get; set; }

        [DataMember]
        public UploadExecutionStatus UploadStatus { get; set; }

        [DataMember]
        public List<string> WarningMessages
        {
            get { return _warningMessages ?? (_warningMessages = new List<string>()); }
            set { _warningMessages = value; }
        }

        /// <summary>
        /// Shows only the state, formatted as the enum member's name, or as its number if the value
        /// is not a defined member.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", State);
        }

        /// <summary>
        /// Goes through the getters, so null lists are replaced by empty ones instead of throwing.
        /// ElapsedTime, State, SuccessMessage and UploadStatus are left unchanged.
        /// </summary>
        public void ClearMessages()
        {
            ErrorMessages.Clear();
            WarningMessages.Clear();
        }
    }

    /// <summary>
    /// Record counts from an upload. Each count starts at 0, and nothing here keeps them
    /// non-negative.
    /// </summary>
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class UploadExecutionStatus
    {
        [DataMember]
        public int DeletedRecords { get; set; }

        [DataMember]
        public int InsertedRecords { get; set; }

        [DataMember]
        public int UpdatedRecords { get; set; }
    }
}
