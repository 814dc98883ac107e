/*
 * A log of one workbook run. It extends LogEntryBase with the job id, source and output file
 * names, the profile used and one log per query. GetMessages and HasError combine the workbook's
 * own messages and error flag with those of its queries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    [DataContract(Namespace = "")]
    public class WorkbookLog : LogEntryBase
    {
        [DataMember]
        public string JobId { get; set; }
        [DataMember]
        public string OriginalFileName { get; set; }
        [DataMember]
        public string OutputFileName { get; set; }

        [DataMember]
        public List<QueryLog> Queries { get; set; } = new List<QueryLog>();

        [DataMember]
        public RunProfile Profile { get; set; }

        public WorkbookLog(string originalFileName)
        {
            OriginalFileName = originalFileName;
        }

        public IEnumerable<string> GetMessages()
        {
            // Workbook-level messages come first, then each query's messages in query order.
            return Messages.Concat(Queries.SelectMany(q => q.Messages));
        }

        public bool HasError()
        {
            if (IsError)
            {
                return true;
            }

            // True when any query failed, even if the workbook itself did not.
            return Queries.Any(q => q.IsError);
        }

        public static WorkbookLog Create(WorkbookEntry workbookEntry)
        {
            return new WorkbookLog(workbookEntry.OriginalFile);
        }
    }
}
