/*
 * Gives XAML four helpers: a uniform margin for a panel's children, applied when the panel loads;
 * two-way syncing between a ListBox's selection and a bound IList; scrolling a ListBox to an item;
 * and a markup extension that resolves a resource key. For selection syncing, setting
 * SelectedItemsList creates one CollectionEventHandler per ListBox and stores it in a second
 * attached property. That handler listens both to the ListBox's SelectionChanged and to the bound
 * list's CollectionChanged. A shared _updatingView flag stops each direction from echoing back
 * into the other.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Scheduler.Common.AttachedProperties
{
    /// <summary>
    /// Various extension and attached properties for common WPF elements
    /// </summary>
    public class Ext
    {
        #region "Padding" attached property

        /// <summary>
        /// Padding/Margin for Every Child
        /// </summary>
        public static readonly DependencyProperty ChildrenMarginProperty =
            DependencyProperty.RegisterAttached("ChildrenMargin", typeof(Thickness), typeof(Ext),
                new PropertyMetadata(MarginChangedCallback));

        public static Thickness GetChildrenMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(ChildrenMarginProperty);
        }

        public static void SetChildrenMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(ChildrenMarginProperty, value);
        }


        /// <summary>
        /// Margins are not applied here but when the panel raises Loaded, so they reach the
        /// children present at that point. Targets that are not a Panel ignore the value.
        /// </summary>
        private static void MarginChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var panel = sender as Panel;
            if (panel == null)
            {
                return;
            }
            panel.Loaded += panel_Loaded;
        }

        private static void panel_Loaded(object sender, RoutedEventArgs e)
        {
            var panel = sender as Panel;
            if (panel != null)
            {
                foreach (var child in panel.Children)
                {
                    var fe = child as FrameworkElement;
                    if (fe != null)
                    {
                        // The value is read at load time, so the last value set before Loaded is
                        // the one used. Children that are not FrameworkElements are skipped.
                        fe.Margin = GetChildrenMargin(panel);
                    }
                }
            }
        }

        #endregion

        public class CollectionEventHandler
        {
            /// <summary>
            /// Set while either direction is writing, so that events raised by those writes return
            /// early instead of copying back into the source.
            /// </summary>
            private bool _updatingView;

            public ListBox ListBox { get; set; }

            public CollectionEventHandler(ListBox listBox)
            {
                ListBox = listBox;
            }

            /// <summary>
            /// The ListBox selection is replaced by e.NewItems only, not by the whole bound list.
            /// For example, if the list holds A and B and C is added, the selection becomes just C.
            /// A Remove or Reset event carries no NewItems, so it clears the selection.
            /// </summary>
            public void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (!_updatingView)
                {
                    _updatingView = true;
                    ListBox.SelectedItems.Clear();
                    if (e.NewItems != null)
                        foreach (var item in e.NewItems)
                            ListBox.SelectedItems.Add(item);
                    _updatingView = false;
                }
            }

            public void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                var listView = sender as ListBox;
                if (listView != null)
                    UpdateSelectionBinding(listView);
            }

            /// <summary>
            /// Clears the bound list and refills it from ListBox.SelectedItems in their current
            /// order. The flag set during the copy makes the CollectionChanged events raised by
            /// Clear and Add return early in OnCollectionChanged.
            /// </summary>
            public void UpdateSelectionBinding(ListBox listView)
            {
                if (_updatingView)
                    return;
                if (listView == null)
                    return;

                _updatingView = true;

                var bindingTarget = Ext.GetSelectedItemsList(listView);
                if (bindingTarget != null)
                {
                    bindingTarget.Clear();
                    foreach (var item in listView.SelectedItems)
                        bindingTarget.Add(item);
                }
                _updatingView = false;
            }
        }

        #region "SelectedItemsList" attached property

        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.RegisterAttached("SelectedItemsList", typeof(IList), typeof(Ext),
                new PropertyMetadata(OnSelectedItemsListChanged));

        public static IList GetSelectedItemsList(DependencyObject obj)
        {
            return (IList)obj.GetValue(SelectedItemsListProperty);
        }

        public static void SetSelectedItemsList(DependencyObject obj, IList value)
        {
            obj.SetValue(SelectedItemsListProperty, value);
        }

        /// <summary>
        /// Runs each time a different list is bound. The handler is created once and cached on the
        /// ListBox, so later rebinds reuse the same delegate targets and the -= lines can actually
        /// remove earlier subscriptions.
        /// </summary>
        private static void OnSelectedItemsListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listBox = d as ListBox;
            if (listBox == null)
                return;

            var collectionEventHandler = GetCollectionEventHandler(listBox);

            if (collectionEventHandler == null)
            {
                collectionEventHandler = new CollectionEventHandler(listBox);
                SetCollectionEventHandler(listBox, collectionEventHandler);
            }

            if (listBox != null)
            {
                // Removing before adding leaves exactly one subscription, however many times the
                // bound list changes.
                listBox.SelectionChanged -= collectionEventHandler.OnListSelectionChanged;
                listBox.SelectionChanged += collectionEventHandler.OnListSelectionChanged;

                // The newly bound list is overwritten at once with the ListBox's current
                // selection.
                collectionEventHandler.UpdateSelectionBinding(listBox);

                // Unhooks the previous collection so that it no longer drives this ListBox's
                // selection.
                var nColl = e.OldValue as INotifyCollectionChanged;
                if (nColl != null)
                    nColl.CollectionChanged -= collectionEventHandler.OnCollectionChanged;

                nColl = e.NewValue as INotifyCollectionChanged;
                if (nColl != null)
                {
                    nColl.CollectionChanged -= collectionEventHandler.OnCollectionChanged;
                    nColl.CollectionChanged += collectionEventHandler.OnCollectionChanged;
                }
            }
        }


        /// <summary>
        /// Per-ListBox storage for the sync handler. The null default tells
        /// OnSelectedItemsListChanged that none has been created yet.
        /// </summary>
        public static readonly DependencyProperty CollectionEventHandlerProperty =
            DependencyProperty.RegisterAttached("CollectionEventHandler", typeof(CollectionEventHandler), typeof(Ext),
                new PropertyMetadata(null));

        public static CollectionEventHandler GetCollectionEventHandler(DependencyObject obj)
        {
            return (CollectionEventHandler)obj.GetValue(CollectionEventHandlerProperty);
        }

        public static void SetCollectionEventHandler(DependencyObject obj, CollectionEventHandler value)
        {
            obj.SetValue(CollectionEventHandlerProperty, value);
        }

        #endregion

        #region "ScrollToSelection" attached property

        public static readonly DependencyProperty ScrollToSelectionProperty =
            DependencyProperty.RegisterAttached("ScrollToSelection", typeof(object), typeof(Ext),
                new PropertyMetadata(OnScrollToSelectionChanged));

        public static object GetScrollToSelection(DependencyObject obj)
        {
            return obj.GetValue(ScrollToSelectionProperty);
        }

        public static void SetScrollToSelection(DependencyObject obj, object value)
        {
            obj.SetValue(ScrollToSelectionProperty, value);
        }

        /// <summary>
        /// Runs only when the value changes, so setting the same item again does not scroll. A null
        /// value is ignored.
        /// </summary>
        private static void OnScrollToSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listbox = d as ListBox;
            if (listbox != null && e.NewValue != null)
            {
                listbox.ScrollIntoView(e.NewValue);
            }
        }
        #endregion 
    }

    /// <summary>
    /// A XAML markup extension that returns whatever resource is stored under ResourceKey.
    /// </summary>
    public class Alias : System.Windows.Markup.MarkupExtension
    {
        /// <summary>
        /// Initializes a new instance of the Alias class.
        /// </summary>
        public Alias() { }

        public Alias(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; set; }

        /// <summary>
        /// The local lookup comes first. A null result, whether because the key is missing or
        /// because the entry holds null, falls back to an application-wide TryFindResource, which
        /// yields null when nothing matches.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this._ProvideLocalValue(serviceProvider) ?? this._ProvideApplicationValue();
        }

        private object _ProvideLocalValue(System.IServiceProvider serviceProvider)
        {
            // Only a XAML root object that is itself a dictionary, such as a resource dictionary
            // file, is searched here. Otherwise null is returned and the application lookup
            // decides.
            System.Xaml.IRootObjectProvider rootObjectProvider = (System.Xaml.IRootObjectProvider)serviceProvider.GetService(typeof(System.Xaml.IRootObjectProvider));
            if (rootObjectProvider == null)
                return null;
            var rootResourceDictionary = rootObjectProvider.RootObject as System.Collections.IDictionary;
            if (rootResourceDictionary == null)
                return null;
            if (!rootResourceDictionary.Contains(this.ResourceKey))
                return null;
            return rootResourceDictionary[this.ResourceKey];
        }

        private object _ProvideApplicationValue()
        {
            return Application.Current.TryFindResource(this.ResourceKey);
        }
    }
}
