/*
 * Supplies custom popup placement callbacks that put a popup below its target (centred,
 * left-aligned or right-aligned) or beside it on the right. The CustomPosition attached property
 * lets markup pick one of the callback properties; its change handler copies the chosen delegate
 * onto the element's own CustomPopupPlacementCallback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CyriRen.Atlas6.CommonClient.Common.Controls
{
    public static class PopupPlacement
    {
        /// <summary>
        /// Centres the popup under the target. Example: a 200-wide popup under a 100-wide, 30-high
        /// target is shifted by (-50, 30). Offset changes only the local copy of the Point, which
        /// is then returned.
        /// </summary>
        public static CustomPopupPlacement[] MiddleBottom(Size size, Size targetSize, Point offset)
        {
            var pos = new ToolTip();
            offset.Offset(-(size.Width - targetSize.Width) / 2, targetSize.Height);
            return new[]
            {
                new CustomPopupPlacement(offset, PopupPrimaryAxis.None)
            };
        }

        public static CustomPopupPlacementCallback MiddleBottomCallback
        {
            get { return MiddleBottom; }
        }

        public static CustomPopupPlacement[] LeftBottom(Size size, Size targetSize, Point offset)
        {
            // Keeps the left edges aligned and moves down by the target's height.
            offset.Offset(0, targetSize.Height);
            return new[]
            {
                new CustomPopupPlacement(offset, PopupPrimaryAxis.None)
            };
        }

        public static CustomPopupPlacement[] RightBottom(Size size, Size targetSize, Point offset)
        {
            // Aligns the right edges. Example: a 200-wide popup over a 100-wide target moves left
            // by 100.
            offset.Offset(-(size.Width - targetSize.Width), targetSize.Height);
            return new[]
            {
                new CustomPopupPlacement(offset, PopupPrimaryAxis.None)
            };
        }

        public static CustomPopupPlacement[] RightMiddle(Size size, Size targetSize, Point offset)
        {
            // Places the popup just past the target's right edge and raises it by half the height
            // difference. Example: popup height 50 and target height 30 give a y shift of -10.
            offset.Offset(targetSize.Width, -Math.Abs((size.Height - targetSize.Height) / 2));
            return new[]
            {
                new CustomPopupPlacement(offset, PopupPrimaryAxis.None)
            };
        }

        public static CustomPopupPlacementCallback RightBottomCallback
        {
            get { return RightBottom; }
        }

        public static CustomPopupPlacementCallback LeftBottomCallback
        {
            get { return LeftBottom; }
        }

        public static CustomPopupPlacementCallback RightMiddleCallback
        {
            get { return RightMiddle; }
        }

        public static readonly DependencyProperty CustomPositionProperty =
            DependencyProperty.RegisterAttached("CustomPosition", typeof(CustomPopupPlacementCallback),
                typeof(PopupPlacement),
                new PropertyMetadata(OnCustomPlacementSet));

        public static CustomPopupPlacementCallback GetCustomPosition(DependencyObject obj)
        {
            return (CustomPopupPlacementCallback) obj.GetValue(CustomPositionProperty);
        }

        public static void SetCustomPosition(DependencyObject obj, CustomPopupPlacementCallback value)
        {
            obj.SetValue(CustomPositionProperty, value);
        }

        /// <summary>
        /// Runs whenever CustomPosition changes.
        /// </summary>
        private static void OnCustomPlacementSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Bound at run time, so it works on any element with a settable
            // CustomPopupPlacementCallback property, such as a Popup or a ToolTip. An element
            // without one throws at this assignment.
            dynamic o = d;
            o.CustomPopupPlacementCallback = (CustomPopupPlacementCallback) e.NewValue;
        }
    }
}
