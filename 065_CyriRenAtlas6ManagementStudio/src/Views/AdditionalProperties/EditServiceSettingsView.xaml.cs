namespace CyriRen.Atlas6.ManagementStudio.Views.AdditionalProperties
{
    /// <summary>
    /// Edits a data service's connection settings (EditServiceSettingsViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class EditServiceSettingsView
    {
        public EditServiceSettingsView()
        {
            InitializeComponent();
        }
    }
}
