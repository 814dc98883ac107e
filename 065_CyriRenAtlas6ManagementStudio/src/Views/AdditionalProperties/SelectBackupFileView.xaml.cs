namespace CyriRen.Atlas6.ManagementStudio.Views.AdditionalProperties
{
    /// <summary>
    /// Selects a configuration backup to restore (SelectBackupFileViewModel). ServerManagerTreeView shows it in a dialog window.
    /// </summary>
    public partial class SelectBackupFileView
    {
        public SelectBackupFileView()
        {
            InitializeComponent();
        }
    }
}
