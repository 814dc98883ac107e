/*
 * Serializable holder for the logs of workbooks completed by on-demand runs.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    /// <summary>
    /// Logs for on demand queries
    /// </summary>
    [DataContract(Namespace = "", IsReference = true)]
    public class OnDemandLogs
    {
        private System.Collections.Generic.List<WorkbookLog> _completedWorkbooks = new System.Collections.Generic.List<WorkbookLog>();

        [DataMember]
        public System.Collections.Generic.List<WorkbookLog> CompletedWorkbooks
        {
            // The list is recreated when null, as after deserialization skips field initializers
            // or a caller assigns null, so readers never get null.
            get { return _completedWorkbooks ?? (_completedWorkbooks = new System.Collections.Generic.List<WorkbookLog>()); }
            set { _completedWorkbooks = value; }
        }
    }
}
