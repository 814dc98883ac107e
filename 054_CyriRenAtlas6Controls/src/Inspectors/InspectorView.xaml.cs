using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Inspectors
{
    /// <summary>
    /// Shown for InspectorViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Inspectors.InspectorViewModel))]
    public partial class InspectorView : UserControl
    {
        public InspectorView()
        {
            InitializeComponent();
        }
    }
}
