/*
 * Implements the IView that MainViewModel calls back into. The constructor hands the window to a
 * new view model, which also becomes the binding source. The view model then drives input locking,
 * the progress bar and the dialogs through the methods here. Each picker returns null when the
 * user cancels.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using CyriRen.Atlas6.Atlas5Upgrade;
using CyriRen.Atlas6.Atlas5Upgrade.MVM;

namespace CyriRen.Atlas6.Atlas5UpgradeApp
{
    /// <summary>
    /// The upgrade window: the view the upgrade's MainViewModel drives.
    /// </summary>
    public partial class MainWindow : Window, IView
    {
        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the named controls such as inputs, upgrade and
            // progress exist by the time the view model is given the window.
            DataContext = new MainViewModel(this);
        }

        public void SetViewState(bool isUpgrading)
        {
            inputs.IsEnabled = upgrade.IsEnabled = !isUpgrading;
        }

        public void SetProgress(int index, int count, bool hasError)
        {
            progress.Maximum = count;
            progress.Value = index;
            // The bar turns red once hasError is true: SetProgress(3, 10, true) shows 3 of 10 in
            // red, and a later call with false turns it green again.
            progress.Foreground = hasError ? Brushes.Red : Brushes.Green;
        }

        /// <summary>
        /// The window keeps no settings of its own.
        /// </summary>
        public void SaveSettings()
        {
        }

        public void ShowError(Exception exception)
        {
            MessageBox.Show(this, exception.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public MessageBoxResult ShowMessageBox(string message, string title = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None)
        {
            return MessageBox.Show(this, message, title, button, image);
        }

        public DirectoryInfo ShowDirectoryPicker(string initialPath)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = initialPath })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? new DirectoryInfo(dialog.SelectedPath) : null;
            }
        }

        public FileInfo ShowOpenFileDialog(string filter)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter };
            return dialog.ShowDialog(this) == true ? new FileInfo(dialog.FileName) : null;
        }
    }
}
