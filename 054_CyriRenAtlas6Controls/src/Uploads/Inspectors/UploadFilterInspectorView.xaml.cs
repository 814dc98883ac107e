using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Uploads.Inspectors
{
    /// <summary>
    /// Shown for UploadFilterInspectorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Uploads.Inspectors.UploadFilterInspectorViewModel))]
    public partial class UploadFilterInspectorView : UserControl
    {
        public UploadFilterInspectorView()
        {
            InitializeComponent();
        }
    }
}
