/*
 * Wraps a given key and item sequence as an IGrouping. The sequence is kept by reference and
 * re-enumerated on each GetEnumerator call, so later changes to it show through.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class Grouping<TKey, TValue> : IGrouping<TKey, TValue>
    {
        private readonly IEnumerable<TValue> _items;

        public Grouping(TKey key, IEnumerable<TValue> items)
        {
            _items = items;
            Key = key;
        }

        #region IGrouping<TKey,TValue> Members

        public IEnumerator<TValue> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public TKey Key { get; private set; }

        #endregion
    }
}
