/*
 * A persisted record of one scheduled workbook: its source path, pause flag, run profile, and
 * per-query settings keyed by content control title. SynchronizeQueries rebuilds the query list
 * from the workbook's current queries, keeping matching entries and dropping the rest. Logs carry
 * no DataMember, so they are not written with the entry.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    [DataContract(Namespace = "")]
    public class WorkbookEntry
    {
        [DataMember]
        public List<QueryEntry> Queries { get; set; } = new List<QueryEntry>();

        private List<WorkbookLog> _logs = new List<WorkbookLog>();
        public WorkbookEntry(string originalFile)
        {
            OriginalFile = originalFile;
        }

        [DataMember]
        public string OriginalFile { get; set; }

        [DataMember]
        public bool IsPaused { get; set; }

        public List<WorkbookLog> Logs
        {
            get
            {
                // Data contract deserialization skips constructors and field initializers, so
                // _logs can be null after loading. It is created on first access.
                if (_logs == null)
                {
                    _logs = new List<WorkbookLog>();
                }
                return _logs;
            }
            set { _logs = value; }
        }

        public void SynchronizeQueries(IEnumerable<ClientQuery> queries)
        {
            var workingQueries = new List<QueryEntry>();

            foreach (var query in queries)
            {
                var id = query.ContentControlTitle;
                var queryEntry = Queries.FirstOrDefault(item => item.Id.Equals(id));
                if (queryEntry == null)
                {
                    queryEntry = new QueryEntry(id);
                }
                // A matched entry keeps its other settings and only its Query is replaced.
                queryEntry.Query = query;
                workingQueries.Add(queryEntry);
            }
            // Refilled in place, so the same list instance is kept; order follows the incoming
            // queries.
            Queries.Clear();
            Queries.AddRange(workingQueries);
        }

        public bool IsSourceFileExists()
        {
            return new FileInfo(OriginalFile).Exists;
        }

        [DataMember]
        public RunProfile Profile { get; set; }

        public WorkbookLog GetLastEntry()
        {
            // The log with the latest EndTime, or null when there are no logs.
            return Logs.OrderByDescending(log => log.EndTime).FirstOrDefault();
        }
    }
}
