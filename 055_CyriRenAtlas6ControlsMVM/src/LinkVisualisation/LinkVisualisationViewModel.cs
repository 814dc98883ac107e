/*
 * Turns a client query into a Telerik diagram. Each query becomes a QueryNode holding one
 * TableNode per data source, linked from parent tables to child tables and from a relation's
 * source query to its target query. Setting Query subscribes weakly to the query's AreLinksValid
 * notification, loads the structure tree and builds the graph. Each later notification rebuilds
 * the graph and closes the edit popup. The fields and connection-details toggles are pushed onto
 * existing nodes and links. Selecting a table in the diagram marks the same table in the structure
 * tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace CyriRen.Atlas6.Controls.MVM.LinkVisualisation
{
    public class LinkVisualisationViewModel : ViewModelBase, IQueryNodeCallback
    {
        private QueryStructureViewModel _queryStructure;
        /// <summary>
        /// Created once and readonly. BuildGraph clears and refills it in place, so the bound
        /// diagram keeps the same source object.
        /// </summary>
        private readonly ObservableGraphSourceBase<object, Link> _graphSource = new ObservableGraphSourceBase<object, Link>();
        private bool _isShowStructure;
        private bool _isShowConnectionDetails;
        private object _selectedItem;
        private NewClientQuery _query;
        private PopupViewModel _editPopup;
        /// <summary>
        /// Fields are shown by default, and each new TableNode copies this value when it is built.
        /// </summary>
        private bool _isShowFields = true;
        private ILinkVisualisationView _view;

        /// <summary>
        /// Order matters here. LinkBuilders and QueryStructure must be set before Query, because
        /// the Query setter loads the structure tree and builds the graph, which looks up link
        /// builders.
        /// </summary>
        public LinkVisualisationViewModel(IAtlasController atlas, NewClientQuery query, ILinkVisualisationCallback callback)
        {
            Atlas = atlas;
            Callback = callback;
            if (Callback != null)
            {
                // If the callback returns null, an empty list is used instead, so the lookup in
                // BuildGraph simply finds no builder.
                LinkBuilders = Callback.GetLinkBuilders() ?? new List<LinkBuilderViewModel>();
            }
            EditPopup = new PopupViewModel();
            QueryStructure = new QueryStructureViewModel();
            Query = query;
        }

        public ILinkVisualisationView View
        {
            // Falls back to a NullView whose AutoLayout does nothing, so callers can use View
            // before a real view is attached.
            get { return _view ?? new NullView(); }
            set { _view = value; }
        }

        private List<LinkBuilderViewModel> LinkBuilders { get; set; }

        public ObservableGraphSourceBase<object, Link> GraphSource
        {
            get { return _graphSource; }
        }

        /// <summary>
        /// Runs in two passes over the queries. The first pass adds all query and table nodes and
        /// the parent-to-child table links. The second pass adds the mashup links between queries.
        /// That pass needs every QueryNode already in queryLookup, because a relation's source
        /// query can come later in the list.
        /// </summary>
        private void BuildGraph(NewClientQuery clientQuery)
        {
            GraphSource.Clear();

            var tableLookup = new Dictionary<NewDataSource, TableNode>();
            var queryLookup = new Dictionary<NewQuery, QueryNode>();

            foreach (var query in clientQuery.Queries)
            {
                // Matches builders by TargetQuery equality. When no builder targets this query,
                // the result is null.
                var linkBuilder = LinkBuilders.FirstOrDefault(link => link.TargetQuery == query);
                var node = new QueryNode(query, linkBuilder, this);
                // Dictionary.Add throws if the same query appears twice in clientQuery.Queries.
                queryLookup.Add(query, node);
                GraphSource.AddNode(node);

                foreach (var table in query.DataSources)
                {
                    var item = new TableNode(table, Atlas.State)
                    {
                        IsShowFields = IsShowFields
                    };
                    node.AddItem(item);
                    GraphSource.AddNode(item);

                    tableLookup.Add(table, item);

                    if (table.ParentDataSource != null)
                    {
                        // The parent data source must already have been added, either earlier in
                        // this query or in an earlier query. If it has not, the dictionary indexer
                        // throws KeyNotFoundException.
                        var source = tableLookup[table.ParentDataSource];
                        if (source == null) throw new NullReferenceException("Parent table node is null");
                        GraphSource.AddLink(new Link { Source = source, Target = item, IsShowDetails = IsShowConnectionDetails});
                    }

                }
            }

            foreach (var query in clientQuery.Queries)
            {
                var relation = query.Relation;
                if (relation != null)
                {
                    var targetNode = queryLookup[query];
                    // Query nodes are new on every build, so a query without a relation keeps the
                    // default false.
                    targetNode.IsBrokenLink = !relation.IsValidRelation;
                    if (relation.IsValidRelation)
                    {
                        // Returns null when the relation has no field joins, and then no link is
                        // drawn even though the relation is valid.
                        var sourceNode = GetSourceQueryNode(relation, queryLookup);
                        if (sourceNode != null)
                        {
                            string label = GetRelationLabel(relation);
                            GraphSource.AddLink(new Link
                            {
                                Source = sourceNode,
                                Target = targetNode,
                                IsShowDetails = IsShowConnectionDetails,
                                Join = DataSourceJoinModeViewModel.GetValue(relation.JoinMode).Label,
                                Description = label,
                                IsMashupLink = true
                            });
                        }
                    }
                    else
                    {
                        // An invalid relation also marks every table in the target query as
                        // broken.
                        foreach (var table in targetNode.InternalItems)
                        {
                            table.IsBrokenLink = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one line per field join. For example, source field Id, target field CustomerId
        /// and join label Inner give "Id = CustomerId (Inner)". A missing target field shows "(Not
        /// set)". The lines are joined with Environment.NewLine, so a relation with no joins gives
        /// an empty string.
        /// </summary>
        private static string GetRelationLabel(NewRelation relation)
        {
            string joinType = DataSourceJoinModeViewModel.GetValue(relation.JoinMode).Label;
            var lines = new List<string>();
            foreach (var fieldJoin in relation.FieldJoins)
            {
                string s1 = fieldJoin.SourceField.Name;
                NewField targetField = fieldJoin.TargetField;
                string s2 = targetField != null ? targetField.Name : "(Not set)";
                string line = string.Format("{0} = {1} ({2})", s1, s2, joinType);
                lines.Add(line);
            }
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Uses only the first field join's source field and follows Field.DataSource.Query to find
        /// its node. That query must be in queryLookup, or the indexer throws.
        /// </summary>
        private QueryNode GetSourceQueryNode(NewRelation relation, Dictionary<NewQuery, QueryNode> queryLookup)
        {
            var sourceField = relation.FieldJoins.Select(f => f.SourceField).FirstOrDefault();
            if (sourceField != null)
            {
                var sourceQuery = sourceField.Field.DataSource.Query;
                return queryLookup[sourceQuery];
            }
            return null;
        }

        public NewClientQuery Query
        {
            get { return _query; }
            set
            {
                // Captured before Set overwrites the field, so the old query can still be
                // unsubscribed.
                var oldQuery = _query;
                // Set returns false when the value is unchanged, so assigning the same query does
                // not rebuild anything. Setting null only drops the old subscription and leaves
                // the current graph as it is.
                if (Set(() => Query, ref _query, value))
                {
                    if (oldQuery != null)
                    {
                        UnregisterFromRelationEvents(oldQuery);
                    }

                    if (value != null)
                    {
                        RegisterForRelationEvents(value);
                        QueryStructure.LoadClientQueryViewModel(value);
                        BuildGraph(value);
                    }
                }
            }
        }

        private void UnregisterFromRelationEvents(NewClientQuery query)
        {
            // PropertyChangedEventManager holds its handlers weakly, so the query does not keep
            // this view model alive. The property name filter means only AreLinksValid
            // notifications reach OnRelationChanged.
            PropertyChangedEventManager.RemoveHandler(query, OnRelationChanged, GetPropertyName(() => query.AreLinksValid));
        }

        private void RegisterForRelationEvents(NewClientQuery query)
        {
            PropertyChangedEventManager.AddHandler(query, OnRelationChanged, GetPropertyName(() => query.AreLinksValid));
        }

        /// <summary>
        /// Rebuilds the whole graph from the current Query and closes any open edit popup.
        /// </summary>
        private void OnRelationChanged(object sender, PropertyChangedEventArgs e)
        {
            BuildGraph(Query);
            EditPopup.IsOpen = false;
        }

        public IAtlasController Atlas { get; set; }

        public ILinkVisualisationCallback Callback { get; set; }
        /// <summary>
        /// Creates an instance with no controller, query or callback. Because the query is null,
        /// the Query setter sees no change and builds no graph. Any failure is rethrown as a plain
        /// Exception whose message is the full text of the original, including its stack trace.
        /// </summary>
        public static LinkVisualisationViewModel Sample
        {
            get
            {
                try
                {
                    return new LinkVisualisationViewModel(null, null, null);
                }
                catch (Exception caught)
                {
                    throw new Exception(caught.ToString());
                }
            }
        }

        public QueryStructureViewModel QueryStructure
        {
            get { return _queryStructure; }
            set { Set(() => QueryStructure, ref _queryStructure, value); }
        }

        public bool IsShowStructure
        {
            get { return _isShowStructure; }
            set { Set(() => IsShowStructure, ref _isShowStructure, value); }
        }

        public bool IsShowFields
        {
            get { return _isShowFields; }
            set
            {
                // Acts only on a real change. Every TableNode in the graph gets the new value, and
                // switching fields on also asks the view to re-run its layout.
                if (Set(() => IsShowFields, ref _isShowFields, value))
                {
                    foreach (var node in GraphSource.InternalItems.OfType<TableNode>())
                    {
                        node.IsShowFields = value;
                    }
                    if (value)
                    {
                        View.AutoLayout();
                    }
                }
            }
        }

        public bool IsShowConnectionDetails
        {
            get { return _isShowConnectionDetails; }
            set
            {
                // Applied to every existing link. Table-to-table links have no Join label, so
                // Link.IsShowDetails still reports false for them.
                if (Set(() => IsShowConnectionDetails, ref _isShowConnectionDetails, value))
                {
                    foreach (var link in GraphSource.InternalLinks)
                    {
                        link.IsShowDetails = value;
                    }
                }
            }
        }

        public Object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                Set(() => SelectedItem, ref _selectedItem, value);

                // Selecting a diagram TableNode marks the structure tree table whose NewDataSource
                // matches and clears the mark on the others. Selecting anything else leaves the
                // tree's marks unchanged.
                if (value is TableNode)
                {
                    var item = (TableNode) value;
                    var items = GetTableNodes().ToList();
                    foreach (var node in items)
                    {
                        node.IsSelected = node.Table == item.Table;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the table nodes under each top-level ConnectionNode in the structure tree. Other
        /// node types are skipped.
        /// </summary>
        private IEnumerable<Wizards.SnippetsLibrary.TableNode> GetTableNodes()
        {
            var items = QueryStructure.Nodes;
            foreach (var node in items.OfType<ConnectionNode>().SelectMany(con => con.Tables))
            {
                yield return node;
            }
        }

        /// <summary>
        /// Lazily yields the nodes that no link points to: a query node with no mashup link into
        /// it, then each of its tables that is not a link target. TableNodes are also checked
        /// directly because GraphSource holds them as items too, and the processed list stops any
        /// table from being yielded twice. Each check scans every link, so the cost grows with
        /// nodes times links.
        /// </summary>
        public IEnumerable<object> GetRoots()
        {
            var processed = new List<object>();
            foreach (var node in GraphSource.InternalItems)
            {
                if (node is QueryNode)
                {
                    var server = (QueryNode) node;
                    // Proccess server.
                    if (GraphSource.InternalLinks.All(item => item.Target != server))
                    {
                        processed.Add(server);
                        yield return server;
                    }

                    foreach (var table in server.InternalItems)
                    {
                        if (GraphSource.InternalLinks.All(item => item.Target != table) && !processed.Contains(table))
                        {
                            processed.Add(table);
                            yield return table;
                        }
                    }
                }
                else if (node is TableNode)
                {
                    var table = node as TableNode;
                    if (GraphSource.InternalLinks.All(item => item.Target != table) && !processed.Contains(table))
                    {
                        processed.Add(table);
                        yield return table;
                    }
                }
            }
        }

        /// <summary>
        /// Called from a QueryNode's EditCommand. It puts that node's LinkBuilder into the popup,
        /// where it may be null, and opens the popup.
        /// </summary>
        public void OnEdit(QueryNode node)
        {
            EditPopup.Content = node.LinkBuilder;
            EditPopup.IsOpen = true;
        }

        public PopupViewModel EditPopup
        {
            get { return _editPopup; }
            set { Set(() => EditPopup, ref _editPopup, value); }
        }

        internal class NullView : ILinkVisualisationView
        {
            public void AutoLayout()
            {
                
            }
        }
    }
}
