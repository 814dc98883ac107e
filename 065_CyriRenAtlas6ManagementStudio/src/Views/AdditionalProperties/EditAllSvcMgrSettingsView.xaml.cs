namespace CyriRen.Atlas6.ManagementStudio.Views.AdditionalProperties
{
    /// <summary>
    /// Edits the management service's settings (EditAllSvcMgrSettingsViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class EditAllSvcMgrSettingsView
    {
        public EditAllSvcMgrSettingsView()
        {
            InitializeComponent();
        }
    }
}
