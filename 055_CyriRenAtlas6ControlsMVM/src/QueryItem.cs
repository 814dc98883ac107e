/*
 * Wraps a query and lists each distinct connection name it uses.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class QueryItem
    {
        public QueryItem(IReplaceQueryConnections query)
        {
            Query = query;

            // Each name becomes a ConnectionItem pointing back to this query. For connections
            // named A, B, A, this yields two items, A and B.
            UniqueConnections = query.Connections.Select(con => con.Name).Distinct().Select(name => new ConnectionItem(name, this)).ToList();
        }
        public IReplaceQueryConnections Query { get; }
        public List<ConnectionItem> UniqueConnections { get; }

    }
}
