namespace CyriRen.Atlas6.ManagementStudio.Views.AdditionalProperties
{
    /// <summary>
    /// Activates the management service's licence (EditSvcMgrActivationViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class EditSvcMgrActivationView
    {
        public EditSvcMgrActivationView()
        {
            InitializeComponent();
        }
    }
}
