/*
 * Places a single child inside a tab-shaped outline and paints that outline. Measuring reserves a
 * 2-pixel border on every side plus room for a slanted edge. For a Top or Bottom tab strip that
 * room is a horizontal run equal to the height; for Left or Right it is
 * VerticalTabArrangementSlant of extra height. ArrangeOverride places the child and rebuilds two
 * open path geometries, an outer outline and an inner line one pixel further in, and stores them
 * in fields. OnRender fills and strokes those stored geometries with the brush properties, so
 * nothing is drawn until an arrange pass has run.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevComponents.WpfEditors
{
    /// <summary>
    /// Represents the tab border control that arranges its child and draws the tab outline according to the
    /// TabStripPlacement property.
    /// </summary>
    [DesignTimeVisible(false)]
    public class NoteTabBorder : Decorator
    {
        /// <summary>
        /// Gets or sets the placement of the TabStrip in the NotePanel.
        /// </summary>
        public Dock TabStripPlacement
        {
            // Its metadata marks it as affecting measure and arrange, so a new placement re-runs
            // both passes and the child rectangle and outline are rebuilt for the new side.
            get { return (Dock)GetValue(TabStripPlacementProperty); }
            set { SetValue(TabStripPlacementProperty, value); }
        }

        /// <summary>
        /// Gets or sets the amount of slant when the tab controls are arranged vertically.
        /// </summary>
        public double VerticalTabArrangementSlant
        {
            // The default is 20. Its metadata carries no layout flags, so setting this value alone
            // does not start a new measure or arrange; the value is read on the next layout pass.
            get { return (double)GetValue(VerticalTabArrangementSlantProperty); }
            set { SetValue(VerticalTabArrangementSlantProperty, value); }
        }

        /// <summary>
        /// Identifies the TabStripPlacement dependency property.
        /// </summary>
        public static readonly DependencyProperty TabStripPlacementProperty;

        /// <summary>
        /// Identifies the VerticalTabArrangementSlant dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalTabArrangementSlantProperty;
        /// <summary>
        /// Registers every dependency property of the control. The static readonly identifiers are
        /// assigned only here, before any instance can read or write them.
        /// </summary>
        static NoteTabBorder()
        {
            // Top is the default placement.
            TabStripPlacementProperty = DependencyProperty.Register("TabStripPlacement", typeof(Dock), typeof(NoteTabBorder),
                                                                    new FrameworkPropertyMetadata(Dock.Top,
                                                                                                  FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
            VerticalTabArrangementSlantProperty = DependencyProperty.Register("VerticalTabArrangementSlant", typeof(double), typeof(NoteTabBorder),
                                                                              new UIPropertyMetadata(20d));

            // Each brush is registered with AffectsRender and no layout flags, so assigning a
            // different brush invalidates only rendering.
            BorderBrushProperty = DependencyProperty.Register(
                                                              "BorderBrush",
                                                              typeof(Brush),
                                                              typeof(NoteTabBorder),
                                                              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));

            BorderInnerBrushProperty = DependencyProperty.Register(
                                                                   "BorderInnerBrush",
                                                                   typeof(Brush),
                                                                   typeof(NoteTabBorder),
                                                                   new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));

            // Background reuses Panel's Background property identifier through AddOwner, but with
            // its own metadata whose default is no brush.
            BackgroundProperty = Panel.BackgroundProperty.AddOwner(
                                                                   typeof(NoteTabBorder),
                                                                   new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));

            BottomBorderBrushProperty = DependencyProperty.Register(
                                                                "BottomBorderBrush",
                                                                typeof(Brush),
                                                                typeof(NoteTabBorder),
                                                                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
        }
        /// <summary>
        /// Outer outline, rebuilt on each arrange and drawn by OnRender. It stays null until the
        /// first arrange, and OnRender checks for that before drawing anything.
        /// </summary>
        private PathGeometry _BorderGeometry;
        /// <summary>
        /// Inner outline, offset one pixel toward the inside of the outer one. It is stroked only
        /// when BorderInnerBrush is set.
        /// </summary>
        private PathGeometry _BorderInnerGeometry;
        /// <summary>
        /// Measures the child in the space left after the border, then grows the result by the
        /// border and the slanted region along the tab axis. Finally it rounds up and clamps the
        /// result against the constraint on that axis only.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (Child != null)
            {
                // Adjust constraint to account for the border.
                Size innerConstraint = constraint;
                // Reserve 2 pixels on each side. Math.Max keeps the constraint from going negative
                // when it is smaller than 4.
                innerConstraint.Width = Math.Max(0, innerConstraint.Width - 4);
                innerConstraint.Height = Math.Max(0, innerConstraint.Height - 4);

                // Carve up space for child by measuring it.
                Child.Measure(innerConstraint);
                Size desiredSize = Child.DesiredSize;

                // Account for the size of the border.
                desiredSize.Width += 4;
                desiredSize.Height += 4;

                // A horizontal strip ends in a 45-degree slant whose horizontal run equals the
                // full height, plus 2 more pixels. Example: a 50x16 child becomes 54x20, then 54 +
                // 20 + 2 = 76 wide. A vertical strip adds the slant plus 2 to the height instead.
                if (TabStripPlacement == Dock.Top || TabStripPlacement == Dock.Bottom)
                    desiredSize.Width += desiredSize.Height + 2;
                else
                    desiredSize.Height += VerticalTabArrangementSlant + 2;

                LayoutHelpers.NormalizeMeasureBounds(ref desiredSize);

                // Round up so the desired size lands on whole pixels.
                desiredSize.Width = Math.Ceiling(desiredSize.Width);
                desiredSize.Height = Math.Ceiling(desiredSize.Height);

                // Limit the desired size to the constraint along the tab axis,
                // keeping a minimum of the slant plus 10.
                if (desiredSize.Width > constraint.Width)
                {
                    // Only the tab axis is clamped: horizontal placements limit the width here.
                    // The floor is VerticalTabArrangementSlant + 10. With the default slant of 20,
                    // a constraint width of 60 turns the 76 above into 60. A constraint width of
                    // 25 gives 30, which is larger than the constraint.
                    if (TabStripPlacement == Dock.Top || TabStripPlacement == Dock.Bottom)
                    {
                        if (constraint.Width > VerticalTabArrangementSlant + 10)
                        {
                            desiredSize.Width = constraint.Width;
                        }
                        else
                        {
                            desiredSize.Width = VerticalTabArrangementSlant + 10;
                        }
                    }
                }

                if (desiredSize.Height > constraint.Height)
                {
                    // Same clamp for Left and Right placements, applied to the height.
                    if (TabStripPlacement == Dock.Left || TabStripPlacement == Dock.Right)
                    {
                        if (constraint.Height > VerticalTabArrangementSlant + 10)
                        {
                            desiredSize.Height = constraint.Height;
                        }
                        else
                        {
                            desiredSize.Height = VerticalTabArrangementSlant + 10;
                        }
                    }
                }
                return desiredSize;
            }
            // With no child, the Decorator base measure is used.
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Each placement puts the child in a rectangle inset 2 pixels and builds both outlines
        /// across the full arrangeSize. The geometries are replaced on every pass, and the whole
        /// arrangeSize is returned.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Rect rect = new Rect();

            switch (TabStripPlacement)
            {
                case Dock.Top:
                    // The child rectangle leaves out the slanted region: width = W - 2 - H. At
                    // 76x20 the child gets 54x16 at (2,2). Math.Min keeps Y inside the control
                    // when the height is below 2.
                    rect.Width = Math.Max(0, arrangeSize.Width - 2 - arrangeSize.Height);
                    rect.Height = Math.Max(0, arrangeSize.Height - 4);
                    rect.X = 2;
                    rect.Y = Math.Min(2, arrangeSize.Height);

                    if (Child != null)
                    {
                        Child.Arrange(rect);
                    }

                    _BorderGeometry = new PathGeometry();
                    // Open figure that starts at the bottom-left and runs up the left edge. It has
                    // a zero-length arc at (0.5,3), a diagonal cut to (3.5,0.5), and a line along
                    // the top to W - H. The 45-degree slant then runs down to the bottom-right,
                    // and the bottom side stays open. The 0.5 offsets centre a 1-pixel pen on a
                    // pixel row.
                    _BorderGeometry.Figures.Add(new PathFigure(new Point(0.5, arrangeSize.Height),
                                                        new PathSegment[]
														  {
															 new LineSegment(new Point(0.5, 3), true),
															 new ArcSegment(new Point(0.5, 3), new Size(3.5, 3.5), 0, false, SweepDirection.Clockwise, true),
                                                             new LineSegment(new Point(3.5,0.5), true),
															 new LineSegment(new Point(arrangeSize.Width - arrangeSize.Height, 0.5), true),
															 new LineSegment(new Point(arrangeSize.Width, arrangeSize.Height), true)
														  }, false));

                    _BorderInnerGeometry = new PathGeometry();
                    // Same shape, moved one pixel inward and one pixel left along the slant, so a
                    // second brush can draw a line just inside the outer one.
                    _BorderInnerGeometry.Figures.Add(new PathFigure(new Point(1.5, arrangeSize.Height),
                                                        new PathSegment[]
														  {
															 new LineSegment(new Point(1.5, 4), true),
															 new ArcSegment(new Point(1.5, 4), new Size(3.5, 3.5), 0, false, SweepDirection.Clockwise, true),
                                                             new LineSegment(new Point(4.5,1.5), true),
															 new LineSegment(new Point(arrangeSize.Width - arrangeSize.Height-1, 1.5), true),
															 new LineSegment(new Point(arrangeSize.Width-1, arrangeSize.Height), true)
														  }, false));
                    break;

                case Dock.Bottom:
                    // Bottom uses the same child rectangle as Top; only the outline is mirrored
                    // vertically.
                    rect.Width = Math.Max(0, arrangeSize.Width - 2 - arrangeSize.Height);
                    rect.Height = Math.Max(0, arrangeSize.Height - 4);
                    rect.X = 2;
                    rect.Y = Math.Min(2, arrangeSize.Height);

                    if (Child != null)
                    {
                        Child.Arrange(rect);
                    }

                    _BorderGeometry = new PathGeometry();
                    // Vertical mirror of the Top outline: it starts at the top-left and runs down
                    // and along the bottom edge. It then slants back up to the top-right, leaving
                    // the top side open.
                    _BorderGeometry.Figures.Add(new PathFigure(new Point(0.5, 0),
                                                        new PathSegment[]
														  {
															 new LineSegment(new Point(0.5, arrangeSize.Height - 3), true),
															 new ArcSegment(new Point(0.5, arrangeSize.Height - 3), new Size(3.5, 3.5), 0, false, SweepDirection.Counterclockwise, true),
                                                             new LineSegment(new Point(3.5,arrangeSize.Height - 0.5), true),
															 new LineSegment(new Point(arrangeSize.Width - arrangeSize.Height, arrangeSize.Height - 0.5), true),
															 new LineSegment(new Point(arrangeSize.Width, 0), true)
														  }, false));

                    _BorderInnerGeometry = new PathGeometry();
                    _BorderInnerGeometry.Figures.Add(new PathFigure(new Point(1.5, 0),
                                                        new PathSegment[]
														  {
															 new LineSegment(new Point(1.5, arrangeSize.Height - 4), true),
															 new ArcSegment(new Point(1.5, arrangeSize.Height - 4), new Size(3.5, 3.5), 0, false, SweepDirection.Counterclockwise, true),
                                                             new LineSegment(new Point(4.5,arrangeSize.Height - 1.5), true),
															 new LineSegment(new Point(arrangeSize.Width - arrangeSize.Height-1, arrangeSize.Height - 1.5), true),
															 new LineSegment(new Point(arrangeSize.Width - 1, 0), true)
														  }, false));
                    break;

                case Dock.Left:
                    {
                        // Vertical strips take the slant from VerticalTabArrangementSlant instead
                        // of the height, and the child rectangle leaves that many pixels free at
                        // the bottom. At 100x80 with slant 20, the child gets 96x58 at (2,2).
                        double topHeight = VerticalTabArrangementSlant;
                        rect.Height = Math.Max(0, arrangeSize.Height - 2 - topHeight);
                        rect.Width = Math.Max(0, arrangeSize.Width - 4);
                        rect.Y = 2;
                        rect.X = Math.Min(2, arrangeSize.Width);
                        if (Child != null)
                        {
                            Child.Arrange(rect);
                        }

                        _BorderGeometry = new PathGeometry();
                        // Runs from the top-right leftward, turns the rounded corner and goes down
                        // the left edge to H - slant. It then slants to the bottom-right corner,
                        // and the right side stays open.
                        _BorderGeometry.Figures.Add(new PathFigure(new Point(arrangeSize.Width, 0.5),
                                                            new PathSegment[]
														  {
															 new LineSegment(new Point(3, 0.5), true),
															 new ArcSegment(new Point(3, 0.5), new Size(3.5, 3.5), 0, false, SweepDirection.Clockwise, true),
                                                             new LineSegment(new Point(0.5,3.5), true),
															 new LineSegment(new Point(0.5, arrangeSize.Height-topHeight), true),
															 new LineSegment(new Point(arrangeSize.Width, arrangeSize.Height), true)
														  }, false));

                        _BorderInnerGeometry = new PathGeometry();
                        // Inner line, one pixel inside the outer one on the top and left edges and
                        // one pixel higher at the slant.
                        _BorderInnerGeometry.Figures.Add(new PathFigure(new Point(arrangeSize.Width, 1.5),
                                                            new PathSegment[]
														  {
															 new LineSegment(new Point(4, 1.5), true),
															 new ArcSegment(new Point(4, 1.5), new Size(3.5, 3.5), 0, false, SweepDirection.Clockwise, true),
                                                             new LineSegment(new Point(1.5,4.5), true),
															 new LineSegment(new Point(1.5, arrangeSize.Height - topHeight - 1), true),
															 new LineSegment(new Point(arrangeSize.Width, arrangeSize.Height - 1), true)
														  }, false));
                    }
                    break;

                case Dock.Right:
                    {
                        double topHeight = VerticalTabArrangementSlant;
                        // Right uses the same child rectangle as Left.
                        rect.Height = Math.Max(0, arrangeSize.Height - 2 - topHeight);
                        rect.Width = Math.Max(0, arrangeSize.Width - 4);
                        rect.Y = 2;
                        rect.X = Math.Min(2, arrangeSize.Width);
                        if (Child != null)
                        {
                            Child.Arrange(rect);
                        }

                        _BorderGeometry = new PathGeometry();
                        // Horizontal mirror of the Left outline: open on the left side, with the
                        // slant ending at the bottom-left corner.
                        _BorderGeometry.Figures.Add(new PathFigure(new Point(0, 0.5),
                                                            new PathSegment[]
														  {
															 new LineSegment(new Point(arrangeSize.Width - 3, 0.5), true),
															 new ArcSegment(new Point(arrangeSize.Width - 3,0.5), new Size(3.5, 3.5), 0, false, SweepDirection.Clockwise, true),
                                                             new LineSegment(new Point(arrangeSize.Width - 0.5,3.5), true),
															 new LineSegment(new Point(arrangeSize.Width - 0.5, arrangeSize.Height - topHeight), true),
															 new LineSegment(new Point(0, arrangeSize.Height), true)
														  }, false));

                        _BorderInnerGeometry = new PathGeometry();
                        _BorderInnerGeometry.Figures.Add(new PathFigure(new Point(0, 1.5),
                                                            new PathSegment[]
														  {
															 new LineSegment(new Point(arrangeSize.Width - 4, 1.5), true),
															 new ArcSegment(new Point(arrangeSize.Width - 4, 1.5), new Size(3.5, 3.5), 0, false, SweepDirection.Clockwise, true),
                                                             new LineSegment(new Point(arrangeSize.Width - 1.5, 4.5), true),
															 new LineSegment(new Point(arrangeSize.Width - 1.5, arrangeSize.Height - topHeight - 1), true),
															 new LineSegment(new Point(0, arrangeSize.Height - 1), true)
														  }, false));
                    }
                    break;
            }
            // The full size is reported as used, whatever the placement and whether or not there
            // is a child.
            return arrangeSize;
        }

        /// <summary>
        /// Draws the geometries stored by the last arrange: the fill and outer stroke first, then
        /// the inner line, the optional bottom line and the snapping guidelines.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Nothing is drawn before the first arrange. When neither Background nor BorderBrush
            // is set, the method returns before the inner line and the bottom line as well.
            if (_BorderGeometry == null || (Background == null && BorderBrush == null))
                return;

            Pen borderPen = null;
            // Without BorderBrush the pen stays null and DrawGeometry only fills; WPF fills the
            // open figure as if it were closed.
            if (BorderBrush != null)
                borderPen = new Pen(BorderBrush, 1);
            drawingContext.DrawGeometry(Background, borderPen, _BorderGeometry);

            if (BorderInnerBrush != null)
            {
                // The inner geometry is only stroked, never filled.
                borderPen = new Pen(BorderInnerBrush, 1);
                drawingContext.DrawGeometry(null, borderPen, _BorderInnerGeometry);
            }

            // The bottom line runs along the last pixel row for every placement, across the
            // control's actual width, with a 1.2-wide pen.
            if (BottomBorderBrush != null)
                drawingContext.DrawLine(new Pen(BottomBorderBrush, 1.2), new Point(0, this.ActualHeight - 0.5), new Point(this.ActualWidth - 1, this.ActualHeight - 0.5));

            // Guidelines at the control edges are created only when none are set. Later renders
            // keep the values taken from ActualWidth and ActualHeight on the first render.
            if (VisualXSnappingGuidelines == null)
                VisualXSnappingGuidelines = new DoubleCollection(new double[] { 0, this.ActualWidth });
            if (VisualYSnappingGuidelines == null)
                VisualYSnappingGuidelines = new DoubleCollection(new double[] { 0, this.ActualHeight });
        }

        /// <summary>
        /// Fill for the outer outline; null leaves it unfilled unless BorderBrush is set.
        /// </summary>
        [DefaultValue(null)]
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Brush for the 1-pixel outer stroke.
        /// </summary>
        [DefaultValue(null)]
        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        /// <summary>
        /// Brush for the 1-pixel line drawn just inside the outer stroke.
        /// </summary>
        [DefaultValue(null)]
        public Brush BorderInnerBrush
        {
            get { return (Brush)GetValue(BorderInnerBrushProperty); }
            set { SetValue(BorderInnerBrushProperty, value); }
        }

        /// <summary>
        /// Brush for a straight line along the bottom of the control, drawn only when Background or
        /// BorderBrush is also set.
        /// </summary>
        [DefaultValue(null)]
        public Brush BottomBorderBrush
        {
            get { return (Brush)GetValue(BottomBorderBrushProperty); }
            set { SetValue(BottomBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty BackgroundProperty;
        public static readonly DependencyProperty BorderBrushProperty;
        public static readonly DependencyProperty BorderInnerBrushProperty;
        public static readonly DependencyProperty BottomBorderBrushProperty;
    }
}
