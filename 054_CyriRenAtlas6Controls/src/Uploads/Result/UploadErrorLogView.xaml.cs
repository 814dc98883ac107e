/*
 * Code-behind for the upload error log user control, which loads its XAML and is tagged with
 * UploadErrorLogViewModel.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.Uploads.Logs;

namespace CyriRen.Atlas6.Controls.Uploads.Result
{
    [ViewModelDataType(typeof(UploadErrorLogViewModel))]
    public partial class UploadErrorLogView : UserControl
    {
        public UploadErrorLogView()
        {
            InitializeComponent();
        }
    }
}
