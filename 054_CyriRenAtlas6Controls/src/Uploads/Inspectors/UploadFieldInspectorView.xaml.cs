/*
 * Code-behind for the upload field inspector user control, which loads its XAML and is tagged with
 * ViewModelDataType naming UploadFieldInspectorViewModel.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.Uploads.Inspectors;

namespace CyriRen.Atlas6.Controls.Uploads.Inspectors
{
    [ViewModelDataType(typeof(UploadFieldInspectorViewModel))]
    public partial class UploadFieldInspectorView : UserControl
    {
        public UploadFieldInspectorView()
        {
            InitializeComponent();
        }
    }
}
