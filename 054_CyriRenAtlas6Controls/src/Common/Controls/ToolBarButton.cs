/*
 * Extends Button with a caption, an icon supplied as a ControlTemplate, and icon dimensions that
 * default to 32 by 32.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Common.Controls
{
    /// <summary>
    /// No DefaultStyleKey override is made, so the style inherited from Button applies unless a
    /// style targets ToolBarButton, and these properties show only where such a style uses them.
    /// </summary>
    public class ToolBarButton : Button
    {

        public static readonly DependencyProperty TextProperty=
            DependencyProperty.Register("Text", typeof (string), typeof (ToolBarButton),
                new PropertyMetadata());
        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty IconProperty=
            DependencyProperty.Register("Icon", typeof (ControlTemplate), typeof (ToolBarButton),
                new PropertyMetadata());
        /// <summary>
        /// Because the icon is a template, each button that uses it builds a fresh copy of the icon
        /// visuals.
        /// </summary>
        public ControlTemplate Icon
        {
            get { return (ControlTemplate) GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Starts at 32 until a caller or style sets it, unlike IconButton, whose sizes start at 0.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register("IconWidth", typeof(double), typeof(ToolBarButton),
                new PropertyMetadata(32d));

        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register("IconHeight", typeof(double), typeof(ToolBarButton),
                new PropertyMetadata(32d));

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }
    }
}
