/*
 * Collects, for each range field that refers to a cell, that reference together with the field's
 * current value as text. Client queries are flattened into the server queries of all their master
 * queries, and upload callers pass their server queries directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Office
{
	[DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = false)]
	public class QueryFilter
	{
		#region Serialised Fields
		[DataMember]
		public string RefersTo { get; set; }

		[DataMember]
		public string LastValue { get; set; }
		#endregion

		public static List<QueryFilter> GetQueryFilters(ClientQuery query)
		{
			// A query without a union query has no server queries, so the result is empty.
			if (query.UnionQuery == null)
				return new List<QueryFilter>();
			return GetServerQueryFilters(query.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries));
		}

		public static List<QueryFilter> GetServerQueryFilters(IEnumerable<IServerQuery> serverQueries)
		{
			var filters = new List<QueryFilter>();
			foreach (var serverQuery in serverQueries)
			{
				foreach (var filter in serverQuery.GetRangeFields())
				{
					// Fields without a RefersTo are skipped, so the list can be shorter than the
					// range fields.
					if (filter.HasRefersTo())
					{
						filters.Add(new QueryFilter
						{
							LastValue = (filter.Value ?? string.Empty).ToString(),
							RefersTo = filter.GetRefersTo()
						});
					}
				}
			}

			return filters;
		}
	}
}
