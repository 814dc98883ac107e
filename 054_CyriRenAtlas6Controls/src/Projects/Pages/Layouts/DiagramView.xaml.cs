/*
 * Wraps a RadDiagram and exposes its interactions as bindable commands and flags. Drag and resize
 * of shapes both raise BeginDragCommand at the start and EndDragCommand at the end, each with a
 * list of the DiagramNodeViewModel items behind the affected shapes. A drop carrying
 * "AtlasSnippet" data runs DropCommand with the drop point relative to the diagram.
 * IsSnappingEnabled and IsRulerEnabled push their values to the diagram and rulers through change
 * callbacks; the other flags have no callbacks in this class.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using Telerik.Windows.Controls.Diagrams;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Layouts
{
    /// <summary>
    /// Interaction logic for DiagramView.xaml
    /// </summary>
    public partial class DiagramView
    {
        /// <summary>
        /// Receives a List of DiagramNodeViewModel when a drag or resize starts.
        /// </summary>
        public static readonly DependencyProperty BeginDragCommandProperty =
          DependencyProperty.Register("BeginDragCommand", typeof(ICommand), typeof(DiagramView),
                                      new PropertyMetadata());
        /// <summary>
        /// Receives a List of DiagramNodeViewModel when a drag or resize ends.
        /// </summary>
        public static readonly DependencyProperty EndDragCommandProperty =
          DependencyProperty.Register("EndDragCommand", typeof(ICommand), typeof(DiagramView),
                                      new PropertyMetadata());
        /// <summary>
        /// Receives the drop position as a Point relative to RadDiagram.
        /// </summary>
        public static readonly DependencyProperty DropCommandProperty =
            DependencyProperty.Register("DropCommand", typeof (ICommand), typeof (DiagramView),
                                        new PropertyMetadata());

        /// <summary>
        /// Defaults to true; the callback does not run for the default value, so the diagram's own
        /// snap settings apply until this property is set.
        /// </summary>
        public static readonly DependencyProperty IsSnappingEnabledProperty =
          DependencyProperty.Register("IsSnappingEnabled", typeof(bool), typeof(DiagramView),
                                      new PropertyMetadata(true, OnIsSnappingEnabledChanged)
          );

        public static readonly DependencyProperty IsShowGridProperty =
          DependencyProperty.Register("IsShowGrid", typeof(bool), typeof(DiagramView),
                                      new PropertyMetadata(false));

        /// <summary>
        /// Defaults to false; as with snapping, ruler visibility set in the markup holds until this
        /// property first changes.
        /// </summary>
        public static readonly DependencyProperty IsRulerEnabledProperty =
        DependencyProperty.Register("IsRulerEnabled", typeof(bool), typeof(DiagramView),
                                    new PropertyMetadata(false, OnIsRulerEnabledPropertyChanged)
        );

        public static readonly DependencyProperty IsAllowPanningProperty =
            DependencyProperty.Register("IsAllowPanning", typeof (bool), typeof (DiagramView), new PropertyMetadata(true)
            );

        public static readonly DependencyProperty IsAllowZoomProperty =
            DependencyProperty.Register("IsAllowZoom", typeof (bool), typeof (DiagramView), new PropertyMetadata(true)
            );

        public static readonly DependencyProperty IsShowNavigationProperty =
            DependencyProperty.Register("IsShowNavigation", typeof (bool), typeof (DiagramView),
                                        new PropertyMetadata(true)
            );
        public static readonly DependencyProperty IsShowItemHeaderProperty =
            DependencyProperty.Register("IsShowItemHeader", typeof (bool), typeof (DiagramView),
                                        new PropertyMetadata(true)
            );

        public DiagramView()
        {
            InitializeComponent();

            // PreviewDrag marks the start of a move and Drag marks its end; resizing is mapped to
            // the same pair of commands below.
            RadDiagram.PreviewDrag += OnBeginDrag;
            RadDiagram.Drag += OnEndDrag;
            RadDiagram.Drop += OnCanvasDrop;

            RadDiagram.PreviewResize += OnBeginResize;
            RadDiagram.Resize += OnEndResize;
        }

        private void OnEndResize(object sender, ResizeRoutedEventArgs e)
        {
            if (EndDragCommand != null)
            {
                // Items that are not shapes, or shapes whose DataContext is not a
                // DiagramNodeViewModel, are skipped; the command still runs even if the list ends
                // up empty.
                var shapes =
                    (from shape in e.Items.OfType<Telerik.Windows.Controls.RadDiagramShape>() select shape.DataContext)
                        .OfType<DiagramNodeViewModel>().ToList();
                EndDragCommand.Execute(shapes);
            }
        }

        private void OnBeginResize(object sender, ResizeRoutedEventArgs e)
        {
            if (BeginDragCommand != null)
            {
                var shapes =
                    (from shape in e.Items.OfType<Telerik.Windows.Controls.RadDiagramShape>() select shape.DataContext)
                        .OfType<DiagramNodeViewModel>().ToList();
                BeginDragCommand.Execute(shapes);
            }
        }

        public ICommand BeginDragCommand
        {
            get { return (ICommand)GetValue(BeginDragCommandProperty); }
            set { SetValue(BeginDragCommandProperty, value); }
        }

        public ICommand EndDragCommand
        {
            get { return (ICommand)GetValue(EndDragCommandProperty); }
            set { SetValue(EndDragCommandProperty, value); }
        }

        private void OnEndDrag(object sender, DragRoutedEventArgs e)
        {
            if (EndDragCommand != null)
            {
                var shapes =
                    (from shape in e.Items.OfType<Telerik.Windows.Controls.RadDiagramShape>() select shape.DataContext)
                        .OfType<DiagramNodeViewModel>().ToList();
                EndDragCommand.Execute(shapes);
            }
        }

        private void OnBeginDrag(object sender, DragRoutedEventArgs e)
        {
            if (BeginDragCommand != null)
            {
                var shapes =
                    (from shape in e.Items.OfType<Telerik.Windows.Controls.RadDiagramShape>() select shape.DataContext)
                        .OfType<DiagramNodeViewModel>().ToList();
                BeginDragCommand.Execute(shapes);
            }
        }

        private void OnCanvasDrop(object sender, DragEventArgs e)
        {
            // Unlike the dashboard view, every drop is marked handled here, including drops
            // without snippet data.
            if (e.Data.GetDataPresent("AtlasSnippet"))
            {
                if (DropCommand != null)
                {
                    var point = e.GetPosition(RadDiagram);
                    DropCommand.Execute(point);
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            e.Handled = true;
        }

        public ICommand DropCommand
        {
            get { return (ICommand) GetValue(DropCommandProperty); }
            set { SetValue(DropCommandProperty, value); }
        }

        public bool IsSnappingEnabled
        {
            get { return (bool)GetValue(IsSnappingEnabledProperty); }
            set { SetValue(IsSnappingEnabledProperty, value); }
        }

        private static void OnIsSnappingEnabledChanged(DependencyObject d,  DependencyPropertyChangedEventArgs e)
        {
            var diagramView = (DiagramView)d;
            // One flag drives both snap-to-grid and snap-to-items, so they are always switched on
            // or off together.
            diagramView.RadDiagram.IsSnapToGridEnabled = (bool)e.NewValue;
            diagramView.RadDiagram.IsSnapToItemsEnabled = (bool)e.NewValue;
        }

        public bool IsShowGrid
        {
            get { return (bool)GetValue(IsShowGridProperty); }
            set { SetValue(IsShowGridProperty, value); }
        }

        private void OnPreviewMouseDownOnShape(object sender, MouseButtonEventArgs e)
        {
            // Selects the shape's data item on mouse down; a sender that is not a shape leaves the
            // selection unchanged.
            var shape = sender as Telerik.Windows.Controls.RadDiagramShape;
            if (shape != null)
            {
                RadDiagram.SelectedItem = shape.DataContext;
            }

        }

        public bool IsRulerEnabled
        {
            get { return (bool)GetValue(IsRulerEnabledProperty); }
            set { SetValue(IsRulerEnabledProperty, value); }
        }

        private static void OnIsRulerEnabledPropertyChanged(DependencyObject d,
                                                            DependencyPropertyChangedEventArgs e)
        {
            var diagramView = (DiagramView)d;
            if ((bool)e.NewValue)
            {
                diagramView.HorizontalRuler.Visibility = Visibility.Visible;
                diagramView.VerticalRuler.Visibility = Visibility.Visible;
            }
            else
            {
                // Collapsed also removes the rulers from layout, so the diagram takes up the space
                // they occupied.
                diagramView.HorizontalRuler.Visibility = Visibility.Collapsed;
                diagramView.VerticalRuler.Visibility = Visibility.Collapsed;
            }
        }

        public bool IsAllowPanning
        {
          get { return (bool) GetValue(IsAllowPanningProperty); }
          set { SetValue(IsAllowPanningProperty, value); }
        }

        public bool IsAllowZoom
        {
          get { return (bool) GetValue(IsAllowZoomProperty); }
          set { SetValue(IsAllowZoomProperty, value); }
        }
        public bool IsShowNavigation
        {
            get { return (bool)GetValue(IsShowNavigationProperty); }
            set { SetValue(IsShowNavigationProperty, value); }
        }
        public bool IsShowItemHeader
        {
            get { return (bool)GetValue(IsShowItemHeaderProperty); }
            set { SetValue(IsShowItemHeaderProperty, value); }
        }
    }
}
