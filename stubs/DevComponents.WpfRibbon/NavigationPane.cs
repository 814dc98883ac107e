// Stand-in for DevComponents DotNetBar for WPF (DevComponents.WpfRibbon): the Outlook-style
// navigation pane, a plain WPF TabControl whose tabs are PaneItems. It can be collapsed and
// expanded; LargeItemsCount is the number of panes shown as large buttons.
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    public class NavigationPane : TabControl
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(NavigationPane),
            new PropertyMetadata(true, (d, e) => ((NavigationPane)d).RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? ExpandedEvent : CollapsedEvent))));

        public static readonly DependencyProperty LargeItemsCountProperty = DependencyProperty.Register("LargeItemsCount", typeof(int), typeof(NavigationPane));

        public static readonly DependencyProperty ExpandButtonVisibilityProperty = DependencyProperty.Register("ExpandButtonVisibility", typeof(Visibility), typeof(NavigationPane));

        public static readonly DependencyProperty CustomizeButtonVisibilityProperty = DependencyProperty.Register("CustomizeButtonVisibility", typeof(Visibility), typeof(NavigationPane));

        public static readonly RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent("Collapsed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NavigationPane));

        public static readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NavigationPane));

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public int LargeItemsCount
        {
            get { return (int)GetValue(LargeItemsCountProperty); }
            set { SetValue(LargeItemsCountProperty, value); }
        }

        /// <summary>
        /// Visibility of the button that collapses and expands the pane.
        /// </summary>
        public Visibility ExpandButtonVisibility
        {
            get { return (Visibility)GetValue(ExpandButtonVisibilityProperty); }
            set { SetValue(ExpandButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Visibility of the button that lets the user choose the panes shown.
        /// </summary>
        public Visibility CustomizeButtonVisibility
        {
            get { return (Visibility)GetValue(CustomizeButtonVisibilityProperty); }
            set { SetValue(CustomizeButtonVisibilityProperty, value); }
        }

        public event RoutedEventHandler Collapsed
        {
            add { AddHandler(CollapsedEvent, value); }
            remove { RemoveHandler(CollapsedEvent, value); }
        }

        public event RoutedEventHandler Expanded
        {
            add { AddHandler(ExpandedEvent, value); }
            remove { RemoveHandler(ExpandedEvent, value); }
        }
    }
}
