/*
 * Adds opt-in Pinned and Unpinned routed events to Infragistics ContentPane. Setting
 * RaisePinEvents to true on a pane binds a private attached property to the pane's IsPinned, so
 * each later pin-state change fires that property's change callback. The callback then raises a
 * bubbling Pinned or Unpinned event from the pane, which ancestors can handle through the
 * Add/Remove handler methods. Setting RaisePinEvents to false removes the binding again.
 */
using System;
using System.Windows;
using Infragistics.Windows.DockManager;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public static class ContentPaneEvents
    {
        /// <summary>
        /// Defaults to false; any change runs OnRaisePinEventsChanged, which only acts when the
        /// target is a ContentPane.
        /// </summary>
        public static readonly DependencyProperty RaisePinEventsProperty = DependencyProperty.RegisterAttached("RaisePinEvents", typeof(bool), typeof(ContentPaneEvents), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnRaisePinEventsChanged)));
        /// <summary>
        /// Nullable with a null default, so the first value the binding transfers arrives with a
        /// null old value and is told apart from real pin changes.
        /// </summary>
        private static readonly DependencyProperty IsPinnedValueProperty = DependencyProperty.RegisterAttached("IsPinnedValue", typeof(bool?), typeof(ContentPaneEvents), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnIsPinnedValueChanged)));

        private static void OnRaisePinEventsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentPane contentPane = d as ContentPane;
            if (contentPane != null)
            {
                // Compares against a boxed true, so false and null both take the ClearValue
                // branch.
                if (true.Equals(e.NewValue))
                {
                    // OneWay binding with the pane as source: IsPinned drives IsPinnedValue, never
                    // the reverse.
                    contentPane.SetBinding(IsPinnedValueProperty, Infragistics.Windows.Utilities.CreateBindingObject(ContentPane.IsPinnedProperty, System.Windows.Data.BindingMode.OneWay, contentPane));
                }
                else
                {
                    contentPane.ClearValue(IsPinnedValueProperty);
                }
            }
        }

        [AttachedPropertyBrowsableForType(typeof(ContentPane))]
        public static bool GetRaisePinEvents(DependencyObject d)
        {
            return (bool)d.GetValue(RaisePinEventsProperty);
        }

        public static void SetRaisePinEvents(DependencyObject d, bool value)
        {
            d.SetValue(RaisePinEventsProperty, value);
        }

        /// <summary>
        /// Bubble routing lets a container handle pin changes of any pane it holds.
        /// </summary>
        public static readonly RoutedEvent PinnedEvent = EventManager.RegisterRoutedEvent("Pinned", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContentPaneEvents));
        public static readonly RoutedEvent UnpinnedEvent = EventManager.RegisterRoutedEvent("Unpinned", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContentPaneEvents));

        private static void OnIsPinnedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentPane contentPane = d as ContentPane;
            // Skipping a null old value suppresses an event for the initial binding, e.g. an
            // unpinned pane goes null→false silently, then a later pin gives false→true and raises
            // Pinned.
            if (e.OldValue != null && contentPane != null)
            {
                // Reads the pane's live IsPinned rather than e.NewValue to pick which event to
                // raise.
                RoutedEventArgs eventArgs = new RoutedEventArgs(contentPane.IsPinned ? PinnedEvent : UnpinnedEvent);
                contentPane.RaiseEvent(eventArgs);
            }
        }

        /// <summary>
        /// Add/Remove pairs follow the WPF attached-event pattern so XAML can attach handlers; the
        /// element must be a UIElement.
        /// </summary>
        public static void AddPinnedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            (element as UIElement).AddHandler(PinnedEvent, handler);
        }

        public static void RemovePinnedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            (element as UIElement).RemoveHandler(PinnedEvent, handler);
        }


        public static void AddUnpinnedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            (element as UIElement).AddHandler(UnpinnedEvent, handler);
        }

        public static void RemoveUnpinnedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            (element as UIElement).RemoveHandler(UnpinnedEvent, handler);
        }
    }
}
