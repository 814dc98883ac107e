using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.ManageWorkspaces
{
    /// <summary>
    /// Shown for ManageWorkspacesViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.ManageWorkspaces.ManageWorkspacesViewModel))]
    public partial class ManageWorkspacesView : UserControl
    {
        public ManageWorkspacesView()
        {
            InitializeComponent();
        }
    }
}
