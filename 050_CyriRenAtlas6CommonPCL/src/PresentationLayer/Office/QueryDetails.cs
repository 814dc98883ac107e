/*
 * Bundles a query's ID, its filter cells and its dependencies into a data contract. Instances are
 * created only through the Create overloads: one takes a client query and the other an upload
 * query, whose templates supply the server queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Office
{
	[DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = false)]
	public class QueryDetails
	{
		[DataMember]
		public string Id
		{
			get { return _id; }
			set
			{
				_id = value;
				if (string.IsNullOrEmpty(_id))
				{
					// The value is stored before the check, so a rejected ID is already in place
					// when the exception is thrown.
					throw new NullReferenceException("Query ID cannot be null or empty");
				}
			}
		}

		[DataMember]
		public List<QueryFilter> Filters
		{
			// Reading the list never returns null: an empty list is created on first read.
			get { return _filters ?? (_filters = new List<QueryFilter>()); }
			set { _filters = value; }
		}

		[DataMember]
		public List<QueryDependency> Dependencies
		{
			get { return _dependencies ?? (_dependencies = new List<QueryDependency>()); }
			set { _dependencies = value; }
		}

		private List<QueryFilter> _filters;
		private string _id;
		private Dictionary<string, string> _attributes = new Dictionary<string, string>();
		private List<QueryDependency> _dependencies;

		/// <summary>
		/// Private, so the Create overloads are the only way to build an instance.
		/// </summary>
		private QueryDetails()
		{
		}

		public static QueryDetails Create(string id, ClientQuery query)
		{
			// The initializer sets Id first, so a null or empty id throws before filters or
			// dependencies are worked out.
			return new QueryDetails
			{
				Id = id,
				Filters = QueryFilter.GetQueryFilters(query),
				Dependencies = QueryDependency.BuildDependencies(query)
			};
		}

		public static QueryDetails Create(string id, UploadQuery query)
		{
			// No dependencies are built for upload queries, and reading Dependencies gives an
			// empty list.
			return new QueryDetails
			{
				Id = id,
				Filters = QueryFilter.GetServerQueryFilters(query.UploadTemplates.Select(template => template.Query))
			};
		}
	}
}
