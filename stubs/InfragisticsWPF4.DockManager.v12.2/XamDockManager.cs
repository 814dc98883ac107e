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
    }
}
