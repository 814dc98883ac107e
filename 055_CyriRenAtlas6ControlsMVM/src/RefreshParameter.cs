/*
 * Carries the client queries and flags for a refresh, and Sort reorders those queries through a
 * QueryDependencyGraph.
 */
using System.Collections.Generic;
using System.Linq;

using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Common;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class RefreshParameter
    {
        public RefreshParameter(IList<ClientQuery> queries,
            bool isContextualResolve, bool isForceRefresh)
        {
            Queries = queries;
            IsContextualResolve = isContextualResolve;
            IsForceRefresh = isForceRefresh;
        }

        public IList<ClientQuery> Queries { get; set; }
        public bool IsContextualResolve { get; set; }

        public bool IsForceRefresh { get; set; }

        /// <summary>
        /// Loads the queries into the graph and replaces Queries with a new list in the graph's
        /// sorted order, without reordering the list passed in; null Queries skips the graph, and
        /// returning this allows chaining.
        /// </summary>
        public RefreshParameter Sort(QueryDependencyGraph graph)
        {
            if (Queries != null)
            {
                graph.Load(Queries);
                var sorted = graph.GetSortedQueries().ToList();
                Queries = sorted;
            }

            return this;
        }
    }
}
