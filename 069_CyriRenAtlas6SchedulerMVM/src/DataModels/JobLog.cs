using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    /// <summary>
    /// All workbook logs for one job, keyed by JobId.
    /// </summary>
    [DataContract(Namespace = "")]
    public class JobLog
    {
        /// <summary>
        /// Id of job the logs are tied to
        /// </summary>
        [DataMember]
        public string JobId { get; set; }

        [DataMember]
        public System.Collections.Generic.List<WorkbookLog> Logs { get; set; } = new System.Collections.Generic.List<WorkbookLog>();
    }
}
