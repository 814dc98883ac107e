namespace CyriRen.Atlas6.ManagementStudio.Views.SvcMgrConfigWizard
{
    /// <summary>
    /// Sets up the studio's connection to a management service (SvcMgrConfigWizardViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class SvcMgrConfigWizardView
    {
        public SvcMgrConfigWizardView()
        {
            InitializeComponent();
        }
    }
}
