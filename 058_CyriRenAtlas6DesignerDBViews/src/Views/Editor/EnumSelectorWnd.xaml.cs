namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Picks one of the project's enums (EnumSelectorViewModel). DbConfigEditorWnd shows it modally through WindowsManager, which closes it with the
    /// dialog result the view model sends.
    /// </summary>
    public partial class EnumSelectorWnd
    {
        public EnumSelectorWnd()
        {
            InitializeComponent();
        }
    }
}
