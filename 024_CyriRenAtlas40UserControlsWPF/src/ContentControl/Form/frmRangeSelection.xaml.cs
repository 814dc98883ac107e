using System.Windows;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Picks a reference (a named range or cell of the document) from the host's reference list;
    /// the text can also be typed.
    /// </summary>
    public partial class frmRangeSelection : frmBase
    {
        public frmRangeSelection(AtlasUserControlBase host, NameValueNodeClass refList, string currentText)
            : base(host)
        {
            InitializeComponent();
            trvReferences.ItemsSource = refList.Children;
            txtRange.Text = currentText;
            SelectedRange = string.Empty;
            Location();
        }

        /// <summary>
        /// The chosen reference, empty when the dialog was cancelled.
        /// </summary>
        public string SelectedRange { get; private set; }

        private void trvReferences_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var node = e.NewValue as NameValueNodeClass;
            if (node != null && node.IsSelectable)
            {
                txtRange.Text = node.Value;
            }
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            SelectedRange = txtRange.Text ?? string.Empty;
            DialogResult = true;
        }
    }
}
