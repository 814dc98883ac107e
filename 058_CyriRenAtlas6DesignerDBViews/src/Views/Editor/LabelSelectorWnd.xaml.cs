namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Picks a label from the project's labels file (LabelSelectorViewModel). DbConfigEditorWnd shows it modally through WindowsManager, which closes it with the
    /// dialog result the view model sends.
    /// </summary>
    public partial class LabelSelectorWnd
    {
        public LabelSelectorWnd()
        {
            InitializeComponent();
        }
    }
}
