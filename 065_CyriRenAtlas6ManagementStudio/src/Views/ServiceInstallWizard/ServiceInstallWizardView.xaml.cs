namespace CyriRen.Atlas6.ManagementStudio.Views.ServiceInstallWizard
{
    /// <summary>
    /// Installs a data service on a server (ServiceInstallWizardViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class ServiceInstallWizardView
    {
        public ServiceInstallWizardView()
        {
            InitializeComponent();
        }
    }
}
