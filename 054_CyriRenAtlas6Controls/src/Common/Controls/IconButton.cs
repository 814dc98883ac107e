/*
 * Extends Button with an icon supplied as a ControlTemplate, plus the icon's width and height, for
 * the theme template to use.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Common.Controls
{
    public class IconButton : Button
    {
        public static readonly DependencyProperty IconTemplateProperty =
            DependencyProperty.Register("IconTemplate", typeof (ControlTemplate), typeof (IconButton),
                new PropertyMetadata());

        /// <summary>
        /// Because the icon is a template rather than content, each button that uses it builds its
        /// own copy of the icon visuals.
        /// </summary>
        public ControlTemplate IconTemplate
        {
            get { return (ControlTemplate) GetValue(IconTemplateProperty); }
            set { SetValue(IconTemplateProperty, value); }
        }

        /// <summary>
        /// Registered with no default value, so the width is 0 until it is set; IconHeight behaves
        /// the same way.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register("IconWidth", typeof(double), typeof(IconButton),
                new PropertyMetadata());

        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public static readonly DependencyProperty IconHeightProperty=
            DependencyProperty.Register("IconHeight", typeof (double), typeof (IconButton),
                new PropertyMetadata());

        public double IconHeight
        {
            get { return (double) GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        /// <summary>
        /// Points default style lookup at IconButton, so a theme style keyed by this type replaces
        /// the plain Button look.
        /// </summary>
        static IconButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (IconButton),
                new FrameworkPropertyMetadata(typeof (IconButton)));
        }
    }
}
