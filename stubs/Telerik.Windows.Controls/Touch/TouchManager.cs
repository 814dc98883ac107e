// Stand-in for Telerik UI for WPF touch support (Telerik.Windows.Controls, namespace
// Telerik.Windows.Input.Touch): whether an element takes part in touch hit testing.
using System.Windows;

namespace Telerik.Windows.Input.Touch
{
    public static class TouchManager
    {
        public static readonly DependencyProperty IsTouchHitTestVisibleProperty =
            DependencyProperty.RegisterAttached("IsTouchHitTestVisible", typeof(bool), typeof(TouchManager), new PropertyMetadata(true));

        public static void SetIsTouchHitTestVisible(DependencyObject element, bool value)
        {
            element.SetValue(IsTouchHitTestVisibleProperty, value);
        }
    }
}
