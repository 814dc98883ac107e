/*
 * Code-behind for the new-upload container user control, which does nothing beyond loading its
 * XAML and is tagged with ViewModelDataType naming NewUploadContainerViewModel.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonClient.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewOptions;

namespace CyriRen.Atlas6.Controls.Uploads.NewOptions
{
    [ViewModelDataType(typeof(NewUploadContainerViewModel))]
    public partial class NewUploadContainerView : UserControl
    {
        public NewUploadContainerView()
        {
            InitializeComponent();
        }
    }
}
