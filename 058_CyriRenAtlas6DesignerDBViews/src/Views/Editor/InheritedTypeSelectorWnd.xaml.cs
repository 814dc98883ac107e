namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Picks one of the project's inherited types (InheritedTypeSelectorViewModel). DbConfigEditorWnd shows it modally through WindowsManager, which closes it with the
    /// dialog result the view model sends.
    /// </summary>
    public partial class InheritedTypeSelectorWnd
    {
        public InheritedTypeSelectorWnd()
        {
            InitializeComponent();
        }
    }
}
