/*
 * A WPF control for managing the connection configurations held by a client view model. Users can
 * create, rename, duplicate, delete, import, export, save or cancel configurations, and can pick
 * folder paths for the active one. The AtlasClientViewModel setter has to run first, because it
 * sets the DataContext and prepares the default collection view of the configurations, grouped
 * into shared and local and filtered to enabled entries. The handlers work on the view model's
 * active configuration and then refresh that same default view, so grouping and filtering are
 * applied again. Most handlers catch failures and pass them to LogException, which shows them as
 * error dialogs through the client view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasClientServiceApp.ViewModel;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.Client;

namespace CyriRen.Atlas40.AtlasClientServiceApp.UserControls {
    /// <summary>
    /// Interaction logic for ConnectionConfiguration.xaml
    /// </summary>
    public partial class ConnectionConfiguration : UserControl {
        /// <summary>
        /// Backing field for AtlasClientViewModel. It stays null until the setter runs, so
        /// ConnectionViewModel returns null and the handlers that check it do nothing.
        /// </summary>
        private AtlasClientViewModel _atlasClientViewModel;

        /// <summary>
        /// Caption for the message boxes shown by the create, duplicate and import handlers.
        /// </summary>
        private const string _strTitle = "Atlas 4.0"; //title

        #region Constants

        /// <summary>
        /// {0} is the handler name and {1} the exception message, for example "Exception in
        /// Event_DeleteConfig: &lt;message&gt;".
        /// </summary>
        private const string STR_EXCEPTION_MESSAGE = "Exception in {0}: {1}";

        /// <summary>
        /// File dialog filter in "description|pattern" form, so the export and import dialogs list
        /// only files ending in .AtlasConfig.
        /// </summary>
        private const string STR_CONNECTION_CONFIG_FILTER = "AtlasIndex Files (*.AtlasConfig) |*.AtlasConfig";
        private const string STR_SELECT_LOCAL_QUERY_PATH = "Select Path for local query";
        private const string STR_SELECT_SHARED_QUERY_PATH = "Select Path for shared query";
        private const string SELECT_LOGGING_PATH = "Select Path for logging";

        /// <summary>
        /// Shown when AddConnectionConfig or DuplicateConnectionConfig returns null, which the
        /// handlers treat as a name that is already taken.
        /// </summary>
        private const string STR_CONFIG_NAME_EXISTS = "The configuration name '{0}' already exists.";
        private const string STR_IMPORT_CONFIG_FAILED = "Failed to import configuration: {0}";
        private const string STR_SAVE_CONFIG_FAILED = "Failed to save config: {0}";

        /// <summary>
        /// Appended to the folder chosen for logging, so LogPath holds a file path rather than a
        /// folder.
        /// </summary>
        private const string STR_CLIENT_TRACELOG_FILENAME = "app_trace.svclog"; 

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectionConfiguration() {
            InitializeComponent();
        }

        /// <summary>
        /// Get the connection configuration view model of the client view model
        /// </summary>
        public ConnectionConfigViewModel ConnectionViewModel {
            get {
                // Returning null here lets every handler test ConnectionViewModel before it
                // touches the configuration list.
                if (AtlasClientViewModel == null)
                    return null;

                return AtlasClientViewModel.ConnectionConfigViewModel;
            }
        }

        /// <summary>
        /// Get the client view associated with this control
        /// </summary>
        public IAtlasClientView AtlasClientView {
            // Reads through AtlasClientViewModel without a null check, so it depends on the view
            // model having been set.
            get { return AtlasClientViewModel.AtlasClientView; }
        }

        /// <summary>
        /// Get or set the client view model shown by this control
        /// </summary>
        public AtlasClientViewModel AtlasClientViewModel {
            get {
                return _atlasClientViewModel;
            }
            // Sets DataContext first, then configures the default view of the configuration
            // collection. GetDefaultView returns the same view object for the same collection, so
            // RefreshConfigCollectionView later gets and refreshes the view configured here.
            set {
                // Set the view model
                _atlasClientViewModel = value;

                // Set this control's data context to the model
                DataContext = AtlasClientViewModel;

                // Set the list of configurations
                ICollectionView _configVw = CollectionViewSource.GetDefaultView(this.ConnectionViewModel.ConnectionConfigurations);
                if (_configVw.CanGroup == true) {
                    // Groups entries by IsShared, and BooleanSharedConverter turns false into
                    // "Local configurations" and true into "Shared configurations" as the two
                    // group headers.
                    _configVw.GroupDescriptions.Add(new PropertyGroupDescription("IsShared", new BooleanSharedConverter()));
                }
                if (_configVw.CanFilter == true) {
                    // Hides entries whose IsEnabled is not true. The predicate runs again when the
                    // view is refreshed, so a change to IsEnabled on an existing item shows only
                    // after a refresh.
                    _configVw.Filter = item => (((AtlasConnectionViewModel)item).IsEnabled == true);
                }
                // The list is bound to the view rather than the raw collection, so the grouping
                // and filter apply to what is shown.
                lstConnectionConfigs.ItemsSource = _configVw;
            }
        }

        #region UI events

        /// <summary>
        /// Opens the button's context menu beside it on click. If the button has no context menu,
        /// nothing happens.
        /// </summary>
        private void Event_ManageConfigs(object sender, RoutedEventArgs e) {
            try {
                if (cmdManageConfig.ContextMenu != null) {
                    cmdManageConfig.ContextMenu.PlacementTarget = cmdManageConfig;
                    cmdManageConfig.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;

                    // Also sets the attached placement on the button itself, matching the
                    // placement given to the menu.
                    ContextMenuService.SetPlacement(cmdManageConfig, System.Windows.Controls.Primitives.PlacementMode.Right);
                    cmdManageConfig.ContextMenu.IsOpen = true;
                }
            } catch (Exception exception) {
                LogException("Event_ManageConfigs", exception);
            }
        }

        /// <summary>
        /// Saves all settings under a wait cursor, then commits pending edits on the active
        /// configuration with EndEdit, then asks the client view to prompt for a restart. On
        /// failure the error is reported twice: once by LogException and once with the save-failure
        /// text. The finally block restores the cursor on both paths.
        /// </summary>
        private void Event_SaveConfig(object sender, RoutedEventArgs e) {
            if (AtlasClientViewModel != null) {
                Cursor _OldCursor = this.Cursor;
                try {
                    this.Cursor = Cursors.Wait;
                    AtlasClientViewModel.SaveSettings();
                    if (ConnectionViewModel.ActiveConnectionConfig != null) {
                        ConnectionViewModel.ActiveConnectionConfig.EndEdit();
                    }
                    if (AtlasClientView != null) {
                        AtlasClientView.PromptRestart();
                    }
                } catch (Exception exception) {
                    LogException("Event_SaveConfig", exception);
                    if (AtlasClientView != null) {
                        AtlasClientView.NotifyMessage(string.Format(STR_SAVE_CONFIG_FAILED, exception.Message), AtlasCommon.UserInterface.NotificationType.Error, AtlasCommon.UserInterface.NotificationMessageType.Dialog, exception);
                    }
                } finally {
                    this.Cursor = _OldCursor;
                }
            }
        }

        /// <summary>
        /// Rolls back uncommitted edits on the active configuration through CancelEdit. Unlike the
        /// other handlers, it has no exception handling.
        /// </summary>
        private void Event_Cancel(object sender, RoutedEventArgs e) {
            if ((ConnectionViewModel != null) && (ConnectionViewModel.ActiveConnectionConfig != null)) {
                ConnectionViewModel.ActiveConnectionConfig.CancelEdit();
            }
        }

        /// <summary>
        /// One handler serves three browse buttons. The sender decides the dialog description and
        /// which property to read and later write, and a sender that matches no button returns
        /// without doing anything.
        /// </summary>
        private void Event_BrowsePath(object sender, RoutedEventArgs e) {
            try {
                if (ConnectionViewModel != null) {
                    if ((ConnectionViewModel != null) && (ConnectionViewModel.ActiveConnectionConfig != null)) {
                        string _Description;
                        string _Path;

                        if (sender == cmdBrowseLocalPath) {
                            _Description = STR_SELECT_LOCAL_QUERY_PATH;
                            _Path = ConnectionViewModel.ActiveConnectionConfig.LocalCustomPath;
                        } else if (sender == cmdBrowseSharedPath) {
                            _Description = STR_SELECT_SHARED_QUERY_PATH;
                            _Path = ConnectionViewModel.ActiveConnectionConfig.SharedPath;
                        } else if (sender == cmdBrowseLogPath) {
                            _Description = SELECT_LOGGING_PATH;
                            _Path = ConnectionViewModel.ActiveConnectionConfig.LogPath;
                            // LogPath stores a file, so its folder is used as the starting point.
                            // For example, "C:\Logs\app_trace.svclog" has an extension and becomes
                            // "C:\Logs".
                            if (System.IO.Path.HasExtension(_Path)) {
                                _Path = System.IO.Path.GetDirectoryName(_Path);
                            }
                        } else {
                            return;
                        }

                        string _NewPath;
                        // Only an OK result writes back. A logging folder of "D:\Trace" becomes
                        // "D:\Trace\app_trace.svclog".
                        if (BrowsePath(_Description, _Path, out _NewPath)) {
                            if (sender == cmdBrowseLocalPath) {
                                ConnectionViewModel.ActiveConnectionConfig.LocalCustomPath = _NewPath;
                            } else if (sender == cmdBrowseSharedPath) {
                                ConnectionViewModel.ActiveConnectionConfig.SharedPath = _NewPath;
                            } else if (sender == cmdBrowseLogPath) {
                                ConnectionViewModel.ActiveConnectionConfig.LogPath = System.IO.Path.Combine(_NewPath, STR_CLIENT_TRACELOG_FILENAME);
                            }
                        }
                    }
                }
            } catch (Exception exception) {
                LogException("Event_BrowsePath", exception);
            }
        }

        /// <summary>
        /// Asks for a name with the old-name fields hidden. An empty name or a cancelled dialog
        /// changes nothing.
        /// </summary>
        private void Event_CreateConfig(object sender, RoutedEventArgs e) {
            try {
                if (ConnectionViewModel != null) {
                    TextBoxInputInterface _InputDlg = new TextBoxInputInterface();
                    _InputDlg.txtBoxOldName.Visibility = Visibility.Collapsed;
                    _InputDlg.txtOldName.Visibility = Visibility.Collapsed;
                    _InputDlg.Owner = AtlasClientView as Window;
                    _InputDlg.ShowDialog();

                    if (_InputDlg.DialogResult == true && !_InputDlg.txtBoxNewName.Text.Equals("")) {
                        string _StrName = _InputDlg.txtBoxNewName.Text;

                        // A null result means no configuration was added, which is reported to the
                        // user as a name clash.
                        if (ConnectionViewModel.AddConnectionConfig(_StrName) == null) {
                            MessageBox.Show(String.Format(STR_CONFIG_NAME_EXISTS, _StrName), _strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        // Runs after a clash as well, so the view reflects the collection in
                        // either case.
                        RefreshConfigCollectionView();
                    }
                }
            } catch (Exception exception) {
                LogException("Event_CreateConfig", exception);
            }
        }

        /// <summary>
        /// Passes the active configuration, possibly null, to the view model for deletion, then
        /// refreshes so the list no longer shows it.
        /// </summary>
        private void Event_DeleteConfig(object sender, RoutedEventArgs e) {
            try {
                if (ConnectionViewModel != null) {
                    ConnectionViewModel.DeleteConnectionConfig(ConnectionViewModel.ActiveConnectionConfig);
                    RefreshConfigCollectionView();
                }
            } catch (Exception exception) {
                LogException("Event_DeleteConfig", exception);
            }
        }

        /// <summary>
        /// Shows the current title as the old name and assigns a non-empty new name directly to
        /// Title. The refresh is needed so grouping and filtering reflect the renamed entry.
        /// </summary>
        private void Event_RenameConfig(object sender, EventArgs e) {
            try {
                if ((ConnectionViewModel != null) && (ConnectionViewModel.ActiveConnectionConfig != null)) {
                    TextBoxInputInterface _InputDlg = new TextBoxInputInterface();
                    _InputDlg.txtBoxOldName.Text = ConnectionViewModel.ActiveConnectionConfig.Title;
                    _InputDlg.Owner = AtlasClientView as Window;
                    _InputDlg.ShowDialog();

                    if (_InputDlg.DialogResult == true && !_InputDlg.txtBoxNewName.Text.Equals("")) {
                        ConnectionViewModel.ActiveConnectionConfig.Title = _InputDlg.txtBoxNewName.Text;
                        RefreshConfigCollectionView();
                    }
                }
            } catch (Exception exception) {
                LogException("Event_RenameConfig", exception);
            }
        }

        /// <summary>
        /// Copies the active configuration under the name typed in the dialog. As with create, a
        /// null result from the view model is reported as an existing name.
        /// </summary>
        private void Event_DuplicateConfig(object sender, RoutedEventArgs e) {
            try {
                if ((ConnectionViewModel != null) && (ConnectionViewModel.ActiveConnectionConfig != null)) {
                    TextBoxInputInterface _InputDlg = new TextBoxInputInterface();
                    _InputDlg.txtBoxOldName.Text = ConnectionViewModel.ActiveConnectionConfig.Title;
                    _InputDlg.Owner = AtlasClientView as Window;
                    _InputDlg.ShowDialog();

                    if (_InputDlg.DialogResult == true) {
                        string _StrName = _InputDlg.txtBoxNewName.Text;
                        if (ConnectionViewModel.DuplicateConnectionConfig(_StrName, ConnectionViewModel.ActiveConnectionConfig) == null) {
                            MessageBox.Show(String.Format(STR_CONFIG_NAME_EXISTS, _StrName), _strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        RefreshConfigCollectionView();
                    }
                }
            } catch (Exception exception) {
                LogException("Event_DuplicateConfig", exception);
            }
        }

        /// <summary>
        /// Writes only the configurations returned for ConnectionConfigType.Local into the chosen
        /// file, then commits pending edits on the active configuration.
        /// </summary>
        private void Event_ExportAllConfig(object sender, RoutedEventArgs e) {
            try {
                if (ConnectionViewModel != null) {
                    System.Windows.Forms.SaveFileDialog _eDialog = new System.Windows.Forms.SaveFileDialog();
                    _eDialog.Filter = STR_CONNECTION_CONFIG_FILTER;

                    // Requires both an OK result and a non-empty file name before exporting.
                    if (_eDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && _eDialog.FileName.Length > 0) {
                        ConnectionViewModel.ExportConfig(_eDialog.FileName, ConnectionViewModel.GetConnectionConfigurations(ConnectionConfigViewModel.ConnectionConfigType.Local));
                        if (ConnectionViewModel.ActiveConnectionConfig != null) {
                            ConnectionViewModel.ActiveConnectionConfig.EndEdit();
                        }
                    }
                }
            } catch (Exception exception) {
                LogException("Event_ExportAllConfig", exception);
            }
        }

        /// <summary>
        /// Exports just the active configuration, then commits its pending edits.
        /// </summary>
        private void Event_ExportConfig(object sender, RoutedEventArgs e) {
            try {
                if ((ConnectionViewModel != null) && (ConnectionViewModel.ActiveConnectionConfig != null)) {
                    System.Windows.Forms.SaveFileDialog _eDialog = new System.Windows.Forms.SaveFileDialog();
                    _eDialog.Filter = STR_CONNECTION_CONFIG_FILTER;

                    if (_eDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && _eDialog.FileName.Length > 0) {
                        ConnectionViewModel.ExportConfig(_eDialog.FileName, ConnectionViewModel.ActiveConnectionConfig);
                        ConnectionViewModel.ActiveConnectionConfig.EndEdit();
                    }
                }
            } catch (Exception exception) {
                LogException("Event_ExportConfig", exception);
            }
        }

        /// <summary>
        /// Reads configurations from a chosen file and merges them into the view model.
        /// </summary>
        private void Event_ImportConfig(object sender, RoutedEventArgs e) {
            try {
                if (ConnectionViewModel != null) {
                    System.Windows.Forms.OpenFileDialog _eDialog = new System.Windows.Forms.OpenFileDialog();
                    _eDialog.Filter = STR_CONNECTION_CONFIG_FILTER;

                    if (_eDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && _eDialog.FileName.Length > 0) {
                        AtlasUserConfigurations _LoadedItems = null;
                        // The inner try makes read failures show a message box instead of reaching
                        // LogException. It also leaves _LoadedItems null, so the merge step is
                        // skipped.
                        try {
                            _LoadedItems = ClientServiceIO.ImportConfig(_eDialog.FileName);
                        } catch (Exception ex) {
                            MessageBox.Show(String.Format(STR_IMPORT_CONFIG_FAILED, ex.Message), _strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        if (_LoadedItems != null) {
                            ConnectionViewModel.ImportConnectionConfigs(_LoadedItems);
                            RefreshConfigCollectionView();
                        }
                    }
                }
            } catch (Exception exception) {
                LogException("Event_ImportConfig", exception);
            }
        }

        /// <summary>
        /// Removes every configuration through the view model, with no confirmation step, then
        /// refreshes the list.
        /// </summary>
        private void Event_DeleteAllConfig(object sender, RoutedEventArgs e) {
            try {
                if (ConnectionViewModel != null) {
                    ConnectionViewModel.DeleteAllConnectionConfig();
                    RefreshConfigCollectionView();
                }
            } catch (Exception exception) {
                LogException("Event_DeleteAllConfig", exception);
            }
        }

        #endregion

        /// <summary>
        /// Formats the handler name and message with STR_EXCEPTION_MESSAGE and shows them as an
        /// error dialog through the client view, passing the exception along. When the client view
        /// is null, the error is dropped.
        /// </summary>
        private void LogException(string function, Exception exception) {
            if (AtlasClientView != null) {
                string strMessage = string.Format(STR_EXCEPTION_MESSAGE, function, exception.Message);
                AtlasClientView.NotifyMessage(strMessage, AtlasCommon.UserInterface.NotificationType.Error, AtlasCommon.UserInterface.NotificationMessageType.Dialog, exception);
            }
        }

        /// <summary>
        /// Shows a folder dialog rooted at the Desktop. It preselects the given path only when that
        /// directory exists. It returns true with the selected folder on OK, and false with
        /// resultPath null otherwise.
        /// </summary>
        private static bool BrowsePath(string description, string path, out string resultPath) {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderDlg.Description = description;
            folderDlg.RootFolder = Environment.SpecialFolder.Desktop;
            if (!string.IsNullOrEmpty(path)) {
                System.IO.DirectoryInfo _di = new System.IO.DirectoryInfo(path);
                if (_di.Exists) {
                    folderDlg.SelectedPath = path;
                }
            }
            var result = folderDlg.ShowDialog();

            resultPath = null;
            bool _bResult = false;
            if (result.Equals(System.Windows.Forms.DialogResult.OK)) {
                resultPath = folderDlg.SelectedPath;
                _bResult = true;
            }

            return _bResult;
        }

        /// <summary>
        /// Re-evaluates the filter and grouping on the shared default view after the collection or
        /// an item's title changes.
        /// </summary>
        private void RefreshConfigCollectionView() {
            if (ConnectionViewModel != null) {
                ICollectionView configView = CollectionViewSource.GetDefaultView(ConnectionViewModel.ConnectionConfigurations);
                configView.Refresh();
            }
        }


        /// <summary>
        /// One-way converter that supplies the group header text for the IsShared grouping.
        /// </summary>
        public class BooleanSharedConverter : IValueConverter {
            private const string STR_SHARED_CONFIGURATION_LABEL = "Shared configurations";
            private const string STR_LOCAL_CONFIGURATION_LABEL = "Local configurations";

            public object Convert(object value, Type targetType,
                                  object parameter,
                                  System.Globalization.CultureInfo culture) {
                // Unboxes value as bool, so the grouped property must produce a boolean.
                if ((bool)value == false) {
                    return STR_LOCAL_CONFIGURATION_LABEL;
                } else {
                    return STR_SHARED_CONFIGURATION_LABEL;
                }
            }
            public object ConvertBack(object value, Type targetType,
                                  object parameter,
                                  System.Globalization.CultureInfo culture) {
                // Group headers are never converted back, so the reverse direction is not
                // supported.
                throw new NotSupportedException();
            }
        }

    }

}
