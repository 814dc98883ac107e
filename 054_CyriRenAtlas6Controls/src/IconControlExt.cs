/*
 * Registers Color1 and Color2 as attached Brush properties with a null default and the Inherits
 * flag, so setting them on a container passes the brush down to its descendants in the element
 * tree. IconControl shares the same properties through AddOwner, and the Get and Set pairs are the
 * accessors XAML needs for the attached-property syntax.
 */
using System.Windows;
using System.Windows.Media;

namespace CyriRen.Atlas6.Controls
{
    public static class IconControlExt
    {
        public static readonly DependencyProperty Color1Property = DependencyProperty.RegisterAttached("Color1", typeof(Brush), typeof(IconControlExt), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        public static readonly DependencyProperty Color2Property = DependencyProperty.RegisterAttached("Color2",
            typeof(Brush), typeof(IconControlExt), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static Brush GetColor1(DependencyObject obj)
        {
            return (Brush)obj.GetValue(Color1Property);
        }

        public static void SetColor1(DependencyObject obj, Brush value)
        {
            obj.SetValue(Color1Property, value);
        }
        

        public static Brush GetColor2(DependencyObject obj)
        {
            return (Brush)obj.GetValue(Color2Property);
        }

        public static void SetColor2(DependencyObject obj, Brush value)
        {
            obj.SetValue(Color2Property, value);
        }
    }
}
