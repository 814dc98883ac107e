/*
 * Settings holder for a folder selection dialog: a description, the selected path and whether a
 * new-folder button is shown.
 */
namespace CyriRen.Atlas6.ManagementStudio.Shared
{
    /// <summary>
    /// フォルダ選択ダイアログAPIのパラメータ用クラス
    /// </summary>
    public class FolderBrowserDialogSettings
    {
        /// <summary>
        /// description
        /// </summary>
        public string Description { get; set; }

        public string SelectedPath { get; set; }

        /// <summary>
        /// ShowNewFolderButton
        /// </summary>
        public bool ShowNewFolderButton { get; set; }

        /// <summary>
        /// Leaves every value at its default: null strings and false.
        /// </summary>
        public FolderBrowserDialogSettings()
        {

        }
    }
}
