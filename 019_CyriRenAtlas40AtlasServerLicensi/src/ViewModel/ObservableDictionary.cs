/*
 * A Dictionary that raises CollectionChanged after its own Add and Clear: Add reports the added
 * key-value pair, and Clear reports a Reset.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace CyriRen.Atlas40.AtlasServerLicensingApp.ViewModel
{
    /// <summary>
    /// Dictionary a view binds to: each change is reported to the bound grid.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Because these methods are declared new, they run only when called through an
        /// ObservableDictionary reference; a call through Dictionary or IDictionary goes straight
        /// to the base and raises nothing.
        /// </summary>
        public new void Add(TKey key, TValue value)
        {
            base.Add(key, value);
            // base.Add throws on a duplicate key before this line, so a failed add raises no
            // event.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        public new void Clear()
        {
            base.Clear();
            // Reset carries no item list, so bound views reload the whole collection.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, e);
        }
    }
}
