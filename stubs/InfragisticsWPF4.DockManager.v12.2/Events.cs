// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DockManager.v12.2): the dock manager's
// pane closing/closed event arguments.
using System.Windows;

namespace Infragistics.Windows.DockManager.Events
{
    public class PaneClosingEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }

    public class PaneClosedEventArgs : RoutedEventArgs
    {
    }
}
