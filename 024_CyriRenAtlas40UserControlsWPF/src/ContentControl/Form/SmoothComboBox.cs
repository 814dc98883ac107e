/*
 * Combo box whose drop-down scrolls by pixels instead of by item. After the template is applied,
 * it finds the first ScrollViewer under the popup and turns off CanContentScroll.
 */
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    #region Using

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    #endregion

    public class SmoothComboBox : ComboBox
    {
        #region Template setup methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var popup = this.GetTemplateChild("PART_Popup") as Popup;
            if (popup != null)
            {
                var scrollViewer = GetVisualChild<ScrollViewer>(popup.Child);
                if (scrollViewer != null)
                {
                    scrollViewer.CanContentScroll = false;
                }
            }
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it and returns the
        /// first descendant of type T. It returns null when there is none, because the recursive
        /// result replaces child.
        /// </summary>
        public static T GetVisualChild<T> (DependencyObject referenceVisual) where T : DependencyObject
        {
            DependencyObject child = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(referenceVisual); i++)
            {
                child = VisualTreeHelper.GetChild(referenceVisual, i);
                if (child != null && child is T) break;
                child = GetVisualChild<T>(child);
                if (child != null && child is T) break;
            }
            return child as T;
        }

        #endregion
    }
}
