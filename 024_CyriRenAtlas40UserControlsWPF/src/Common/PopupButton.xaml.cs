/*
 * Provides a button that can open its own context menu directly beneath it, with bindable
 * properties for an image and for the top and bottom colors of its hover and pressed states. It
 * also provides a converter that turns a button into Visible or Collapsed depending on whether the
 * button has a context menu. Each color property has a registered default that applies until a
 * value is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    /// <summary>
    /// Interaction logic for PopupButton.xaml
    /// </summary>
    public partial class PopupButton : Button
    {
        public static DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(PopupButton));
        /// <summary>
        /// Each color default lives in the property metadata, so a local or style value replaces it
        /// without changing the registration.
        /// </summary>
        public static DependencyProperty MouseHoverTopColorProperty = DependencyProperty.Register("MouseHoverTopColor", typeof(Color), typeof(PopupButton), new FrameworkPropertyMetadata(Color.FromRgb(255, 244, 204)));
        public static DependencyProperty MouseHoverBottomColorProperty = DependencyProperty.Register("MouseHoverBottomColor", typeof(Color), typeof(PopupButton), new FrameworkPropertyMetadata(Color.FromRgb(255, 208, 145)));
        public static DependencyProperty MouseDownTopColorProperty = DependencyProperty.Register("MouseDownTopColor", typeof(Color), typeof(PopupButton), new FrameworkPropertyMetadata(Color.FromRgb(254, 145, 78)));
        public static DependencyProperty MouseDownBottomColorProperty = DependencyProperty.Register("MouseDownBottomColor", typeof(Color), typeof(PopupButton), new FrameworkPropertyMetadata(Color.FromRgb(255, 211, 142)));

        public PopupButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the button's own context menu on demand. The menu's Placement and the button's
        /// ContextMenuService placement are both set to Bottom, with the button as the target, so
        /// the menu appears below it. If the button has no menu, nothing happens and the event
        /// stays unhandled.
        /// </summary>
        private void ShowContextMenu(object sender, RoutedEventArgs e)
        {
            if (this.ContextMenu != null)
            {
                this.ContextMenu.PlacementTarget = this;
                this.ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenuService.SetPlacement(this, PlacementMode.Bottom);
                this.ContextMenu.IsOpen = true;
                // Marks the routed event as handled so it stops bubbling to parent elements.
                e.Handled = true;
            }
        }

        /// <summary>
        /// These wrappers only forward to GetValue and SetValue, because bindings and XAML can set
        /// the dependency property without calling them.
        /// </summary>
        public ImageSource ImageSource
        {
            set { SetValue(ImageSourceProperty, value); }
            get { return (ImageSource)GetValue(ImageSourceProperty); }
        }

        public Color MouseHoverTopColor
        {
            set { SetValue(MouseHoverTopColorProperty, value); }
            get { return (Color)GetValue(MouseHoverTopColorProperty); }
        }

        public Color MouseHoverBottomColor
        {
            set { SetValue(MouseHoverBottomColorProperty, value); }
            get { return (Color)GetValue(MouseHoverBottomColorProperty); }
        }

        public Color MouseDownTopColor
        {
            set { SetValue(MouseDownTopColorProperty, value); }
            get { return (Color)GetValue(MouseDownTopColorProperty); }
        }

        public Color MouseDownBottomColor
        {
            set { SetValue(MouseDownBottomColorProperty, value); }
            get { return (Color)GetValue(MouseDownBottomColorProperty); }
        }
    }

    public class HasContextMenu : IValueConverter
    {
      
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Button button = value as Button;

            // A button without a menu gives Collapsed, so an element bound through this converter
            // is hidden; a button with a menu gives Visible.
            if (button.ContextMenu == null)
                return Visibility.Collapsed;
            
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
