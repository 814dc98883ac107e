using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// Represents any node type that can be displayed in a ContainerModelTreeView.
    /// </summary>
    public class NodeDataModel : TreeViewItemModelBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of a NodeDataModel.
        /// </summary>
        public NodeDataModel()
        {
            // Items is never null, so ChildrenCount and HasChildren are safe to call on a new
            // node.
            Items = new ObservableCollection<NodeDataModel>();
        }


        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the NodeDataModelobject that is the parent of this object.
        /// </summary>
        public NodeDataModel Parent { get; set; }

        /// <summary>
        /// Gets the child NodeDataModel objects of this object.
        /// </summary>
        public ObservableCollection<NodeDataModel> Items { get; private set; }

        /// <summary>
        /// Gets whether this node has any child model objects.
        /// </summary>
        public bool HasChildren
        {
            get { return ChildrenCount() > 0; }
        }


        #endregion

        #region Member functions

        public int ChildrenCount()
        {
            return Items.Count;
        }

        /// <summary>
        /// Adds the argument-specified child node to this node.
        /// </summary>
        public void AddChild(NodeDataModel childNode)
        {
            // The same node can be added twice. Parent always points at the node that added or
            // inserted it last.
            Items.Add(childNode);
            childNode.Parent = this;
        }

        /// <summary>
        /// Removes the argument-specified child node from this node.
        /// </summary>
        public void RemoveChild(NodeDataModel childNode)
        {
            // Parent is set to null even when childNode was not in Items. A node that belongs to
            // another parent then loses its Parent link.
            Items.Remove(childNode);
            childNode.Parent = null;
        }

        /// <summary>
        /// Inserts the argument-specified child node at the given index in this node.
        /// </summary>
        public void InsertChild(int index, NodeDataModel childNode)
        {
            // index may equal Count, which appends.
            Items.Insert(index, childNode);
            childNode.Parent = this;
        }

        /// <summary>
        /// Swaps the child at currentIndex with the child at newIndex.
        /// </summary>
        public void MoveChild(int currentIndex, int newIndex)
        {
            // The two slots trade places, so nodes between the two indexes keep their positions.
            // Each assignment raises its own Replace notification. Both indexes must lie within
            // 0..Count-1, or the indexer throws. Parent needs no change, because both nodes stay
            // in this list.
            NodeDataModel node = Items[currentIndex];
            Items[currentIndex] = Items[newIndex];
            Items[newIndex] = node;
        }

        /// <summary>
        /// Swaps node with the child at newIndex.
        /// </summary>
        public void MoveChild(NodeDataModel node, int newIndex)
        {
            // When node is not a child, IndexOf returns -1 and the indexer in the swap throws
            // ArgumentOutOfRangeException.
            int currentIndex = Items.IndexOf(node);
            MoveChild(currentIndex, newIndex);
        }

        /// <summary>
        /// Removes the child at the given index. 
        /// </summary>
        /// <param name="index">The index of the child node to remove.</param>
        public void RemoveChild(int index)
        {
            // Parent is cleared before the removal, because the node can no longer be reached by
            // index once RemoveAt has run.
            Items[index].Parent = null;
            Items.RemoveAt(index);
        }

        /// <summary>
        /// Gets the index of the given child node.
        /// </summary>
        public int IndexOfChild(NodeDataModel childNode)
        {
            return Items.IndexOf(childNode);
        }


        #endregion
    }


}
