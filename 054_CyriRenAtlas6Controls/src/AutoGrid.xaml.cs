using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls
{
    /// <summary>
    /// Grid that places its children left to right, top to bottom across the declared columns,
    /// adding Auto-height rows as needed.
    /// </summary>
    public class AutoGrid : Grid
    {
        bool _dirty;

        /// <summary>
        /// Arranges the children of the <see cref="AutoGrid"/> panel 
        /// </summary>
        /// <param name="constraint">The assigned size of the panel.</param>
        /// <returns>The actual size of the panel</returns>
        /// <inheritdoc />
        protected override Size MeasureOverride(Size constraint)
        {
            // Layout is only rebuilt after the visual children change, not on every measure.
            if (_dirty)
            {
                // Arrange children from left to right, top to bottom
                var colCount = Math.Max(1, ColumnDefinitions.Count);
                // Calculate minimum row count to organize children
                Math.Ceiling((double)Children.Count / (double)colCount);
                // Rows are rebuilt from scratch, so any RowDefinitions declared on the grid are
                // discarded.
                RowDefinitions.Clear();

                int childCol = 0;
                foreach(var childElement in Children)
                {
                    // With 3 columns, the fifth cell (index 4) goes to row 1, column 1.
                    var row = childCol / colCount;
                    var col = childCol % colCount;

                    if (row >= RowDefinitions.Count)
                    {
                        RowDefinitions.Add(new RowDefinition()
                            {
                                Height = (GridLength)(new GridLengthConverter().ConvertFrom("Auto"))
                            });
                    }

                    if (childElement is UIElement)
                    {
                        ((UIElement)childElement).SetValue(RowProperty, row);
                        ((UIElement)childElement).SetValue(ColumnProperty, col);

                        // A child spanning 2 columns uses two cells, so the next child moves past
                        // both.
                        childCol += GetColumnSpan((UIElement)childElement);
                    }
                }

                _dirty = false;
            }
          
            return base.MeasureOverride(constraint);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // Marks the layout stale; the next MeasureOverride reassigns rows and columns.
            _dirty = true;
            
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }
    }
}
