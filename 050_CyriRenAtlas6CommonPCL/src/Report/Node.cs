/*
 * Forms one node of a tree whose children sit in a NodeCollection keyed by each child's Data.
 * AddChild registers a child and points its Parent back here, and FindChild looks one up by that
 * key, null included, returning null when absent. A node also carries source rows, a row count, a
 * linked column node and results per ValueColumnGroup.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class Node : INode
    {
        private readonly object _data;
        private readonly NodeCollection<Node> _children = new NodeCollection<Node>();
        private readonly Dictionary<ValueColumnGroup, ValueResult> _values = new Dictionary<ValueColumnGroup, ValueResult>();

        public Node() { }

        public Node(object data)
        {
            _data = data;
        }

        public object Data
        {
            get { return _data; }
        }

        public NodeCollection<Node> Children
        {
            get { return _children; }
        }

        public IList<IList<object>> DataRows { get; set; } // the underlying unprocessed data rows leading to this value

        public Node ColumnNode { get; set; } // the equivalent column node

        /// <summary>
        /// A second child with equal Data, or a second null, makes the keyed collection throw, and
        /// that child's Parent is then left unset.
        /// </summary>
        public void AddChild(Node node)
        {
            Children.AddNode(node);
            node.Parent = this;
        }

        public override string ToString()
        {
            return (Data ?? "(null)").ToString();
        }

        public Node Parent { get; set; }

        public Dictionary<ValueColumnGroup, ValueResult> Values
        {
            get { return _values; }
        }

        public int NumRows { get; set; }

        public Node FindChild(object labelData)
        {
            if (Children.ContainsKey(labelData))
            {
                return Children.GetByKey(labelData);
            }
            return null;
        }
    }
}
