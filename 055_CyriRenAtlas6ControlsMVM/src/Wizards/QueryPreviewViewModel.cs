/*
 * Builds a read-only tree for previewing a wizard query: one "Query" root holding the output
 * fields and server queries. Each server query holds its fields and tables, and each table holds
 * its fields and filters. Items holds that single root for binding.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards
{
    public class QueryPreviewViewModel
    {
        private readonly ObservableCollection<Node> _items = new ObservableCollection<Node>();

        public QueryPreviewViewModel(NewClientQuery query)
        {
            var rootNode = new Node("Query", new[]
                {
                    new Node("Output Fields", query.OutputFields.Select(CreateFieldNode)),
                    new Node("Server Queries", query.Queries.Select(CreateQueryNode)), 
                });
            Items.Add(rootNode);
        }

        public ObservableCollection<Node> Items { get { return _items; } }

        private Node CreateQueryNode(NewQuery query)
        {
            return new Node("Server Query", new[]
                {
                    new Node("Fields", query.SelectedFields.Select(CreateFieldNode)),
                    new Node("Tables", query.DataSources.Select(CreateTableNode)),
                });
        }

        /// <summary>
        /// The Fields and Filters branches appear only when non-empty, so a table with neither
        /// shows as a bare name.
        /// </summary>
        private Node CreateTableNode(NewDataSource ds)
        {
            return new Node(ds.Name, new[]
            {
                ds.Fields.Any() ? new Node("Fields", ds.Fields.Select(CreateFieldNode)) : null,
                ds.Filters.Any() ? new Node("Filters", ds.Filters.Select(CreateFilterNode)) : null
            }.Where(node => node != null));
        }

        /// <summary>
        /// Shows a filter as its name and criteria, e.g. "Region: West".
        /// </summary>
        private Node CreateFilterNode(NewFilter filter)
        {
            return new Node(filter.Name + ": " + filter.Criteria);
        }

        private Node CreateFieldNode(IOutputField field)
        {
            return new Node(field.Name);
        }
    }
}
