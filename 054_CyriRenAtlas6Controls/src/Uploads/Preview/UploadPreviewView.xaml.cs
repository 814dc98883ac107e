/*
 * Code-behind for the upload preview user control, which loads its XAML and is tagged with
 * UploadPreviewViewModel.
 */
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Uploads.Preview
{
    [ViewModelDataType(typeof(MVM.Uploads.Preview.UploadPreviewViewModel))]
    public partial class UploadPreviewView : UserControl
    {
        public UploadPreviewView()
        {
            InitializeComponent();
        }
    }
}
