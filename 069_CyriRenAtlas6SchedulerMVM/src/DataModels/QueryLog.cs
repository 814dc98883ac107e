/*
 * Log entry for one query, serialized with its Id plus the base timing and error fields.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    [DataContract(Namespace = "")]
    public class QueryLog: LogEntryBase
    {
        [DataMember]
        public string Id { get; set; }

        public QueryLog(string id)
        {
            Id = id;
        }
    }
}
