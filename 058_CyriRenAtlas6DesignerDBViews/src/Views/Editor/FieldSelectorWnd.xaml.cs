namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Picks one field of an entity (FieldSelectorViewModel). DbConfigEditorWnd shows it modally through WindowsManager, which closes it with the
    /// dialog result the view model sends.
    /// </summary>
    public partial class FieldSelectorWnd
    {
        public FieldSelectorWnd()
        {
            InitializeComponent();
        }
    }
}
