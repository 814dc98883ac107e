namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Picks several fields of an entity (FieldSelectorViewModel in multi-select mode). DbConfigEditorWnd shows it modally through WindowsManager, which closes it with the
    /// dialog result the view model sends.
    /// </summary>
    public partial class MultiFieldSelectorWnd
    {
        public MultiFieldSelectorWnd()
        {
            InitializeComponent();
        }
    }
}
