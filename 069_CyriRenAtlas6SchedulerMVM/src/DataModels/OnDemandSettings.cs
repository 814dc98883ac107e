/*
 * Serializable on-demand settings: an enabled flag, the workbooks now running, and their logs.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    [DataContract(Namespace = "", IsReference = true)]
    public class OnDemandSettings
    {
        [DataMember]
        public bool IsEnabled { get; set; } = true;

        [DataMember]
        public System.Collections.Generic.List<WorkbookEntry> RunningWorkbooks { get; set; } = new System.Collections.Generic.List<WorkbookEntry>();

        private OnDemandLogs _logs;

        public OnDemandLogs Logs
        {
            // Logs has no DataMember, so it is not serialized and is created on first read.
            get { return _logs ?? (_logs = new OnDemandLogs()); }
            set { _logs = value; }
        }
    }
}
