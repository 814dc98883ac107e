/*
 * Keeps a dependency graph over values of T and orders it. DependsOn(a, b) stores an edge from b
 * to a, meaning b comes before a. Sort does a topological sort: it pops nodes with no incoming
 * edge from a stack and releases each target once its last incoming edge is gone. NodesDependingOn
 * follows outgoing edges depth-first from the given start nodes. Both work on copies of the lists,
 * so the graph itself is unchanged. Node identity uses T.Equals.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Common
{
    public class Graph<T>
    {
        private readonly List<T> _nodes = new List<T>();
        private readonly List<GraphEdge<T>> _edges = new List<GraphEdge<T>>();

        public List<GraphEdge<T>> Edges => _edges;

        public List<T> Nodes => _nodes;

        //Adds an edge between a and b
        public void DependsOn(T a, T b)
        {
            // skip an edge that already exists
            if (Edges.All(edge => !(edge.Source.Equals(b) && edge.Target.Equals(a))))
            {
                // Ensure both ends are defined
                AddNode(b);
                // Both ends are registered before the edge, so every edge endpoint is also in
                // Nodes.
                AddNode(a);
                Edges.Add(new GraphEdge<T>(b, a));
            }
        }

        public void AddNode(T node)
        {
            if (!Nodes.Contains(node))
            {
                Nodes.Add(node);
            }
        }

        private static IEnumerable<T> FindRootNodes(IList<T> nodes, IList<GraphEdge<T>> edges)
        {
            return nodes.Where(n => edges.All(e => !e.Target.Equals(n)));
        }

        private static bool IsNodeRoot(List<GraphEdge<T>> edges, T node)
        {
            return edges.All(e => !e.Target.Equals(node));
        }

        public List<T> Sort()
        {
            var edgesCopy = Edges.ToList();
            var list = new List<T>();
            var nodeCopy = Nodes.ToList();
            // These are the nodes with no incoming edge. The stack pops them last-found first.
            var rootNodes = new Stack<T>(FindRootNodes(nodeCopy, edgesCopy));

            while (rootNodes.Any())
            {
                var node = rootNodes.Pop();
                nodeCopy.Remove(node);

                list.Add(node);

                foreach (var edge in edgesCopy.Where(e => e.Source.Equals(node)).ToArray())
                {
                    edgesCopy.Remove(edge);
                    var target = edge.Target;
                    // A target becomes ready only when its last incoming edge has been removed.
                    if (IsNodeRoot(edgesCopy, target))
                    {
                        rootNodes.Push(target);
                    }
                }
            }

            // Anything left is on a cycle or lies downstream of one. Those nodes are appended in
            // insertion order, so Sort never throws on a cycle, but that tail is not
            // dependency-ordered.
            list.AddRange(nodeCopy);

            return list;
        }

        public List<T> NodesDependingOn(params T[] startNodes)
        {
            var edgesCopy = Edges.ToList();

            var list = new List<T>();

            var toDoNodes = new Stack<T>();
            // The start nodes are pushed in reverse, so the first one given is visited first.
            foreach (var node in startNodes.Reverse())
            {
                toDoNodes.Push(node);
            }

            while (toDoNodes.Any())
            {
                var node = toDoNodes.Pop();
                list.Add(node);

                // Each edge is removed once it is followed, so a cycle ends the walk instead of
                // looping. A node reached by several paths is added once per path. For example,
                // with edges A→B, A→C and B→C, C appears twice when starting from A.
                foreach (var edge in edgesCopy.Where(e => e.Source.Equals(node)).ToArray())
                {
                    edgesCopy.Remove(edge);
                    toDoNodes.Push(edge.Target);
                }
            }

            return list;
        }
    }

    public class GraphEdge<T>
    {
        public GraphEdge(T source, T target)
        {
            Source = source;
            Target = target;
        }

        public T Source { get; set; }
        public T Target { get; set; }
    }
}
