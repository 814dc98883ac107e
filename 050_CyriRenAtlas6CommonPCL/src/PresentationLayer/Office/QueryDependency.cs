/*
 * Lists the IDs of the queries that a client query reads from. It walks every server query of
 * every master query in the union. A cache data source adds its name, and a local connection in a
 * cache presentation adds the data source's RefersTo text.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Office
{
	[DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = false)]
	public class QueryDependency
	{
		[DataMember]
		public string DependsOnQueryId { get; set; }

		public static List<QueryDependency> BuildDependencies(ClientQuery query)
		{
			var dependencies = new List<QueryDependency>();

			// A null query or one without a union query yields an empty list.
			if (query?.UnionQuery == null)
				return dependencies;

			foreach (var masterQuery in query.UnionQuery.MasterQueries)
			{
				foreach (var serverQuery in masterQuery.ServerQueries)
				{
					var dataSource = serverQuery.PrimaryDataSource;
					// A data source that is null or not a cache adds nothing here.
					if (dataSource?.DataSourceType == DataSourceType.Cache)
					{
						dependencies.Add(new QueryDependency
						{
							DependsOnQueryId = dataSource.Name
						});
					}

					// This provides backwards compatibility with the behaviour when
					// AtlasOffice supported drilling down into blue formulas
					if (serverQuery.DataConnection.IsLocal
						&& query.Presentation is CachePresentation)
					{
						// One server query can add two entries when its source is a cache and also
						// has a RefersTo, and duplicates are not removed.
						var refersTo = dataSource?.RefersTo;
						if (!string.IsNullOrWhiteSpace(refersTo))
						{
							dependencies.Add(new QueryDependency
							{
								DependsOnQueryId = refersTo
							});
						}
					}
				}
			}

			return dependencies;
		}
	}
}
