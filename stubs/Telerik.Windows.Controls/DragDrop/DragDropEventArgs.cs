// Stand-in for Telerik UI for WPF drag and drop (Telerik.Windows.Controls, namespace
// Telerik.Windows.DragDrop): the event data of a drag started, moved over, dropped and completed.
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    public delegate void DragInitializeEventHandler(object sender, DragInitializeEventArgs e);

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public delegate void DragDropCompletedEventHandler(object sender, DragDropCompletedEventArgs e);

    public class DragInitializeEventArgs : RoutedEventArgs
    {
        public object Data { get; set; }

        /// <summary>
        /// Nothing shows this visual here; Telerik draws it under the pointer while dragging.
        /// </summary>
        public object DragVisual { get; set; }

        public DragDropEffects AllowedEffects { get; set; }

        public bool Cancel { get; set; }
    }

    public class DragEventArgs : RoutedEventArgs
    {
        private readonly System.Windows.DragEventArgs _args;

        public DragEventArgs(System.Windows.DragEventArgs args)
        {
            _args = args;
            Handled = args.Handled;
        }

        public IDataObject Data
        {
            get { return _args.Data; }
        }

        public DragDropEffects AllowedEffects
        {
            get { return _args.AllowedEffects; }
        }

        public DragDropEffects Effects
        {
            get { return _args.Effects; }
            set { _args.Effects = value; }
        }

        public Point GetPosition(IInputElement relativeTo)
        {
            return _args.GetPosition(relativeTo);
        }
    }

    public class DragDropCompletedEventArgs : RoutedEventArgs
    {
        public DragDropCompletedEventArgs(DragDropEffects effects)
        {
            Effects = effects;
        }

        public DragDropEffects Effects { get; private set; }
    }

    public enum TouchDragTrigger
    {
        Touch,
        TapDown,
        TapHoldAndMove,
        TouchHoldAndMove
    }
}
