using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DevComponents.WpfRibbon;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Builds the panes of a task pane's navigation pane and sets their header and icons.
    /// </summary>
    public static class NavigationPaneHelper
    {
        public static PaneItem CreatePaneItem(string header, string imageSource, string smallImageSource, object content)
        {
            PaneItem paneItem = new PaneItem() { Content = content };
            SetHeaderText(paneItem, header);
            SetIcon(paneItem, imageSource);
            SetSmallIcon(paneItem, smallImageSource);
            return paneItem;
        }

        public static void SetHeaderText(PaneItem paneItem, string text)
        {
            paneItem.Header = text;
        }

        public static void SetIcon(PaneItem paneItem, string imageSource)
        {
            paneItem.Image = new BitmapImage(new Uri(imageSource, UriKind.RelativeOrAbsolute));
        }

        public static void SetIcon(PaneItem paneItem, Image image)
        {
            paneItem.Image = image.Source;
        }

        public static void SetSmallIcon(PaneItem paneItem, string imageSource)
        {
            paneItem.ImageSmall = new BitmapImage(new Uri(imageSource, UriKind.RelativeOrAbsolute));
        }

        public static void SetSmallIcon(PaneItem paneItem, Image image)
        {
            paneItem.ImageSmall = image.Source;
        }

        /// <summary>
        /// Takes the collapse/expand button off the pane.
        /// </summary>
        public static void HideExpansion(NavigationPane navigationPane)
        {
            navigationPane.ExpandButtonVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Takes the button that chooses the panes shown off the pane.
        /// </summary>
        public static void HidePaneCustomization(NavigationPane navigationPane)
        {
            navigationPane.CustomizeButtonVisibility = Visibility.Collapsed;
        }
    }
}
