using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CyriRen.Atlas6.Controls.Panes.Inspectors
{
    public static class ViewHelper
    {
        /// <summary>
        /// A rectangle of the element's size painted with the element itself, to follow the pointer
        /// while the element is dragged.
        /// </summary>
        public static Rectangle RenderVisual(this FrameworkElement element)
        {
            return new Rectangle
            {
                Width = element.ActualWidth,
                Height = element.ActualHeight,
                Fill = new VisualBrush(element)
            };
        }
    }
}
