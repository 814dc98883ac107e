/*
 * Edits the local, shared and log folders and the data source file of a data connection. Each
 * browse button opens a Windows Forms folder or file dialog that starts from the current value. A
 * confirmed choice is written both to the matching text box and to the view model. Nothing happens
 * until DataConnection has been set. Any exception during browsing is shown in a message box.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using CyriRen.Atlas40.AtlasClientServiceApp.ViewModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace CyriRen.Atlas40.AtlasClientServiceApp.UserControls
{
    /// <summary>
    /// Interaction logic for PathConfiguration.xaml
    /// </summary>
    public partial class PathConfiguration : UserControl
    {
        #region Public members
        public PathConfiguration()
        {
            InitializeComponent();
        }
        /// <summary>
        /// This is write-only, and each assignment reapplies the editable or read-only state of
        /// every path field.
        /// </summary>
        public bool ReadOnly { set { UIUpdate(value); } }

        /// <summary>
        /// When state is true, the path text boxes become read-only, the logging checkbox is
        /// disabled and the browse buttons are hidden. When it is false, all of these are restored.
        /// </summary>
        private void UIUpdate(bool state)
        {
            txtSharedPath.IsReadOnly = txtLogPath.IsReadOnly = txtLocalPath.IsReadOnly = state;
            chkLogging.IsEnabled = !state;
            cmdBrowseLocalPath.Visibility = cmdBrowseLocalPath.Visibility = cmdBrowseSharedPath.Visibility = cmdBrowseLogPath.Visibility =  cmdBrowseDataSource.Visibility = state ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// One handler serves three buttons, and the sender decides which prompt and starting path
        /// are used. Any other sender returns without opening a dialog.
        /// </summary>
        private void Event_BrowsePath(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_dataConnection != null)
                {
                    string description;
                    var path = string.Empty;
                    if (sender.Equals(cmdBrowseLocalPath))
                    {
                        description = STR_SELECT_LOCAL_QUERY_PATH;
                        path = _dataConnection.LocalCustomPath;
                    }
                    else if (sender.Equals(cmdBrowseSharedPath))
                    {
                        description = STR_SELECT_SHARED_QUERY_PATH;
                        path = _dataConnection.SharedPath;

                    }
                    else if (sender.Equals(cmdBrowseLogPath))
                    {
                        description = SELECT_LOGGING_PATH;
                        path = _dataConnection.LogPath;
                        // LogPath holds a file path, not a folder. For example,
                        // "C:\Logs\app_trace.svclog" opens the dialog at "C:\Logs".
                        if (Path.HasExtension(path))
                        {
                            path = Path.GetDirectoryName(path);
                        }

                    }
                    else
                    {
                        return;
                    }

                    string resultPath;
                    if (BrowsePath(description, path, out resultPath))
                    {
                        // The sender is checked again here to decide which property and text box
                        // receive the folder the user chose.
                        if (sender == cmdBrowseLocalPath)
                        {
                            txtLocalPath.Text = _dataConnection.LocalCustomPath = resultPath;
                        }
                        else if (sender == cmdBrowseSharedPath)
                        {
                            txtSharedPath.Text = _dataConnection.SharedPath = resultPath;
                        }
                        else if (sender == cmdBrowseLogPath)
                        {
                            // The fixed trace file name is appended to the chosen folder. For
                            // example, picking "D:\Trace" stores "D:\Trace\app_trace.svclog".
                            txtLogPath.Text = _dataConnection.LogPath = Path.Combine(resultPath, STR_CLIENT_TRACELOG_FILENAME);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(string.Format("Error browsing for path.\n\r{0}", exception.Message), ((Window)Parent).Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Returns true and sets resultPath to the selected folder only when the dialog ends with
        /// OK. In every other case it returns false and resultPath is null.
        /// </summary>
        private static bool BrowsePath(string description, string path, out string resultPath)
        {
            var dialog = new FolderBrowserDialog
            {
                Description = description,
                RootFolder = Environment.SpecialFolder.Desktop
            };
            // A folder is preselected only if it still exists. Otherwise the dialog opens at its
            // Desktop root.
            if (!string.IsNullOrEmpty(path))
            {
                var pathInfo = new DirectoryInfo(path);

                if (pathInfo.Exists)
                {
                    dialog.SelectedPath = path;
                }
            }

            var result = dialog.ShowDialog();

            resultPath = null;

            var success = false;
            if (result.Equals(DialogResult.OK))
            {
                resultPath = dialog.SelectedPath;
                success = true;
            }
            return success;
        }

        public AtlasDataConnectionViewModel DataConnection
        {
            get { return _dataConnection; }
            set
            {
                _dataConnection = value;
            }
        }

        /// <summary>
        /// The only sender handled is the data source button, which offers the data source
        /// extension filter and an all-files filter. Any other sender returns at once.
        /// </summary>
        private void Event_BrowseFile(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_dataConnection != null)
                {
                    string description;
                    var path = string.Empty;
                    var filter = string.Empty;
                    if (sender.Equals(cmdBrowseDataSource))
                    {
                        description = SELECT_DATASOURCE;
                        // The dialog starts in the folder of the current data source only when
                        // that value is non-empty and its folder exists. Otherwise the dialog's
                        // default starting folder is used.
                        if (!_dataConnection.DataSource.Length.Equals(0) && Directory.Exists(Path.GetDirectoryName(_dataConnection.DataSource)))
                        {
                            path = Path.GetDirectoryName(_dataConnection.DataSource);
                        }
                        filter = "Atlas Data Source files (*.AtlasDataSources)|*.AtlasDataSources|All Files (*.*)|*.*";
                    }
                    else
                    {
                        return;
                    }

                    var resultPath = BrowseFile(description, path, filter);
                    // BrowseFile returns an empty string when the dialog is cancelled, and that
                    // leaves the current data source unchanged.
                    if (!resultPath.Length.Equals(0) && sender.Equals(cmdBrowseDataSource))
                    {
                        txtDataSource.Text = _dataConnection.DataSource = resultPath;
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(string.Format("Error browsing for file.\n\r{0}", exception.Message), ((Window)Parent).Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Returns the chosen file's full path when the dialog ends with OK, and an empty string
        /// otherwise.
        /// </summary>
        private static string BrowseFile(string description, string path, string filter)
        {
            var resultPath = string.Empty;
            var dialog = new OpenFileDialog
            {
                Title = description,
                InitialDirectory = path,
                Filter = filter
            };

  
            var result = dialog.ShowDialog();
            if (result.Equals(DialogResult.OK))
            {
                resultPath = dialog.FileName;
            }
            return resultPath;
        }




        #endregion
        #region Private members
        private const string STR_SELECT_LOCAL_QUERY_PATH = "Select Path for local query";
        private const string STR_SELECT_SHARED_QUERY_PATH = "Select Path for shared query";
        private const string SELECT_LOGGING_PATH = "Select Path for logging";
        private const string SELECT_DATASOURCE = "Select Data Source";

        /// <summary>
        /// This file name is combined with the folder picked for logging to build LogPath.
        /// </summary>
        private const string STR_CLIENT_TRACELOG_FILENAME = "app_trace.svclog";

        private AtlasDataConnectionViewModel _dataConnection;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

    } internal class Common
    {
    }
}
