/*
 * Places a popup below its target with the right edges aligned, installing the placement callback
 * when the popup initializes. The style and content properties are exposed for the XAML to bind.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace CyriRen.Atlas6.Controls.Common.Controls
{
    /// <summary>
    ///     Interaction logic for ToggleButtonPopup.xaml
    /// </summary>
    public partial class ToggleButtonPopup : UserControl
    {
        public ToggleButtonPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles a popup's initialization; sender is cast to Popup without a check, so this
        /// handler must only be attached to a Popup.
        /// </summary>
        private void OnPopupInitialized(object sender, EventArgs e)
        {
            ((Popup)sender).CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PopupPlacementCalback);

        }

        private CustomPopupPlacement[] PopupPlacementCalback(Size popupSize, Size targetSize, Point offset)
        {
            // The negative width difference lines up the right edges: a 150-wide popup on a
            // 40-wide target gives x -110, and y is the target height, so the popup sits just
            // below the target.
            var x = -(popupSize.Width - targetSize.Width);

            offset.Offset(x, targetSize.Height);

            return new [] {new CustomPopupPlacement(offset, PopupPrimaryAxis.None)};
        }

        /// <summary>
        /// Style for the button part; because of AffectsRender, a change to it triggers a
        /// re-render.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonStyleProperty =
            DependencyProperty.Register("ToggleButtonStyle", typeof (Style), typeof (ToggleButtonPopup),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Style ToggleButtonStyle
        {
            get { return (Style) GetValue(ToggleButtonStyleProperty); }
            set { SetValue(ToggleButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty PopupContentStyleProperty =
            DependencyProperty.Register("PopupContentStyle", typeof (Style), typeof (ToggleButtonPopup),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Style PopupContentStyle
        {
            get { return (Style) GetValue(PopupContentStyleProperty); }
            set { SetValue(PopupContentStyleProperty, value); }
        }

        /// <summary>
        /// Holds whatever the popup shows; it is null by default.
        /// </summary>
        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register("PopupContent", typeof(object), typeof(ToggleButtonPopup),
                new PropertyMetadata(null));

        public object PopupContent
        {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }
    }
}
