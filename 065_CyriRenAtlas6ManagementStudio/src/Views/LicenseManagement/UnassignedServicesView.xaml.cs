namespace CyriRen.Atlas6.ManagementStudio.Views.LicenseManagement
{
    /// <summary>
    /// Selects the services a server licence key goes to (UnassignedServicesViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class UnassignedServicesView
    {
        public UnassignedServicesView()
        {
            InitializeComponent();
        }
    }
}
