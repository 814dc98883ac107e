/*
 * Code-behind for the new-upload options user control, which loads its XAML and is tagged with
 * ViewModelDataType naming NewUploadOptionsViewModel.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewOptions;

namespace CyriRen.Atlas6.Controls.Uploads.NewUploadOptions
{
    [ViewModelDataType(typeof(NewUploadOptionsViewModel))]
    public partial class NewUploadOptionsView : UserControl
    {
        public NewUploadOptionsView()
        {
            InitializeComponent();
        }
    }
}
