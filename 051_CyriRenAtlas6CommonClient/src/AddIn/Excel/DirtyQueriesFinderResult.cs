/*
 * Holds the result of a dirty-query search: the dirty queries exactly as passed in, plus the
 * queries with missing names. That second list is never null, because the constructor swaps a null
 * for an empty list.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel
{
    public class DirtyQueriesFinderResult
    {
        public DirtyQueriesFinderResult(IList<ClientQuery> dirtyQueries, List<ClientQuery> queriesWithMissingNames)
        {
            Result = dirtyQueries;
            QueriesWithMissingNames = queriesWithMissingNames ?? new List<ClientQuery>();
        }

        public IList<ClientQuery> Result { get; }
        public List<ClientQuery> QueriesWithMissingNames { get; }
    }
}
