// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): walks up the visual tree (then the
// logical tree where an element has no visual parent) to the nearest ancestor of a type.
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public static class ParentOfTypeExtensions
    {
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null)
                return null;
            var parent = GetParent(element);
            while (parent != null)
            {
                var match = parent as T;
                if (match != null)
                    return match;
                parent = GetParent(parent);
            }
            return null;
        }

        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.ParentOfType<T>();
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            var parent = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
