using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Uploads.Inspectors
{
    /// <summary>
    /// Shown for UploadInspectorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Uploads.Inspectors.UploadInspectorViewModel))]
    public partial class UploadInspectorView : UserControl
    {
        public UploadInspectorView()
        {
            InitializeComponent();
        }
    }
}
