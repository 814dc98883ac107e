/*
 * Registers an attached boolean IsAdornerHost flag that any DependencyObject can carry. It has no
 * explicit default, so it reads as false until set.
 */
using System.Windows;

namespace CyriRen.Atlas6.CommonClient.Common.AttachedProperties
{
    public class AdornerHost
    {
        public static readonly DependencyProperty IsAdornerHostProperty =
            DependencyProperty.RegisterAttached("IsAdornerHost", typeof (bool), typeof (AdornerHost),
                new PropertyMetadata());

        public static bool GetIsAdornerHost(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsAdornerHostProperty);
        }

        public static void SetIsAdornerHost(DependencyObject obj, bool value)
        {
            obj.SetValue(IsAdornerHostProperty, value);
        }
    }
}
