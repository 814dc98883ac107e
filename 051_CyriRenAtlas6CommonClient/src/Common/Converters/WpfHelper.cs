/*
 * Extension methods that walk up from an element through the visual or the logical tree and return
 * the nearest object of a given type.
 */
using System.Windows;
using System.Windows.Media;

namespace CyriRen.Atlas6.CommonClient.Common.Converters
{
    public static class WpfHelper
    {
        public static T VisualParentOfType<T>(this DependencyObject element) where T : class
        {
            if (element == null)
            {
                return null;
            }
            if (element is T)
            {
                return element as T;
            }
            // The element itself is tested first, so a match on the starting object is returned.
            // The null parent above the root ends the recursion with null.
            return VisualParentOfType<T>(VisualTreeHelper.GetParent(element));
        }

        public static T LogicalParentOfType<T>(this DependencyObject element) where T : class
        {
            if (element == null)
            {
                return null;
            }
            if (element is T)
            {
                return element as T;
            }
            return LogicalParentOfType<T>(LogicalTreeHelper.GetParent(element));
        }
    }
}
