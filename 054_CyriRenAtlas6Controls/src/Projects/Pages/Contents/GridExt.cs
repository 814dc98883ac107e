/*
 * Attached properties that style Telerik grid columns and sparklines from XAML. Setting a value
 * runs a change callback that copies it onto the target control. IsUnderline turns a column's text
 * underline on or off. ColumnTotalFormat rewrites the result format of a column's first aggregate
 * function and asks the owning grid to recalculate. The three color properties wrap a Color in a
 * new SolidColorBrush and assign it to the matching brush of the sparkline kind they are set on.
 * Callbacks run only when a value changes, so an unset property leaves the control untouched.
 */
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows;
using Telerik.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls.Sparklines;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    /// <summary>
    /// Holds no state of its own; every value lives on the element the attached property is set on.
    /// </summary>
    public static class GridExt
    {
        #region IsUnderline

        /// <summary>
        /// Registered without a default, so the value starts false and the callback first runs once
        /// the value becomes true.
        /// </summary>
        public static readonly DependencyProperty IsUnderlineProperty = DependencyProperty.RegisterAttached("IsUnderline",
                typeof(bool),
                typeof(GridExt),
                new PropertyMetadata(OnIsUnderlineChanged));

        public static bool GetIsUnderline(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsUnderlineProperty);
        }

        public static void SetIsUnderline(DependencyObject obj, bool value)
        {
            obj.SetValue(IsUnderlineProperty, value);
        }

        private static void OnIsUnderlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property must be attached to a GridViewDataColumn; on any other element this
            // cast throws.
            var column = (GridViewDataColumn)d;
            // A fresh collection is built on each change, so false leaves it empty and removes an
            // underline set earlier.
            var textDecorations = new TextDecorationCollection();
            if ((bool)e.NewValue)
                textDecorations.Add(TextDecorations.Underline);
            column.TextDecorations = textDecorations;
        }

        #endregion IsUnderline

        #region ColumnTotalFormat

        /// <summary>
        /// Holds a bare format specifier such as N2, not a full composite format;
        /// SetColumnTotalFormat does the wrapping.
        /// </summary>
        public static readonly DependencyProperty ColumnTotalFormatProperty = DependencyProperty.RegisterAttached(
                        "ColumnTotalFormat",
                        typeof(string),
                        typeof(GridExt),
                        new PropertyMetadata(OnColumnTotalFormatStringChanged));

        public static string GetColumnTotalFormat(DependencyObject obj)
        {
            return (string)obj.GetValue(ColumnTotalFormatProperty);
        }

        /// <summary>
        /// Writes the same property as SetColumnTotalFormat, so either setter name reaches the same
        /// callback.
        /// </summary>
        public static void SetColumnTotalFormatString(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnTotalFormatProperty, value);
        }

        public static void SetColumnTotalFormat(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnTotalFormatProperty, value);
        }

        private static void OnColumnTotalFormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Unlike IsUnderline, a target that is not a column is ignored instead of throwing.
            var column = d as GridViewDataColumn;
            if (column != null)
            {
                // A null value is passed on as an empty string, which clears the result format of
                // the aggregate.
                SetColumnTotalFormat(e.NewValue as string ?? string.Empty, column);

                // A recalculation is requested only when the column's Parent is a RadGridView;
                // otherwise the format is stored on the function and nothing is recalculated here.
                var grid = column.Parent as RadGridView;
                if (grid != null)
                {
                    grid.CalculateAggregates();
                }
            }
        }

        public static void SetColumnTotalFormat(string formatString, GridViewBoundColumnBase column)
        {
            if (!string.IsNullOrEmpty(formatString))
            {
                // Turns a specifier into a composite format: for example N2 becomes {0:N2}. An
                // empty specifier stays empty.
                formatString = string.Format("{{0:{0}}}", formatString);
            }

            // A column without aggregate functions gets nothing. A function added later does not
            // receive the format unless this property changes again.
            if (column.AggregateFunctions.Any())
            {
                var function = column.AggregateFunctions.First();
                // Only the first function survives. The collection is cleared and the edited
                // function is re-added, so any further functions on the column are removed. The
                // remove and add raise collection change notifications.
                column.AggregateFunctions.Clear();
                function.ResultFormatString = formatString;
                column.AggregateFunctions.Add(function);
            }
        }
        #endregion

        #region Sparkline

        public static readonly DependencyProperty SparklineColorProperty = DependencyProperty.RegisterAttached(
                        "SparklineColor",
                        typeof(Color),
                        typeof(GridExt),
                        new PropertyMetadata(OnSparklineColorChanged));

        public static Color GetSparklineColor(DependencyObject obj)
        {
            return (Color)obj.GetValue(SparklineColorProperty);
        }

        public static void SetSparklineColor(DependencyObject obj, Color value)
        {
            obj.SetValue(SparklineColorProperty, value);
        }

        private static void OnSparklineColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The brush is built before the type test, from a value that must be a Color.
            Brush brush = new SolidColorBrush((Color)e.NewValue);
            var sparkline = d as RadSparklineBase;
            // Each sparkline kind takes the brush on a different property. An element that matches
            // none of the three branches, including one that is not a sparkline, is left
            // unchanged.
            if (sparkline is RadLinearSparkline)
            {
                (sparkline as RadLinearSparkline).LineStroke = brush;
            }
            else if (sparkline is RadAreaSparkline)
            {
                (sparkline as RadAreaSparkline).PositiveAreaFill = brush;
                (sparkline as RadAreaSparkline).PositiveAreaStroke = brush;
                (sparkline as RadAreaSparkline).NegativeAreaFill = brush;
                (sparkline as RadAreaSparkline).NegativeAreaStroke = brush;
            }
            else if (sparkline is RadItemDrawnSparklineBase)
            {
                (sparkline as RadItemDrawnSparklineBase).ItemFill = brush;
            }
        }

        /// <summary>
        /// Takes effect only on RadIndicatedSparklineBase targets, where it sets the brush for
        /// negative points.
        /// </summary>
        public static readonly DependencyProperty NegativeColorProperty = DependencyProperty.RegisterAttached(
                        "NegativeColor",
                        typeof(Color),
                        typeof(GridExt),
                        new PropertyMetadata(OnSparklineNegativeColorChanged));

        public static Color GetNegativeColor(DependencyObject obj)
        {
            return (Color)obj.GetValue(NegativeColorProperty);
        }

        public static void SetNegativeColor(DependencyObject obj, Color value)
        {
            obj.SetValue(NegativeColorProperty, value);
        }

        private static void OnSparklineNegativeColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Brush brush = new SolidColorBrush((Color)e.NewValue);
            var sparkline = d as RadIndicatedSparklineBase;
            if (sparkline != null)
            {
                sparkline.NegativePointBrush = brush;
            }
        }

        /// <summary>
        /// Follows the same pattern as NegativeColor but feeds LastPointBrush instead.
        /// </summary>
        public static readonly DependencyProperty LastPointColorProperty = DependencyProperty.RegisterAttached(
                        "LastPointColor",
                        typeof(Color),
                        typeof(GridExt),
                        new PropertyMetadata(OnSparklineLastColorChanged));

        public static Color GetLastPointColor(DependencyObject obj)
        {
            return (Color)obj.GetValue(LastPointColorProperty);
        }

        public static void SetLastPointColor(DependencyObject obj, Color value)
        {
            obj.SetValue(LastPointColorProperty, value);
        }

        private static void OnSparklineLastColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Brush brush = new SolidColorBrush((Color)e.NewValue);
            var sparkline = d as RadIndicatedSparklineBase;
            if (sparkline != null)
            {
                sparkline.LastPointBrush = brush;
            }
        }
        #endregion Sparkline
    }
}
