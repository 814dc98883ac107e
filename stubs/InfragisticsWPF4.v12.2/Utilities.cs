// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.v12.2): the suite's helpers for the visual
// tree and bindings.
using System;
using System.Windows;
using System.Windows.Data;

namespace Infragistics.Windows
{
    public static class Utilities
    {
        /// <summary>
        /// The nearest element of the given type up the visual tree, the element itself first when
        /// asked to include it.
        /// </summary>
        public static DependencyObject GetAncestorFromType(DependencyObject descendant, Type type, bool checkDescendant)
        {
            DependencyObject current = checkDescendant ? descendant : Parent(descendant);
            while (current != null && !type.IsInstanceOfType(current))
            {
                current = Parent(current);
            }
            return current;
        }

        /// <summary>
        /// A binding to the given property of the source object.
        /// </summary>
        public static Binding CreateBindingObject(DependencyProperty property, BindingMode mode, object source)
        {
            return new Binding { Path = new PropertyPath(property), Mode = mode, Source = source };
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            if (element == null) return null;
            if (element is System.Windows.Media.Visual || element is System.Windows.Media.Media3D.Visual3D)
                return System.Windows.Media.VisualTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
