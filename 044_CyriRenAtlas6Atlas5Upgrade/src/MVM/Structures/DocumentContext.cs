/*
 * Groups mutable query collections, each created empty: queries using snapshots, snapshot queries
 * keyed by string, upgraded queries, and queries based on the cache.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures
{
	public class DocumentContext
	{
		public List<SnapshotQuery> QueriesUsingSnapshots { get { return _queriesUsingSnapshots; } }


		private List<SnapshotQuery> _queriesUsingSnapshots = new List<SnapshotQuery>();
		public Dictionary<string, ClientQuery> SnapshotQueries = new Dictionary<string, ClientQuery>();

		public List<ClientQuery> UpgradedQueries = new List<ClientQuery>();

		public List<ClientQuery> QueriesBasedOnCache = new List<ClientQuery>();
	}
}
