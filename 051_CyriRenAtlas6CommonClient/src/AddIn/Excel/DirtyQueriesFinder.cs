/*
 * Works out which client queries in the active workbook need refreshing because a filter source
 * changed, either directly or through queries they depend on. Each Find builds a fresh dependency
 * graph. GetQueriesWithModifiedFilterValues adds edges for declared dependencies and for named
 * filter references, and returns the queries whose resolved filter text differs from the recorded
 * value. Those queries seed a walk of the graph, and CheckQueryId sorts every id involved into
 * dirty queries, reports missing their tracking range, or neither.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.CommonClient.AddIn.Excel.ControlResolver;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel
{
    public class DirtyQueriesFinder : IDisposable
    {
        public DirtyQueriesFinder(IDirtyQueriesFinderHost host)
        {
            Host = host;
        }

        private IDirtyQueriesFinderHost Host { get; }

        /// <summary>
        /// Replaced by a new graph at the start of each Find, so edges from an earlier call never
        /// carry over.
        /// </summary>
        private Graph<string> Graph { get; set; }

        private IExcelControlResolverHost CreateResolverHost()
        {
            return Host.CreateResolverHost();
        }

        /// <summary>
        /// With no active workbook, both lists come back empty. A changed query seeds the walk only
        /// if CheckQueryId calls it dirty, so a changed lookup starts nothing, and a report lacking
        /// its range is listed as missing instead.
        /// </summary>
        public DirtyQueriesFinderResult Find()
        {
            IList<ClientQuery>
                readyForUpdateQueries;
            var queriesWithMissingTrackingNames = new List<ClientQuery>();
            var resolverHost = CreateResolverHost();

            Graph = new Graph<string>();
            if (!Host.HasActiveWorkbook)
            {
                readyForUpdateQueries = new List<ClientQuery>();
            }
            else
            {
                var queriesWithModifiedFilterValues = GetQueriesWithModifiedFilterValues(resolverHost, Graph);

                var startingIds = new List<string>();
                foreach (var item in queriesWithModifiedFilterValues)
                {
                    var id = item.Id;
                    // The callback ignores its arguments and records the loop's own id.
                    CheckQueryId(id,
                        resolverHost,
                        queriesWithMissingTrackingNames,
                        (string _, ClientQuery query) => startingIds.Add(id));
                }

                var involvedNodes = Graph.NodesDependingOn(startingIds.Distinct().ToArray()).Distinct();

                var unfilteredDirtyQueries = new List<ClientQuery>();
                foreach (var involvedId in involvedNodes)
                {
                    // Every reached id is checked again, so ids that name no query, such as a
                    // filter's referenced name, drop out. A query can enter the missing list from
                    // both passes, which is why that list goes through Distinct when the result is
                    // built.
                    CheckQueryId(involvedId,
                        resolverHost,
                        queriesWithMissingTrackingNames,
                        (_, query) => unfilteredDirtyQueries.Add(query));
                }

                readyForUpdateQueries = unfilteredDirtyQueries.Distinct().ToList();
            }

            return new DirtyQueriesFinderResult(readyForUpdateQueries, queriesWithMissingTrackingNames.Distinct().ToList());
        }

        /// <summary>
        /// For each query, clears the resolver's reference range and records the dependency edges.
        /// It then sets the reference range to the range named by the query id before resolving
        /// that query's filters.
        /// </summary>
        private List<QueryDetails> GetQueriesWithModifiedFilterValues(IExcelControlResolverHost resolverHost, Graph<string> graph)
        {
            var resolver = new ExcelControlResolver(resolverHost);
            var queryDetailses = Host.GetQueryDetailsOnly().ToList();
            var queriesWithFilterParametersChanging = new List<QueryDetails>();
            foreach (var details in queryDetailses)
            {
                resolverHost.ResetReferenceRange();
                foreach (var dependency in details.Dependencies)
                {
                    graph.DependsOn(details.Id, dependency.DependsOnQueryId);
                }

                var range = resolverHost.GetRange(details.Id);

                resolverHost.SetReferenceRange(range);

                foreach (var queryFilter in details.Filters)
                {
                    // A filter with no source reference adds no edge and is never compared.
                    if (string.IsNullOrWhiteSpace(queryFilter.RefersTo)) continue;

                    var queryFilterAtlasReference = AtlasReference.ParseExcel(queryFilter.RefersTo);
                    // A parsed name becomes an edge even when it belongs to no query.
                    if (queryFilterAtlasReference != null && !string.IsNullOrWhiteSpace(queryFilterAtlasReference.Name))
                    {
                        graph.DependsOn(details.Id, queryFilterAtlasReference.Name);
                    }

                    // Edges are added for every filter before this check, so a query that is
                    // already flagged still records all its dependencies; only the resolve and
                    // compare are skipped.
                    if (queriesWithFilterParametersChanging.Contains(details)) continue;

                    var resolveControlParameter = new ResolveControlParameter(queryFilter.RefersTo, false, true);
                    var resolveControlResult = resolver.Resolve(resolveControlParameter);
                    // Only a filter that resolves and whose text differs from LastValue flags its
                    // query; a filter that fails to resolve never does.
                    if (resolveControlResult.IsResolved && !string.Equals(queryFilter.LastValue, resolveControlResult.GetTextValues()))
                    {
                        queriesWithFilterParametersChanging.Add(details);
                    }
                }
            }

            return queriesWithFilterParametersChanging;
        }

        /// <summary>
        /// Ignores ids that match no query. Lookups are neither dirty nor missing. Reports are
        /// dirty when the range named by their content control title exists, and missing otherwise.
        /// Any other presentation is dirty, and the callback runs only for dirty queries.
        /// </summary>
        private void CheckQueryId(string queryId,
            IExcelControlResolverHost resolverHost,
            List<ClientQuery> queriesWithMissingNames,
            Action<string, ClientQuery> dirtyQueryCallbackAction)
        {
            var query = Host.GetQueryById(queryId);
            if (query != null)
            {
                bool isQueryMissingTrackingName;
                bool isDirty;
                switch (query.Presentation)
                {
                    case LookupPresentation _:
                        isQueryMissingTrackingName = false;
                        isDirty = false;
                        break;
                    case ReportPresentationBase _:
                        if (resolverHost.GetRange(query.ContentControlTitle) == null)
                        {
                            isDirty = false;
                            isQueryMissingTrackingName = true;
                        }
                        else
                        {
                            isDirty = true;
                            isQueryMissingTrackingName = false;
                        }
                        break;
                    default:
                        isDirty = true;
                        isQueryMissingTrackingName = false;
                        break;
                }

                if (isQueryMissingTrackingName)
                {
                    queriesWithMissingNames.Add(query);
                }
                else if (isDirty)
                {
                    dirtyQueryCallbackAction(queryId, query);
                }
            }
        }

        /// <summary>
        /// There is nothing to release; the empty body meets the IDisposable contract.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
