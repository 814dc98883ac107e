namespace CyriRen.Atlas6.ManagementStudio.Views.AdditionalProperties
{
    /// <summary>
    /// Edits a user group's users and permissions (UserGroupViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class EditUserGroupPermissionsView
    {
        public EditUserGroupPermissionsView()
        {
            InitializeComponent();
        }
    }
}
