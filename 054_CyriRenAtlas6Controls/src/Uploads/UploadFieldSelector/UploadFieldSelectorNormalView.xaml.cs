/*
 * Code-behind for the normal mode of the upload field selector, which loads its XAML and handles
 * the opening of a properties popup.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CyriRen.Atlas6.Controls.Uploads.UploadFieldSelector
{
    public partial class UploadFieldSelectorNormalView : UserControl
    {
        public UploadFieldSelectorNormalView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each time the popup opens, a handler is attached that marks MouseDown as handled, so
        /// ordinary handlers further along the event's route do not receive clicks made inside the
        /// popup.
        /// </summary>
        void OnPropertiesPopupOpened(object sender, EventArgs e)
        {
            Popup popup = (Popup)sender;
            popup.MouseDown += (object s, MouseButtonEventArgs ee) =>
            {
                ee.Handled = true;
            };
        }

    }
}
