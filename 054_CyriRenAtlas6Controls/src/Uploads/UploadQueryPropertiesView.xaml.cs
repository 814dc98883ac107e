/*
 * Code-behind for the upload query properties user control, which loads its XAML and is tagged
 * with ViewModelDataType naming UploadQueryPropertiesViewModel.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard;

namespace CyriRen.Atlas6.Controls.Uploads
{
    [ViewModelDataType(typeof(UploadQueryPropertiesViewModel))]
    public partial class UploadQueryPropertiesView : UserControl
    {
        public UploadQueryPropertiesView()
        {
            InitializeComponent();
        }
    }
}
