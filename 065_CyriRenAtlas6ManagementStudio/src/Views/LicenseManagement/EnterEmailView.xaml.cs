namespace CyriRen.Atlas6.ManagementStudio.Views.LicenseManagement
{
    /// <summary>
    /// Asks for the e-mail address a licence activation needs (EnterEmailViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class EnterEmailView
    {
        public EnterEmailView()
        {
            InitializeComponent();
        }
    }
}
