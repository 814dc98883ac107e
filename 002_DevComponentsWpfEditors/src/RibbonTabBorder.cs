/*
 * Draws a tab outline around a single child. MeasureOverride reserves margins based on CornerSize.
 * ArrangeOverride places the child inside those margins and rebuilds two open path geometries
 * sized to the final arrange size, and OnRender fills and strokes them. The outline is built as a
 * top-placed tab, with a rounded top and outward-flaring bottom corners left unclosed, then
 * flipped or rotated by a transform for Bottom, Left and Right placement. The geometries are state
 * shared between arrange and render, so nothing is drawn before the first arrange.
 */
namespace  DevComponents.WpfEditors
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using System.Windows.Media;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Decorator that draws a tab-shaped border with rounded corners around its single child.
    /// </summary> 
    [System.ComponentModel.DesignTimeVisible(false)]
    public class RibbonTabBorder : Decorator
    {
        #region Constructors

        /// <summary>
        /// Placement and corner size affect measure and arrange because the margins and geometry
        /// depend on them; the three brushes affect rendering only. Background takes ownership of
        /// Panel.BackgroundProperty through AddOwner instead of registering a new property.
        /// </summary>
        static RibbonTabBorder()
        {
            TabStripPlacementProperty = DependencyProperty.Register("TabStripPlacement", typeof(Dock), typeof(RibbonTabBorder),
                new FrameworkPropertyMetadata(Dock.Top,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
            CornerSizeProperty = DependencyProperty.Register("CornerSize", typeof(double), typeof(RibbonTabBorder),
                new FrameworkPropertyMetadata(3.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
            BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(RibbonTabBorder),
                new FrameworkPropertyMetadata((Brush)null,
                    FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            BorderInnerBrushProperty = DependencyProperty.Register("BorderInnerBrush", typeof(Brush), typeof(RibbonTabBorder),
                new FrameworkPropertyMetadata((Brush)null, 
                    FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
            BackgroundProperty = Panel.BackgroundProperty.AddOwner(typeof(RibbonTabBorder), 
                new FrameworkPropertyMetadata((Brush)null,
                        FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
        }

        #endregion

        public static readonly DependencyProperty BackgroundProperty;
        public static readonly DependencyProperty BorderBrushProperty;
        public static readonly DependencyProperty BorderInnerBrushProperty;
        public static readonly DependencyProperty TabStripPlacementProperty;
        public static readonly DependencyProperty CornerSizeProperty;

        /// <summary>
        /// Outer and inner outlines, rebuilt on every arrange and read by OnRender; both are null
        /// until the first arrange.
        /// </summary>
        private PathGeometry _BorderGeometry;
        private PathGeometry _BorderInnerGeometry;

        #region Dependency Properties

        /// <summary>
        /// Indicates the Placement of the TabStrip
        /// </summary>
        public Dock TabStripPlacement
        {
            get
            {
                return (Dock)GetValue(TabStripPlacementProperty);
            }
            set
            {
                SetValue(TabStripPlacementProperty, value);
            }
        }

        /// <summary>
        /// Indicates the Size of the corner
        /// </summary>
        public double CornerSize
        {
            get
            {
                return (double)GetValue(CornerSizeProperty);
            }
            set
            {
                SetValue(CornerSizeProperty, value);
            }
        }
        #endregion Dependency Properties

        #region Protected Methods

        ///<summary>
        /// Measure
        ///</summary>
        ///<param name="constraint">Constraint Size</param>
        protected override Size MeasureOverride(Size constraint)
        {
            double cornerSize = CornerSize;

            if( Child != null )
            {
                // The child is offered the constraint minus 4 × CornerSize in each direction,
                // clamped at zero. Example: a 100×40 constraint with CornerSize 3 gives the child
                // 88×28.
                Size desiredSize = constraint;
                desiredSize.Width = Math.Max( 0, desiredSize.Width - ( cornerSize * 4 ) );
                desiredSize.Height = Math.Max( 0, desiredSize.Height - ( cornerSize * 4 ) );

                // Measure child.
                Child.Measure(desiredSize);
                Size childSize = Child.DesiredSize;

                // Now use the returned size to determine own desired size.
                childSize.Width += cornerSize * 2;
                childSize.Height += cornerSize * 2;

                // The extra margin is added along the strip: to the width for Top/Bottom and to
                // the height for Left/Right. This matches the 2 × CornerSize inset per side that
                // ArrangeOverride uses on that axis. Example: CornerSize 3, Top placement, a 50×20
                // child gives 62×26.
                if( TabStripPlacement == Dock.Top
                    || TabStripPlacement == Dock.Bottom )
                    childSize.Width += cornerSize * 2;
                else
                    childSize.Height += cornerSize * 2;

                LayoutHelpers.NormalizeMeasureBounds( ref childSize );

                // Round up any size differences
                childSize.Width = Math.Ceiling( childSize.Width );
                childSize.Height = Math.Ceiling( childSize.Height );

                // If our child can't fit within the constraint, try to expand our size to fit the child
                if( childSize.Width > constraint.Width )
                {
                    if( TabStripPlacement == Dock.Top
                    || TabStripPlacement == Dock.Bottom )
                    {
                        if( constraint.Width > cornerSize * 6 )
                            childSize.Width = constraint.Width;
                        else
                            childSize.Width = cornerSize * 6;
                    }
                }

                // If our child can't fit within the constraint, try to expand our size to fit the child
                if( childSize.Height > constraint.Height )
                {
                    if( TabStripPlacement == Dock.Left
                        || TabStripPlacement == Dock.Right )
                    {
                        if( constraint.Height > cornerSize * 6 )
                            childSize.Height = constraint.Height;
                        else
                            childSize.Height = cornerSize * 6;
                    }
                }

                return (childSize);
            }

            // With no child, the size is whatever the base Decorator measure returns.
            return base.MeasureOverride( constraint );
        }

        ///<summary>
        /// Arrange
        ///</summary>
        ///<param name="arrangeSize">Size that element should use to arrange itself and its children.</param>
        ///<returns>Return actual size that is required after arranging content.</returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Rect rect = new Rect();
            Dock tabStripPlacement = TabStripPlacement;
            double cornerSize = CornerSize;

            // The child rectangle is inset 2 × CornerSize on each side along the strip and
            // CornerSize on each side across it. Example: Top placement, 62×26 with CornerSize 3
            // puts the child at (6,3) sized 50×20, exactly what MeasureOverride requested.
            if( tabStripPlacement == Dock.Top || tabStripPlacement == Dock.Bottom )
            {
                rect.Width = Math.Max( 0, arrangeSize.Width - ( cornerSize * 4 ) );
                rect.Height = Math.Max( 0, arrangeSize.Height - ( cornerSize * 2 ) );

                rect.X += cornerSize * 2;
                rect.Y += cornerSize;
            }
            else
            {
                rect.Width = Math.Max( 0, arrangeSize.Width - ( cornerSize * 2 ) );
                rect.Height = Math.Max( 0, arrangeSize.Height - ( cornerSize * 4 ) );

                rect.X += cornerSize;
                rect.Y += cornerSize * 2;
            }

                if( Child != null )
                    Child.Arrange( rect );

                // For Left and Right, the shape is built with width and height swapped, so the
                // same top-oriented path can be rotated into place afterwards.
                Size shapeSize = ( tabStripPlacement == Dock.Top || tabStripPlacement == Dock.Bottom )
                    ? arrangeSize : new Size( arrangeSize.Height, arrangeSize.Width );

                // now build the geometry for the border
                _BorderGeometry = new PathGeometry();

                // With c = CornerSize and W×H the shape size, the figure works as follows. It
                // starts at the bottom-left and arcs out to (c, H−c), then climbs to y = c and
                // rounds into the top edge at x = 2c. It runs to W−2c, rounds down at W−c, then
                // descends and flares out to the bottom-right corner. The figure is not closed, so
                // the bottom edge is never stroked, though the fill still covers the enclosed
                // area.
                _BorderGeometry.Figures.Add( new PathFigure( new Point( 0, shapeSize.Height ),
                                                            new PathSegment[]
                                                              {
                                                                new ArcSegment(new Point(cornerSize, shapeSize.Height - cornerSize), 
                                                                    new Size( cornerSize, cornerSize), 0, false, 
                                                                    SweepDirection.Counterclockwise, true),
                                                                new LineSegment( new Point( cornerSize, shapeSize.Height - cornerSize ), true ),
                                                                new LineSegment( new Point( cornerSize, cornerSize ), true ), 
                                                                new ArcSegment(new Point(cornerSize * 2, 0), 
                                                                    new Size( cornerSize, cornerSize), 0, false, 
                                                                    SweepDirection.Clockwise, true),
                                                                new LineSegment( new Point( cornerSize * 2, 0 ), true ),
                                                                new LineSegment( new Point( shapeSize.Width - ( cornerSize * 2 ), 0 ), true ),
                                                                new ArcSegment(new Point(shapeSize.Width - cornerSize, cornerSize), 
                                                                    new Size( cornerSize, cornerSize), 0, false,
                                                                    SweepDirection.Clockwise, true),
                                                                new LineSegment( new Point( shapeSize.Width - cornerSize, cornerSize ), true ),
                                                                new LineSegment( new Point( shapeSize.Width - cornerSize, shapeSize.Height - cornerSize ), true ),
                                                                new ArcSegment(new Point(shapeSize.Width, shapeSize.Height), 
                                                                    new Size( cornerSize, cornerSize), 0, false,
                                                                    SweepDirection.Counterclockwise, true)
                                                              }, false ) );

                // The inner outline traces the same path one pixel further inside, so the two
                // strokes lie side by side.
                _BorderInnerGeometry = new PathGeometry();
                // Each vertical run and the top edge move 1 unit toward the interior, while the
                // two ends stay on the baseline at x = 1 and x = W − 1.
                _BorderInnerGeometry.Figures.Add( new PathFigure( new Point( 1, shapeSize.Height ),
                                                            new PathSegment[]
                                                              {
                                                                new ArcSegment(new Point(cornerSize + 1, shapeSize.Height - cornerSize),
                                                                    new Size( cornerSize, cornerSize), 0, false,
                                                                    SweepDirection.Counterclockwise, true),
                                                                new LineSegment( new Point( cornerSize + 1, cornerSize + 1 ), true ),
                                                                new ArcSegment(new Point(cornerSize * 2 + 1, 1),
                                                                    new Size( cornerSize, cornerSize), 0, false,
                                                                    SweepDirection.Clockwise, true),
                                                                new LineSegment( new Point( shapeSize.Width - ( cornerSize * 2 ) - 1, 1 ), true ),
                                                                new ArcSegment(new Point(shapeSize.Width - cornerSize - 1, cornerSize + 1),
                                                                    new Size( cornerSize, cornerSize), 0, false,
                                                                    SweepDirection.Clockwise, true),
                                                                new LineSegment( new Point( shapeSize.Width - cornerSize - 1, shapeSize.Height - cornerSize ), true ),
                                                                new ArcSegment(new Point(shapeSize.Width - 1, shapeSize.Height),
                                                                    new Size( cornerSize, cornerSize), 0, false,
                                                                    SweepDirection.Counterclockwise, true)
                                                              }, false ) );

                // Top keeps the untransformed path, and Bottom mirrors it vertically (y becomes H
                // − y). Left maps (x, y) to (y, H − x), putting the open base on the right; Right
                // maps (x, y) to (W − y, x), putting it on the left. Example: Left placement with
                // arrange size 30×100 gives a 100×30 shape, and the start point (0,30) lands at
                // (30,100), the bottom-right corner.
                if( tabStripPlacement == Dock.Bottom )
                    _BorderGeometry.Transform = new MatrixTransform( 1, 0, 0, -1, 0, arrangeSize.Height );
                else if( tabStripPlacement == Dock.Left )
                    _BorderGeometry.Transform = new MatrixTransform( 0, -1, 1, 0, 0, arrangeSize.Height );
                else if( tabStripPlacement == Dock.Right )
                    _BorderGeometry.Transform = new MatrixTransform( 0, 1, -1, 0, arrangeSize.Width, 0 );
                // The inner outline shares the same transform object, so both outlines end up in
                // the same orientation.
                _BorderInnerGeometry.Transform = _BorderGeometry.Transform;

            return( arrangeSize );
        }
		
		///<summary>
		/// OnRender
		///</summary>
		///<param name="drawingContext"></param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			
            // Nothing is drawn before the first arrange. Nothing is drawn either when neither
            // Background nor BorderBrush is set, which also skips the inner outline even if
            // BorderInnerBrush is set.
            if( _BorderGeometry == null
                || (Background == null
                    && BorderBrush == null))
            {
                return;
            }

            Pen borderPen = null;

            // Both outlines use 1-unit pens. With a null pen and a non-null Background, the outer
            // shape is filled without a stroke.
            if( BorderBrush != null )
                borderPen = new Pen( BorderBrush, 1.0 );

            if( _BorderGeometry != null
                && ( borderPen != null || Background != null ) )
            {
                drawingContext.DrawGeometry( Background, borderPen, _BorderGeometry ); 
            }

            // The inner outline is only stroked, drawn over the outer fill and stroke.
            if( BorderInnerBrush != null )
            {
                borderPen = new Pen( BorderInnerBrush, 1.0 );

                if(_BorderInnerGeometry != null)
                    drawingContext.DrawGeometry( null, borderPen, _BorderInnerGeometry );
            }

            // Snapping guidelines at the element's edges are added only while none are set. They
            // therefore keep the ActualWidth and ActualHeight of the first render that reaches
            // this point, and guidelines assigned elsewhere are left untouched.
            if(this.VisualXSnappingGuidelines == null)
			{
				DoubleCollection xSnap = new DoubleCollection(2);
				xSnap.Add(0.0);
				xSnap.Add(this.ActualWidth);
				this.VisualXSnappingGuidelines = xSnap;
			}
			
			if(this.VisualYSnappingGuidelines == null)
			{
				DoubleCollection ySnap = new DoubleCollection(2);
				ySnap.Add(0.0);
				ySnap.Add(this.ActualHeight);
				this.VisualYSnappingGuidelines = ySnap;
			}
		}

		#endregion Protected Methods

        #region Public Properties

		/// <summary>
		/// The brush used to fill the area between the borders.
		/// </summary>
        [DefaultValue(null)]
        public Brush Background
        {
            get {
                return (Brush) GetValue(BackgroundProperty); 
            }
            
            set { 
                SetValue(BackgroundProperty, value);
			}
        }

		///<summary>
		/// Gets or sets the border brush for this element.
		///</summary>
        [DefaultValue(null)]
        public Brush BorderBrush 
        { 
            get 
            { 
                return (Brush)GetValue(BorderBrushProperty); 
            }
            
            set 
            {
				SetValue(BorderBrushProperty, value); 
			}
        }
		
		///<summary>
		/// Gets or sets the inner border brush for this element.
		///</summary>
        [DefaultValue(null)]
        public Brush BorderInnerBrush 
        { 
            get 
            { 
                return (Brush)GetValue(BorderInnerBrushProperty); 
            }
            
            set 
            {
				SetValue(BorderInnerBrushProperty, value); 
			}
        }
		#endregion Public Properties
    }
}
