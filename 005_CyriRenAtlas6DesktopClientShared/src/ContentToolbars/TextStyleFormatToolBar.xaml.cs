/*
 * Code-behind for a text style toolbar. It places its popup directly below the popup's target and
 * exposes a bindable flag that defaults to true. It also offers the installed system font names,
 * sorted alphabetically, for binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CyriRen.Atlas6.DesktopClient.Shared.ContentToolbars
{
    public partial class TextStyleFormatToolBar : UserControl
    {
        public TextStyleFormatToolBar()
        {
            InitializeComponent();
        }

        private void OnPopupInitialized(object sender, EventArgs e)
        {
            Popup popup = (Popup)sender;
            popup.CustomPopupPlacementCallback = (Size size, Size targetSize, Point offset) =>
            {
                // Moving the offset down by the target's height puts the popup's top-left corner
                // at the target's bottom edge. PopupPrimaryAxis.None sets no preferred axis if WPF
                // must move the popup to keep it on screen.
                offset.Offset(0, targetSize.Height);
                CustomPopupPlacement[] placements = new CustomPopupPlacement[1];
                placements[0] = new CustomPopupPlacement(offset, PopupPrimaryAxis.None);
                return placements;
            };
        }

        public static readonly DependencyProperty IsSupportVerticalAlignmentProperty =
           DependencyProperty.Register("IsSupportVerticalAlignment", typeof(bool), typeof(TextStyleFormatToolBar), new PropertyMetadata(true));
        public bool IsSupportVerticalAlignment
        {
            get { return (bool)GetValue(IsSupportVerticalAlignmentProperty); }
            set { SetValue(IsSupportVerticalAlignmentProperty, value); }
        }

        public static IEnumerable<string> FontNames
        {
            // The list is rebuilt on every read, so fonts installed later appear the next time it
            // is read.
            get { return Fonts.SystemFontFamilies.Select(c => c.ToString()).OrderBy(name => name); }
        }
    }
}
