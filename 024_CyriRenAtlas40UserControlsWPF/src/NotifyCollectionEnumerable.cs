using System.Collections;
using System.Collections.Specialized;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Shows a collection (view) to a grid as a plain list of items that still tells the grid
    /// when the collection changes.
    /// </summary>
    public class NotifyCollectionEnumerable : IEnumerable, INotifyCollectionChanged
    {
        private readonly IEnumerable _source;

        public NotifyCollectionEnumerable(IEnumerable source)
        {
            _source = source;
            INotifyCollectionChanged notifying = source as INotifyCollectionChanged;
            if (notifying != null)
            {
                notifying.CollectionChanged += (sender, e) =>
                {
                    if (CollectionChanged != null)
                    {
                        CollectionChanged(this, e);
                    }
                };
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerator GetEnumerator()
        {
            return _source.GetEnumerator();
        }
    }
}
