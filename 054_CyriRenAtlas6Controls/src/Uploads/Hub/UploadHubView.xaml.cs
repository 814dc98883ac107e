/*
 * Code-behind for the upload hub user control, which only loads its XAML and is tagged with
 * ViewModelDataType naming UploadHubViewModel.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.Uploads.Hub;

namespace CyriRen.Atlas6.Controls.Uploads.Hub
{
    [ViewModelDataType(typeof(UploadHubViewModel))]
    public partial class UploadHubView : UserControl
    {
        public UploadHubView()
        {
            InitializeComponent();
        }
    }
}
