namespace CyriRen.Atlas6.ManagementStudio.Views
{
    /// <summary>
    /// Edits licensed users' e-mail addresses (EditUsersEmailViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class EditUsersEmailView
    {
        public EditUsersEmailView()
        {
            InitializeComponent();
        }
    }
}
