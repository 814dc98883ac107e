/*
 * Builds a dependency graph between queries, keyed by content control title. A query depends on
 * the references in its range filters, on a query-result data source, and on a local table it
 * caches. Load must run before any other member, because it creates both the graph and the title
 * lookup and rebuilds them on every call. FindDependents and GetSortedQueries read node names from
 * the graph and map them back to loaded queries. The parse callback, which matches the signatures
 * of AtlasReference.ParseAddIn and ParseExcel, decides how reference text is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Common
{
	public delegate AtlasReference ParseReferenceDelegate(string refersTo);

	public class QueryDependencyGraph
	{
		private Graph<string> _graph;

		private ParseReferenceDelegate ParseCallback { get; }
		private Dictionary<string, ClientQuery> LookupQueryByName { get; set; }

		public ClientQuery GetQueryByName(string name)
		{
			ClientQuery query;
			LookupQueryByName.TryGetValue(name, out query);
			return query;
		}

		public QueryDependencyGraph(ParseReferenceDelegate parseCallback)
		{
			ParseCallback = parseCallback;
		}

		public void Load(IEnumerable<ClientQuery> queries)
		{
			_graph = new Graph<string>();
			// Lookup keys compare case-insensitively. If a title repeats, the later query
			// overwrites the earlier one when the loop body ends.
			LookupQueryByName = new Dictionary<string, ClientQuery>(StringComparer.InvariantCultureIgnoreCase);
			foreach (var query in queries)
			{
				if (query == null)
				{
					continue;
				}

				var controlTitle = query.ContentControlTitle;
				var queryReferences = GetQueryReferences(query).ToArray();
				if (queryReferences.Any())
				{
					foreach (var reference in queryReferences)
					{
						_graph.DependsOn(controlTitle, reference.Name);
					}
				}
				else
				{
					// A query with no references is still added as a node, so sorting includes it.
					_graph.AddNode(controlTitle);
				}

				LookupQueryByName[query.ContentControlTitle] = query;
			}
		}

		public List<ClientQuery> FindDependents(IEnumerable<string> controlNames)
		{
			var result = new List<ClientQuery>();
			foreach (var controlName in controlNames)
			{
				ClientQuery query;
				LookupQueryByName.TryGetValue(controlName, out query);

				var nodes =
					_graph.NodesDependingOn(controlName).Select(name =>
					                                            {
						                                            ClientQuery item;
						                                            LookupQueryByName.TryGetValue(name, out item);
						                                            return item;
					                                            }).Where(item => item != null);

				result.AddRange(nodes);
			}

			// One query can depend on several of the given controls; Distinct keeps it only once.
			return result.Distinct().ToList();
		}

		public IEnumerable<ClientQuery> GetSortedQueries()
		{
			// Sorted names that map to no loaded query are dropped.
			return _graph.Sort().Select(GetQueryByName).Where(query => query != null);
		}

		private IEnumerable<AtlasReference> GetQueryReferences(ClientQuery query)
		{
			var isLocalTableCache = query.IsLocalCache();

			return query.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries.SelectMany(server =>
			{
				// Filter references that the callback cannot parse come back null and are dropped.
				var references = server.GetRangeFields().Select(filter => ParseReference(filter.GetRefersTo())).Where(reference => reference != null).ToList();

				if (server.PrimaryDataSource.DataSourceType == DataSourceType.QueryResult)
				{
					// This entry can be null; the Where clause on the combined sequence removes
					// it.
					references.Add(ParseReference(server.PrimaryDataSource.Name));
				}

				if (isLocalTableCache)
				{
					var tableName = server.PrimaryDataSource.GetLocalTable();
					// Skipped when the cached table has the query's own title, so a query never
					// depends on itself.
					if (tableName != query.ContentControlTitle)
					{
						references.Add(AtlasReference.CreateName($"={tableName}", tableName));
					}
				}

				return references;
			})).Where(refer => refer != null);
		}

		private AtlasReference ParseReference(string refersTo)
		{
			return ParseCallback.Invoke(refersTo);
		}
	}
}
