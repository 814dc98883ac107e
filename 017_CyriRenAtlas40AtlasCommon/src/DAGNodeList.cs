using System;
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// A List class to hold a list of DAGNodes
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DAGNodeList<T> : System.Collections.ObjectModel.Collection<DAGNode<T>>
    {
        /// <summary>
        /// standard constructor
        /// </summary>
        public DAGNodeList() : base() { }

        /// <summary>
        /// Finds the node in the list, which has a value from the passed parameter
        /// </summary>
        /// <param name="value">value to found</param>
        /// <returns>found node</returns>
        public DAGNode<T> FindByValue(T value)
        {
            // Linear scan. The first match wins, and null means no match.
            foreach (DAGNode<T> node in Items)
            {
                // Equals is called on each node's Value, so node values must be non-null. The
                // searched value may be null.
                if (node.Value.Equals(value))
                    return node;
            }

            // If we reached here, we didn't find a matching node
            return null;
        }

        /// <summary>
        /// Finds the node in the list, which has a value from the passed parameter
        /// </summary>
        /// <param name="value">value to found</param>
        /// <returns>found node</returns>
        public DAGNode<T> FindByValue(T value, ComparatorDelegate compar)
        {
            foreach (DAGNode<T> node in Items)
            {
                // compar gets the node's value first and the searched value second.
                if (compar(node.Value, value))
                    return node;
            }

            // If we reached here, we didn't find a matching node
            return null;
        }
    }
}
