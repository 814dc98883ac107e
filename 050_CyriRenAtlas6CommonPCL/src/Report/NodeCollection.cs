/*
 * Keeps INode items keyed by their Data, swapping a null Data or lookup key for one private
 * sentinel object, since KeyedCollection cannot hold a null key. GetByKey throws when the key is
 * absent.
 */
using System.Collections.ObjectModel;

namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class NodeCollection<T> : KeyedCollection<object, T> where T : INode
    {
        private static object NULL_KEY = new object();

        protected override object GetKeyForItem(T item)
        {
            return item.Data ?? NULL_KEY;
        }

        public T GetByKey(object key)
        {
            return this[key ?? NULL_KEY];
        }

        public bool ContainsKey(object key)
        {
            return this.Contains(key ?? NULL_KEY);
        }

        public void AddNode(T node)
        {
            base.Add(node);
        }
    }
}
