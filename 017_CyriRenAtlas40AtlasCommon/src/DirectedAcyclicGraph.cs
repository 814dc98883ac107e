using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Represents a DAG (directed acyclic graph).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DirectedAcyclicGraph<T>
    {
        private DAGNodeList<T> _nodes = new DAGNodeList<T>();

        /// <summary>
        /// Property to get nodes of the graph
        /// </summary>
        public DAGNodeList<T> Nodes
        {
            get { return _nodes; }
        }

        private ComparatorDelegate _comparator;

        /// <summary>
        /// Standard constructor, saves the specific comparator to the graph
        /// </summary>
        /// <param name="comparatorDelegate"></param>
        public DirectedAcyclicGraph(ComparatorDelegate comparatorDelegate)
        {
            // Used only by the value-based methods and Contains. Node-based methods compare nodes
            // by reference.
            _comparator = comparatorDelegate;
        }


        /// <summary>
        /// Adds a new node to the graph
        /// </summary>
        /// <param name="node">node to add</param>
        public void AddNode(DAGNode<T> node)
        {
            // Duplicates are not checked. Value lookups return the first matching node.
            _nodes.Add(node);
        }

        /// <summary>
        /// Adds a new node to the graph
        /// </summary>
        /// <param name="value">value to wrap to a node, and to add to the graph</param>
        public void AddNode(T value)
        {
            _nodes.Add(new DAGNode<T>(value));
        }


        /// <summary>
        /// Adds a edge between two nodes. The nodes are determined by the values from the passed parameter
        /// </summary>
        /// <param name="from">value of the source node</param>
        /// <param name="to">value of the target node</param>
        public void AddDirectedEdge(T from, T to)
        {
            // Find the appropriate nodes
            _nodes.FindByValue(from, _comparator).Children.Add(_nodes.FindByValue(to, _comparator));

            // Both values must already be in the graph, because FindByValue returns null for a
            // missing one. Children is updated before Parents. Calling twice adds the edge twice.
            _nodes.FindByValue(to, _comparator).Parents.Add(_nodes.FindByValue(from, _comparator));
        }


        /// <summary>
        /// Adds a edge between two nodes.
        /// </summary>
        /// <param name="from">source node</param>
        /// <param name="to">target node</param>
        public void AddDirectedEdge(DAGNode<T> from, DAGNode<T> to)
        {
            // The nodes need not be in Nodes. Repeated calls add duplicate links.
            from.Children.Add(to);
            to.Parents.Add(from);
        }

        /// <summary>
        /// Deletes an edge between two nodes.
        /// </summary>
        /// <param name="from">source node</param>
        /// <param name="to">target node</param>
        public void DeleteDirectedEdge(DAGNode<T> from, DAGNode<T> to)
        {
            // Removes only the first matching link. An absent link is ignored without throwing.
            from.Children.Remove(to);
            to.Parents.Remove(from);
        }

        /// <summary>
        /// Deletes an edge between two nodes. The nodes are determined by the values from the passed parameter
        /// </summary>
        /// <param name="from">value of the source node</param>
        /// <param name="to">value of the target node</param>
        public void DeleteDirectedEdge(T from, T to)
        {
            // Find the appropriate nodes
            _nodes.FindByValue(from, _comparator).Children.Remove(_nodes.FindByValue(to, _comparator));

            // Both values must be present in the graph, as for AddDirectedEdge.
            _nodes.FindByValue(to, _comparator).Parents.Remove(_nodes.FindByValue(from, _comparator));
        }


        /// <summary>
        /// Searches for a value between the node values.
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>If it's true, the value exists</returns>
        public bool Contains(T value)
        {
            // Matches through the comparator, not through the default Equals.
            return (_nodes.FindByValue(value, _comparator) != null);
        }


        /// <summary>
        /// Removes all nodes from the graph
        /// </summary>
        public void Clear()
        {
            // Only the graph's list is emptied. Parent and child links between the removed nodes
            // stay as they were.
            _nodes.Clear();
        }

    }
}
