namespace CyriRen.Atlas6.ManagementStudio.Views.AdditionalProperties
{
    /// <summary>
    /// Selects the user groups of a service (UserGroups). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class SelectUserGroupsView
    {
        public SelectUserGroupsView()
        {
            InitializeComponent();
        }
    }
}
