namespace CyriRen.Atlas6.ManagementStudio.Views.AdditionalProperties
{
    /// <summary>
    /// Backs up or restores the management service's configuration (ServerConfigArchiverViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class ServerConfigArchiverView
    {
        public ServerConfigArchiverView()
        {
            InitializeComponent();
        }
    }
}
