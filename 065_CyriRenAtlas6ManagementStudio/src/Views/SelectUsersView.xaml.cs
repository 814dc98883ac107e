namespace CyriRen.Atlas6.ManagementStudio.Views
{
    /// <summary>
    /// Selects Active Directory users (SelectUsersViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class SelectUsersView
    {
        public SelectUsersView()
        {
            InitializeComponent();
        }
    }
}
