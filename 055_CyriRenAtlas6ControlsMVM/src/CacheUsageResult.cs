/*
 * Counts where a cache is used as dependent queries plus a formula count; Queries starts as an
 * empty list so callers can add to it directly.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class CacheUsageResult
    {
        public CacheUsageResult()
        {
            Queries = new List<ClientQuery>();
        }

        public List<ClientQuery> Queries { get; set; }
        public int NumFormulas { get; set; }

        public int GetUsageCount()
        {
            return Queries.Count + NumFormulas;
        }
    }
}
