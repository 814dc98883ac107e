/*
 * Adds a sort and a bulk add to the binding list; each raises a Reset change notification when it
 * finishes, so bound views rebuild.
 */
namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    [Serializable]
    public class AtlasBindingList<T> : BindingList<T>
    {
        public AtlasBindingList()
        {
        }

        public AtlasBindingList(IList<T> list)
            : base(list)
        {
        }

        public void Sort(IComparer<T> comparer)
        {
            // Sorts only when the backing store is a List<T>; otherwise the order stays the same,
            // but Reset is still raised.
            var list = this.Items as List<T>;
            if (list != null)
                list.Sort(comparer);

            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public void AddRange(IEnumerable<T> collection)
        {
            foreach (T item in collection)
                Add(item);

            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
    }
}
