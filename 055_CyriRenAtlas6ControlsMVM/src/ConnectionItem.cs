/*
 * Pairs one connection name with the query that uses it, so queries can be grouped by name.
 */
namespace CyriRen.Atlas6.Controls.MVM
{
    public class ConnectionItem
    {
        public ConnectionItem(string connectionName, QueryItem queryItem)
        {
            Name = connectionName;
            Query = queryItem;
        }

        public string Name { get; }

        public QueryItem Query { get; }
    }
}
