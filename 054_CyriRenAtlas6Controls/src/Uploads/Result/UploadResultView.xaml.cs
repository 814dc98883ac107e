/*
 * Code-behind for the upload result user control, which loads its XAML and is tagged with
 * ViewModelDataType naming UploadResultViewModel.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.Uploads.Result;

namespace CyriRen.Atlas6.Controls.Uploads.Result
{
    [ViewModelDataType(typeof(UploadResultViewModel))]
    public partial class UploadResultView : UserControl
    {
        public UploadResultView()
        {
            InitializeComponent();
        }
    }
}
