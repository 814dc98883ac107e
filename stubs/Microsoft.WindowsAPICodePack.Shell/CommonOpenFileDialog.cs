// Stands in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog: a folder picker over
// Windows Forms' FolderBrowserDialog, a file picker over WPF's OpenFileDialog.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// Shows a folder or file picker by IsFolderPicker; Ok sets FileName, and any other close
    /// returns Cancel.
    /// </summary>
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }

            var fileDialog = new Microsoft.Win32.OpenFileDialog();
            if (fileDialog.ShowDialog() != true) return CommonFileDialogResult.Cancel;
            FileName = fileDialog.FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
