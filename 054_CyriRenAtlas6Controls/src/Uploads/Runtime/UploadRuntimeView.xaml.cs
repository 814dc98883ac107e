/*
 * Code-behind for the upload runtime user control, which loads its XAML and is tagged with
 * ViewModelDataType naming UploadRuntimeViewModel.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Uploads.Runtime;

namespace CyriRen.Atlas6.Controls.Uploads.Runtime
{
    [ViewModelDataType(typeof(UploadRuntimeViewModel))]
    public partial class UploadRuntimeView : UserControl
    {
        public UploadRuntimeView()
        {
            InitializeComponent();
        }
    }
}
