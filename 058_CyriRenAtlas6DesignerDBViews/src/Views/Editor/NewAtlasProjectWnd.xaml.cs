namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Creates an Atlas project from an LLBLGen project (NewAtlasProjectViewModel); the wizard
    /// shows it modally through WindowsManager, which closes it when the view model sends
    /// DIALOG_CLOSE.
    /// </summary>
    public partial class NewAtlasProjectWnd
    {
        public NewAtlasProjectWnd()
        {
            InitializeComponent();
        }
    }
}
