/*
 * An ObservableCollection whose CollectionChanged events can be muted. Between SuspendEvents and
 * ResumeEvents, changes are applied but not announced. Resuming raises one Reset so that listeners
 * re-read the whole list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common
{
    public class ObservableCollection2<T> : ObservableCollection<T>, ICollectionEventsController
    {
        private bool _suppressNotification;

        public ObservableCollection2()
        {
        }

        public ObservableCollection2(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Only CollectionChanged is muted; the base class still raises PropertyChanged for Count
        /// and the indexer.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }

        public void SuspendEvents()
        {
            _suppressNotification = true;
        }

        public void ResumeEvents()
        {
            _suppressNotification = false;
            OnCollectionChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
            );
        }
    }
}
