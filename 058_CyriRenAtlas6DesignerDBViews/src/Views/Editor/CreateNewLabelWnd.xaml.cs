namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Adds a label to the project's labels file (CreateNewLabelViewModel). DbConfigEditorWnd shows it modally through WindowsManager, which closes it with the
    /// dialog result the view model sends.
    /// </summary>
    public partial class CreateNewLabelWnd
    {
        public CreateNewLabelWnd()
        {
            InitializeComponent();
        }
    }
}
