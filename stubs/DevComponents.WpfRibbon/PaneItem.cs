// Stand-in for DevComponents DotNetBar for WPF (DevComponents.WpfRibbon): one pane of the
// navigation pane, a plain WPF TabItem with a large and a small image.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevComponents.WpfRibbon
{
    public class PaneItem : TabItem
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(PaneItem));

        public static readonly DependencyProperty ImageSmallProperty = DependencyProperty.Register("ImageSmall", typeof(ImageSource), typeof(PaneItem));

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public ImageSource ImageSmall
        {
            get { return (ImageSource)GetValue(ImageSmallProperty); }
            set { SetValue(ImageSmallProperty, value); }
        }
    }
}
