namespace CyriRen.Atlas6.ManagementStudio.Views
{
    /// <summary>
    /// Adds services found by UDP discovery or typed in by address to the management service (AddServicesViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class AddServicesView
    {
        public AddServicesView()
        {
            InitializeComponent();
        }
    }
}
