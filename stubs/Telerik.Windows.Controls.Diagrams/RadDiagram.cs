// Stand-in for Telerik UI for WPF diagrams (Telerik.Windows.Controls.Diagrams): the diagram, an
// ItemsControl on a canvas whose items are shapes styled by ShapeStyle; it raises the suite's
// drag and resize events, and keeps the selected item.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;

namespace Telerik.Windows.Controls
{
    public class RadDiagram : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(RadDiagram), new PropertyMetadata());

        public RadDiagram()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)));
        }

        /// <summary>
        /// This stub never raises the four drag and resize events, while Telerik's diagram raises
        /// them as the user drags or resizes shapes.
        /// </summary>
        public event EventHandler<DragRoutedEventArgs> PreviewDrag;

        public event EventHandler<DragRoutedEventArgs> Drag;

        public event EventHandler<ResizeRoutedEventArgs> PreviewResize;

        public event EventHandler<ResizeRoutedEventArgs> Resize;

        public Style ShapeStyle { get; set; }

        /// <summary>
        /// The snapping flags are only stored here; this stub does no snapping, unlike Telerik's
        /// diagram.
        /// </summary>
        public bool IsSnapToGridEnabled { get; set; }

        public bool IsSnapToItemsEnabled { get; set; }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadDiagramShape;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadDiagramShape { Style = ShapeStyle };
        }
    }

    public class RadDiagramShape : ContentControl
    {
    }

    public class RadDiagramRuler : Control
    {
        public static readonly DependencyProperty DiagramProperty =
            DependencyProperty.Register("Diagram", typeof(RadDiagram), typeof(RadDiagramRuler), new PropertyMetadata());

        public Dock Placement { get; set; }

        public RadDiagram Diagram
        {
            get { return (RadDiagram)GetValue(DiagramProperty); }
            set { SetValue(DiagramProperty, value); }
        }
    }
}

namespace Telerik.Windows.Controls.Diagrams
{
    public class DragRoutedEventArgs : RoutedEventArgs
    {
        public DragRoutedEventArgs(IEnumerable<object> items)
        {
            Items = items;
        }

        public IEnumerable<object> Items { get; private set; }
    }

    public class ResizeRoutedEventArgs : RoutedEventArgs
    {
        public ResizeRoutedEventArgs(IEnumerable<object> items)
        {
            Items = items;
        }

        public IEnumerable<object> Items { get; private set; }
    }
}
