// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DockManager.v12.2): the dock manager and its
// panes on plain WPF panels. Each split pane docks to the side its InitialLocation names.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.DockManager
{
    public enum InitialPaneLocation
    {
        DockedLeft,
        DockedTop,
        DockedRight,
        DockedBottom,
        DockableFloating,
        FloatingOnly
    }

    public class XamDockManager : DockPanel
    {
        public static readonly DependencyProperty InitialLocationProperty = DependencyProperty.RegisterAttached(
            "InitialLocation", typeof(InitialPaneLocation), typeof(XamDockManager), new PropertyMetadata(InitialPaneLocation.DockedLeft));

        private readonly ObservableCollection<SplitPane> _panes = new ObservableCollection<SplitPane>();

        public XamDockManager()
        {
            LastChildFill = false;
            // The active pane is the pane holding the keyboard focus.
            AddHandler(System.Windows.Input.Keyboard.GotKeyboardFocusEvent, new System.Windows.Input.KeyboardFocusChangedEventHandler((sender, e) =>
            {
                for (DependencyObject element = e.NewFocus as DependencyObject; element != null && element != this; element = ParentOf(element))
                {
                    ContentPane pane = element as ContentPane;
                    if (pane != null)
                    {
                        ActivePane = pane;
                        return;
                    }
                }
            }));
            _panes.CollectionChanged += (sender, e) =>
            {
                if (e.Action != NotifyCollectionChangedAction.Add)
                    return;
                foreach (SplitPane pane in e.NewItems)
                {
                    SetDock(pane, DockOf(GetInitialLocation(pane)));
                    Children.Add(pane);
                }
            };
        }

        public ObservableCollection<SplitPane> Panes { get { return _panes; } }

        /// <summary>
        /// The pane that last held the keyboard focus.
        /// </summary>
        public ContentPane ActivePane { get; private set; }

        /// <summary>
        /// The name of the look of the panes.
        /// </summary>
        public string Theme { get; set; }

        private static DependencyObject ParentOf(DependencyObject element)
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(element);
            if (parent == null && element is System.Windows.Media.Visual)
                parent = System.Windows.Media.VisualTreeHelper.GetParent(element);
            return parent;
        }

        public static InitialPaneLocation GetInitialLocation(DependencyObject d)
        {
            return (InitialPaneLocation)d.GetValue(InitialLocationProperty);
        }

        public static void SetInitialLocation(DependencyObject d, InitialPaneLocation value)
        {
            d.SetValue(InitialLocationProperty, value);
        }

        private static Dock DockOf(InitialPaneLocation location)
        {
            switch (location)
            {
                case InitialPaneLocation.DockedTop: return Dock.Top;
                case InitialPaneLocation.DockedRight: return Dock.Right;
                case InitialPaneLocation.DockedBottom: return Dock.Bottom;
                default: return Dock.Left;
            }
        }
    }

    /// <summary>
    /// Panes side by side.
    /// </summary>
    public class SplitPane : StackPanel
    {
        public static readonly DependencyProperty SplitterOrientationProperty = DependencyProperty.Register("SplitterOrientation", typeof(Orientation), typeof(SplitPane),
            new PropertyMetadata(Orientation.Vertical, (d, e) => ((SplitPane)d).Orientation = (Orientation)e.NewValue == Orientation.Vertical ? Orientation.Horizontal : Orientation.Vertical));

        /// <summary>
        /// Orientation of the splitters between the panes: vertical splitters put the panes side by
        /// side, horizontal ones stack them.
        /// </summary>
        public Orientation SplitterOrientation
        {
            get { return (Orientation)GetValue(SplitterOrientationProperty); }
            set { SetValue(SplitterOrientationProperty, value); }
        }

        /// <summary>
        /// The panes, the panel's children.
        /// </summary>
        public UIElementCollection Panes { get { return Children; } }
    }

    /// <summary>
    /// Panes as tabs.
    /// </summary>
    public class TabGroupPane : TabControl
    {
    }

    /// <summary>
    /// One pane of content; as a tab of a TabGroupPane it shows its header.
    /// </summary>
    public class ContentPane : TabItem
    {
        /// <summary>
        /// Whether the user may close the pane.
        /// </summary>
        public bool AllowClose { get; set; }

        public static readonly DependencyProperty IsPinnedProperty =
            DependencyProperty.Register("IsPinned", typeof(bool), typeof(ContentPane), new PropertyMetadata(true));

        /// <summary>
        /// Whether the pane stays shown (pinned) rather than sliding away.
        /// </summary>
        public bool IsPinned
        {
            get { return (bool)GetValue(IsPinnedProperty); }
            set { SetValue(IsPinnedProperty, value); }
        }

        /// <summary>
        /// Whether the user may dock, float, tab, place in the document host or pin the pane.
        /// </summary>
        public bool AllowDocking { get; set; }

        public bool AllowDockingInTabGroup { get; set; }

        public bool AllowFloatingOnly { get; set; }

        public bool AllowInDocumentHost { get; set; }

        public bool AllowPinning { get; set; }

        /// <summary>
        /// What closing does: remove the pane or only hide it.
        /// </summary>
        public PaneCloseAction CloseAction { get; set; }

        public event System.EventHandler<Events.PaneClosingEventArgs> Closing;

        public event System.EventHandler<Events.PaneClosedEventArgs> Closed;
    }

    public enum PaneCloseAction
    {
        RemovePane,
        HidePane
    }

    /// <summary>
    /// The document area of the dock manager: the panes it holds fill the rest of the manager.
    /// </summary>
    public class DocumentContentHost : ContentControl
    {
    }
}
