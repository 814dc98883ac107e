/*
 * A toolbar button for picking a color. It holds the chosen color in a bindable property, opens
 * its popup just below itself and offers a transparent choice. A converter in the same file turns
 * a Color into a SolidColorBrush and back, so a color can be bound to Brush properties.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CyriRen.Atlas6.DesktopClient.Shared.ContentToolbars
{
    public partial class ToolBarColorPickerButton : UserControl
    {
        /// <summary>
        /// Plain metadata leaves the default as default(Color), with all four channels zero, which
        /// is transparent black.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ToolBarColorPickerButton), new PropertyMetadata());

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ToolBarColorPickerButton()
        {
            InitializeComponent();
        }

        private void OnPopupInitialized(object sender, EventArgs e)
        {
            Popup popup = (Popup)sender;
            popup.CustomPopupPlacementCallback = ((Size size, Size targetSize, Point offset) =>
            {
                // Same placement as the style toolbar: shifting down by the target's height opens
                // the popup below the button.
                offset.Offset(0, targetSize.Height);
                CustomPopupPlacement[] placements = new CustomPopupPlacement[1];
                placements[0] = new CustomPopupPlacement(offset, PopupPrimaryAxis.None);
                return placements;
            });
        }

        private void OnSetTransparent(object sender, RoutedEventArgs e)
        {
            SelectedColor = Colors.Transparent;
        }
    }

    public class ColorToSolidColorBrushConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                // A null source, such as an unset binding, shows black; a non-Color value makes
                // the cast below throw.
                return Brushes.Black;
            }

            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Gradient brushes and any other non-solid value convert back to black instead of
            // throwing.
            SolidColorBrush brush = value as SolidColorBrush;
            if (brush == null)
            {
                return Colors.Black;
            }

            return brush.Color;
        }
    }
}
