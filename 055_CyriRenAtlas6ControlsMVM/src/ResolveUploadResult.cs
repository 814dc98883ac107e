/*
 * Carries the outcome of resolving an upload query: the query itself, the transaction logs
 * collected, and the query results. HasErrors and GetReturnFieldValue both read the logs, and
 * MergeLogsFrom folds another result's logs into these one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient.BatchUpload;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class ResolveUploadResult
    {
        /// <summary>
        /// The upload query that was resolved
        /// </summary>
        public UploadQuery UploadQuery { get; set; }

        /// <summary>
        /// Transaction logs collected in the resolve.
        /// </summary>
        public IList<TransactionLog> Logs { get; set; }

        public IList<IQueryResult> Data { get; set; }
        
        public bool HasErrors
        {
            get
            {
                // True when any log holds at least one error message; Logs must be set, because
                // Any is called on it directly.
                return Logs.Any(l => l.ErrorMessages.Any());
            }
        }

        public ResolveUploadResult(IList<TransactionLog> logs, IList<IQueryResult> data, UploadQuery uploadQuery)
        {
            UploadQuery = uploadQuery;
            Logs = logs;
            Data = data;
        }

        public void MergeLogsFrom(ResolveUploadResult result)
        {
            if (result != null && result.Logs != null && Logs != null)
            {
                // Logs are paired by position, so merging happens only when both lists have the
                // same count. Otherwise, or when either side is null, nothing is merged and no
                // error is raised.
                if (result.Logs.Count.Equals(Logs.Count))
                {
                    for (int i = 0; i < result.Logs.Count; i++)
                    {
                        Logs[i].Merge(result.Logs[i]);
                    }
                }
            }
        }

        public string GetReturnFieldValue()
        {
            // Passes both the logs and the upload query this result was built with.
            return TransactionLogHelper.GetReturnFieldValue(Logs, UploadQuery);
        }
    }
}
