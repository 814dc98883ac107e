/*
 * Code-behind for the field list part of the upload field selector, which only loads its XAML.
 */
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Uploads.UploadFieldSelector
{
    public partial class UploadFieldSelectorFieldsView : UserControl
    {
        public UploadFieldSelectorFieldsView()
        {
            InitializeComponent();
        }
    }
}
