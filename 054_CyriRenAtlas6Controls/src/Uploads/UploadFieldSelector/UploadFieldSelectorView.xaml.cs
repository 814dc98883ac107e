/*
 * Code-behind for the upload field selector user control, which loads its XAML and is tagged with
 * ViewModelDataType naming UploadFieldSelectorViewModel.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.Uploads.UploadFieldSelector;

namespace CyriRen.Atlas6.Controls.Uploads.UploadFieldSelector
{
    [ViewModelDataType(typeof(UploadFieldSelectorViewModel))]
    public partial class UploadFieldSelectorView : UserControl
    {
        public UploadFieldSelectorView()
        {
            InitializeComponent();
        }
    }
}
