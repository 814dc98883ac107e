/*
 * Provides placement callbacks that put a popup under its target, either centred or with right
 * edges aligned. The attached CustomPosition property copies a chosen callback onto an element's
 * CustomPopupPlacementCallback, so XAML can pick a placement through the static callback
 * properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CyriRen.Atlas6.Controls.Common.Controls
{
    public static class PopupPlacement
    {
        public static CustomPopupPlacement[] MiddleBottom(Size size, Size targetSize, Point offset)
        {
            var popup = new ToolTip();
            // Shifts left by half the width difference and down by the target height; a 200-wide
            // popup under a 100-wide target gets x -50 and hangs 50 past each side.
            offset.Offset(-(size.Width - targetSize.Width) / 2, targetSize.Height);
            return new []{ new CustomPopupPlacement(offset, PopupPrimaryAxis.None) };
        }

        public static CustomPopupPlacementCallback MiddleBottomCallback
        {
            get { return MiddleBottom; }
        }

        public static CustomPopupPlacement[] RightBottom(Size size, Size targetSize, Point offset)
        {
            var popup = new ToolTip();
            // Shifting left by the full width difference lines up the right edges; a 200-wide
            // popup under a 100-wide target gets x -100.
            offset.Offset(-(size.Width - targetSize.Width), targetSize.Height);

            return new[] { new CustomPopupPlacement(offset, PopupPrimaryAxis.None) };
        }

        public static CustomPopupPlacementCallback RightBottomCallback
        {
            get { return RightBottom; }
        }

        public static readonly DependencyProperty CustomPositionProperty =
            DependencyProperty.RegisterAttached("CustomPosition", typeof(CustomPopupPlacementCallback), typeof(PopupPlacement),
            new PropertyMetadata(OnCustomPlacementSet));

        public static CustomPopupPlacementCallback GetCustomPosition(DependencyObject obj)
        {
            return (CustomPopupPlacementCallback)obj.GetValue(CustomPositionProperty);
        }

        public static void SetCustomPosition(DependencyObject obj, CustomPopupPlacementCallback value)
        {
            obj.SetValue(CustomPositionProperty, value);
        }

        private static void OnCustomPlacementSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // dynamic resolves CustomPopupPlacementCallback at runtime on whatever object carries
            // the attached value, such as a Popup.
            dynamic target = d;
            target.CustomPopupPlacementCallback = (CustomPopupPlacementCallback)e.NewValue;
        }
    }
}
