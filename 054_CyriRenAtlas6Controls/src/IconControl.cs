/*
 * Control whose Color1 and Color2 brushes reuse the inheritable attached properties of
 * IconControlExt through AddOwner, so a brush set on any ancestor with IconControlExt.Color1 or
 * Color2 flows down to each IconControl unless set locally. The static constructor points
 * DefaultStyleKey at this type so its look comes from the theme style keyed by IconControl.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyriRen.Atlas6.Controls
{
    public class IconControl : Control
    {
        public static readonly DependencyProperty Color1Property = IconControlExt.Color1Property.AddOwner(typeof(IconControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        public static readonly DependencyProperty Color2Property = IconControlExt.Color2Property.AddOwner(typeof(IconControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        static IconControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconControl), new FrameworkPropertyMetadata(typeof(IconControl)));
        }

        public IconControl() : base()
        {
        }

        public Brush Color1
        {
            get { return (Brush)GetValue(Color1Property); }
            set { SetValue(Color1Property, value); }
        }
        public Brush Color2
        {
            get { return (Brush)GetValue(Color2Property); }
            set { SetValue(Color2Property, value); }
        }
    }
}
