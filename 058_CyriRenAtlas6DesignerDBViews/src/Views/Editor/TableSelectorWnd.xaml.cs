namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Picks an entity (TableSelectorViewModel). DbConfigEditorWnd shows it modally through WindowsManager, which closes it with the
    /// dialog result the view model sends.
    /// </summary>
    public partial class TableSelectorWnd
    {
        public TableSelectorWnd()
        {
            InitializeComponent();
        }
    }
}
