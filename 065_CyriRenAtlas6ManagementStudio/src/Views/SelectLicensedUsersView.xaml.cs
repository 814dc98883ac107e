namespace CyriRen.Atlas6.ManagementStudio.Views
{
    /// <summary>
    /// Selects users who hold a licence (SelectLicensedUsersViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class SelectLicensedUsersView
    {
        public SelectLicensedUsersView()
        {
            InitializeComponent();
        }
    }
}
