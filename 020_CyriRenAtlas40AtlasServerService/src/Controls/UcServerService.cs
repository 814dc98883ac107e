/*
 * Shows and edits one server service's configuration and controls its Windows service. The
 * two-argument constructor picks a mode from the config's ServicePath. An empty path shows the
 * new-service entry panel with a data platform choice. Any other path makes ServerConfigToUI fill
 * the fields and bind _serverServiceController to the named service. Save and remove read the
 * fields back through ServerConfigFromUI and raise ServiceNewEvent or ServiceRemoveEvent for the
 * host. Apply and clear-cache stop a running service, write or delete files, then restart it. The
 * start/stop, save, clear-cache, OK and remove buttons are enabled only for administrators.
 */
#pragma warning disable 1591

namespace CyriRen.Atlas40.AtlasServerServiceApp.Controls {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// ucServerService
    /// </summary>
    public partial class ucServerService : System.Windows.Controls.UserControl {
        /// <summary>
        /// Set only in ServerConfigToUI, so it is null for a control built in new-service mode;
        /// ConfigApply tests it for null before asking whether the service runs.
        /// </summary>
        private Atlas40.ServerServiceResource.ServerServiceController _serverServiceController;
        
        /// <summary>
        /// Raised with a fresh config filled from the fields, carrying the executable's folder as
        /// ServerPath.
        /// </summary>
        public event ServiceNew ServiceNewEvent;
        
        /// <summary>
        /// Raised with _config after the current field values are copied into it, when Remove is
        /// clicked.
        /// </summary>
        public event ServiceRemove ServiceRemoveEvent;
        
        /// <summary>
        /// Replaced by the argument in the two-argument constructor; ConfigApply and
        /// cmdRemove_Click write the current field values into it through ServerConfigFromUI.
        /// </summary>
        private Atlas40.ServerServiceResource.ServerConfig _config = new Atlas40.ServerServiceResource.ServerConfig();
        
        /// <summary>
        /// Format for every service error box: {0} gets text such as "Atlas &lt;version&gt;
        /// &lt;platform&gt; &lt;instance&gt; Service", {1} the exception message.
        /// </summary>
        private string errorMsg = "Error communicating with service '{0}'\n\n{1}";
        
        /// <summary>
        /// Defaults to true for the parameterless constructor; ServiceStatus and
        /// txtServiceName_KeyUp reapply it whenever they re-enable a button.
        /// </summary>
        private bool _isAdministrator = true;
        
        /// <summary>
        /// ucServerService
        /// </summary>
        public ucServerService() {
            // Only InitializeComponent runs here; no mode selection or administrator gating is
            // applied.
            InitializeComponent();
        }
        
        /// <summary>
        /// OnServiceNewEvent
        /// </summary>
        private void OnServiceNewEvent(Atlas40.ServerServiceResource.ServerConfig serverConfig) {
            // With no subscribers the click does nothing.
            if (ServiceNewEvent != null) {
                ServiceNewEvent(serverConfig);
            }
        }
        
        /// <summary>
        /// OnServiceRemoveEvent
        /// </summary>
        private void OnServiceRemoveEvent(Atlas40.ServerServiceResource.ServerConfig serverConfig) {
            if (ServiceRemoveEvent != null) {
                ServiceRemoveEvent(serverConfig);
            }
        }
        
        /// <summary>
        /// UserControl
        /// </summary>
        /// <param name="config"></param>
        /// <param name="isAdministrator"></param>
        public ucServerService(Atlas40.ServerServiceResource.ServerConfig config, bool isAdministrator) {
            this.InitializeComponent();
            _config = config;
            _isAdministrator = isAdministrator;
            System.Collections.Generic.List<string> dataPlatformList;
            // An empty ServicePath selects new-service mode, and any other path is treated as an
            // installed service; ServicePath must not be null, since Length is read.
            int serviceExists = _config.ServicePath.Length;
            if (serviceExists.Equals(0))
            {
                // New-service mode hides the running-service controls and status, and shows the
                // name box and the save/cancel buttons.
                gridButtonsActive.Visibility = Visibility.Hidden;
                gridStartStopService.Visibility = Visibility.Hidden;
                txtServiceStatus.Visibility = Visibility.Hidden;
                cmdServiceStatusRefresh.Visibility = Visibility.Hidden;
                txtDataPlatform.Visibility = Visibility.Hidden;
                txtServiceName.Visibility = Visibility.Visible;
                gridButtonsNewService.Visibility = Visibility.Visible;
                // Starts from every DataPlatform enum name, sorted with the default string
                // comparer.
                dataPlatformList = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(Enum.GetNames(typeof(Atlas40.AtlasCommon.DataPlatform)), dataPlatform => dataPlatform));
                // On a 64-bit operating system the name "Ax4" is dropped from the choices; the
                // second sort leaves the order unchanged.
                if (Atlas40.ServerServiceResource.Install.Is64BitOperatingSystem)
                {
                    dataPlatformList = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(dataPlatformList, dataPlatform => !dataPlatform.Equals("Ax4")), dataPlatform => dataPlatform));
                }
                // A single remaining platform is shown as fixed uppercase text instead of a list,
                // and ServerConfigFromUI reads txtDataPlatform because it is visible; so if only
                // one name is left, its capitalized form becomes the config's DataPlatform.
                if (dataPlatformList.Count.Equals(1))
                {
                    this.txtDataPlatform.Text = dataPlatformList[0].ToUpper();
                    this.txtDataPlatform.Visibility = Visibility.Visible;
                }
                else
                {
                    // With several platforms the list is shown with its first sorted entry
                    // preselected; this branch expects at least one name, since Items[0] is read.
                    this.lstDataPlatform.Visibility = Visibility.Visible;
                    this.lstDataPlatform.ItemsSource = dataPlatformList;
                    this.lstDataPlatform.Text = this.lstDataPlatform.Items[0].ToString();
                }
                lblService.Text = @"Service Name";
            }
            else
            {
                // An existing service gets its fields filled and its service controller created.
                ServerConfigToUI();
            }
            // Applied last so it overrides both branches: non-administrators can view but not
            // start, stop, save, clear the cache, apply or remove.
            cmdStartStopService.IsEnabled = cmdServiceNew.IsEnabled = cmdClearCache.IsEnabled = cmdOK.IsEnabled = cmdRemove.IsEnabled = isAdministrator;
        }
        
        /// <summary>
        /// Serverconfiguration into UI
        /// </summary>
        private void ServerConfigToUI() {
            // Also used by Cancel to discard edits: the fields are reset from _config, which
            // changes only when OK or Remove copies the fields into it.
            txtServiceName.Text = _config.InstanceName;
            txtServicePortNumber.Text = _config.ServicePort;
            txtAXServerName.Text = _config.DataServerName;
            txtAXPortNumber.Text = _config.AXPortNumber;
            txtLabelFolder.Text = _config.LabelPath;
            chkLogging.IsChecked = _config.LoggingEnabled;
            txtLogPath.Text = _config.LogPath;
            chkWebService.IsChecked = _config.WebService;
            txtDataPlatform.Text = _config.DataPlatform;
            chkLicenseServer.IsChecked = _config.LicensingServerEnabled;
            txtLicensingServerName.Text = _config.LicensingServerName;
            txtLicensingServerPort.Text = _config.LicensingServerPort;
            try {
                // Builds the controller for the service whose name ServiceUtils derives from
                // instance name and data platform, then shows its status.
                _serverServiceController = new Atlas40.ServerServiceResource.ServerServiceController(Atlas40.ServerServiceResource.ServiceUtils.DataServiceServiceName(_config.InstanceName, _config.DataPlatform));
                ServiceStatus();
            }
            catch (Exception ex) {
                MessageBox.Show(string.Format(errorMsg, string.Format("Atlas {0} {1} {2} Service", Atlas40.AtlasCommon.AtlasVersion.VersionNumber(), _config.DataPlatform, _config.InstanceName), ex.Message), "Atlas Server Service", MessageBoxButton.OK, MessageBoxImage.Information);
                // If the controller can't be made, the start/stop button is left pending and
                // disabled so it can't act on the service.
                StatusPendingChange();
            }
        }
        
        /// <summary>
        /// Service status
        /// </summary>
        private void ServiceStatus() {
                        // Starts from the pending, disabled state. A service that is neither
                        // running nor stopped, such as one starting or stopping, keeps the button
                        // disabled with blank text. Only running or stopped re-enables it for
                        // administrators.
                        StatusPendingChange();
                        try {
                            // The status text is written before the running check; if the
                            // controller throws, the error box shows and the button stays pending.
                            txtServiceStatus.Text = _serverServiceController.ServiceStatus();
                            if (_serverServiceController.IsRunning()) {
                                cmdStartStopService.Running();
                                txtStartStop.Text = "Stop Service";
                                cmdStartStopService.IsEnabled = _isAdministrator;
                            }
                            else {
                                if (_serverServiceController.IsStopped()) {
                                    cmdStartStopService.Stopped();
                                    txtStartStop.Text = "Start Service";
                                    cmdStartStopService.IsEnabled = _isAdministrator;
                                }
                            }
                        }
                        catch (Exception ex) {
                            MessageBox.Show(string.Format(errorMsg, string.Format("Atlas {0} {1} {2} Service", Atlas40.AtlasCommon.AtlasVersion.VersionNumber(), _config.DataPlatform, _config.InstanceName), ex.Message), "Atlas Server Service", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        
        /// <summary>
        /// Status of Service/Checkbox is changing
        /// </summary>
        private void StatusPendingChange() {
            // Shared blank-and-disable step, used before every status read and when no controller
            // can be made.
            txtStartStop.Text = string.Empty;
            cmdStartStopService.Pending();
            cmdStartStopService.IsEnabled = false;
        }
        
        /// <summary>
        /// Serverconfiguration from UI
        /// </summary>
        /// <param name="config"></param>
        /// <returns> Updated Serverconfiguration</returns>
        private Atlas40.ServerServiceResource.ServerConfig ServerConfigFromUI(Atlas40.ServerServiceResource.ServerConfig config) {
            // Writes into the passed object and returns that same instance. Cancel-free callers
            // such as ConfigApply and cmdRemove_Click therefore change _config itself.
            config.InstanceName = txtServiceName.Text;
            config.ServicePort = txtServicePortNumber.Text;
            config.DataServerName = txtAXServerName.Text;
            // The data platform comes from the fixed uppercase text when it is visible, otherwise
            // from the list's current text.
            config.DataPlatform = (this.txtDataPlatform.Visibility.Equals(Visibility.Visible)) ? txtDataPlatform.Text : lstDataPlatform.Text;
            config.AXPortNumber = txtAXPortNumber.Text;
            config.LabelPath = txtLabelFolder.Text;
            config.WebService = chkWebService.IsChecked.Equals(true);
            
            // Logging that is ticked with an empty log path is unticked on screen as well as saved
            // as disabled, so the checkbox shows what was stored; for example, ticked with ""
            // gives LoggingEnabled false.
            if (chkLogging.IsChecked.Equals(true)) {
                int isEmpty = txtLogPath.Text.Length;
                if (isEmpty.Equals(0)) {
                    chkLogging.IsChecked = false;
                }
            }
            config.LoggingEnabled = chkLogging.IsChecked.Equals(true);
            // The log path is saved even when logging is off.
            config.LogPath = txtLogPath.Text;

            // Licensing stays on only when ticked and both name and port are non-empty; for
            // example, ticked with name "srv" and port "" gives enabled false. Unlike logging, the
            // checkbox itself is left as it is.
            config.LicensingServerEnabled = chkLicenseServer.IsChecked.Equals(true) && !txtLicensingServerName.Text.Length.Equals(0) && !txtLicensingServerPort.Text.Length.Equals(0);
            if (config.LicensingServerEnabled) {
                config.LicensingServerName = txtLicensingServerName.Text;
                config.LicensingServerPort = txtLicensingServerPort.Text;
            }
            else {
                // When licensing is off, both name and port are stored empty, whatever the boxes
                // hold.
                config.LicensingServerName = config.LicensingServerPort = string.Empty;
            }
            return config;
        }
        
        /// <summary>
        /// Browse button onClick
        /// </summary>
        private void cmdBrowseFolder_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            // One handler serves both browse buttons, told apart by the sender's Name; any other
            // name leaves SelectedPath at its default, and nothing is written after the dialog.
            switch (((System.Windows.Controls.Button)(sender)).Name) {
                case "cmdBrowseLabelPath":
                        folderBrowserDialog.SelectedPath = txtLabelFolder.Text;
                        break;
                case "cmdBrowseLogPath":
                        // The log box holds a file path, so the dialog starts at its folder:
                        // C:\Logs\x.svclog gives C:\Logs. Text without a backslash is used as is.
                        int noPathExists = txtLogPath.Text.IndexOf('\\');
                        folderBrowserDialog.SelectedPath = noPathExists.Equals(-1) ? txtLogPath.Text : txtLogPath.Text.Substring(0, txtLogPath.Text.LastIndexOf('\\'));
                        break;
            }
            // Cancelling or closing the dialog leaves both boxes unchanged.
            if (!(folderBrowserDialog.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))) {
                return;
            }
            switch (((System.Windows.Controls.Button)(sender)).Name) {
                case "cmdBrowseLabelPath":
                                txtLabelFolder.Text = folderBrowserDialog.SelectedPath;
                                break;
                case "cmdBrowseLogPath":
                                // The chosen folder gets the fixed trace file name appended, e.g.
                                // D:\Trace gives D:\Trace\Atlas40.Server.tracelog.svclog.
                                txtLogPath.Text = string.Format("{0}\\Atlas40.Server.tracelog.svclog", folderBrowserDialog.SelectedPath);
                                break;
            }
        }
        
        /// <summary>
        /// Clear Server Cache button onClick
        /// </summary>
        private void cmdClearCache_Click(object sender, RoutedEventArgs e) {
            CacheClear();
        }
        
        /// <summary>
        /// Cache clear
        /// </summary>
        private void CacheClear() {
                                // The wait cursor is restored in finally whatever happens.
                                Cursor savedCursor = this.Cursor;
                                this.Cursor = Cursors.Wait;
                                try {
                                    // The running state is captured before the stop, so only a
                                    // service that was running is restarted after the delete.
                                    bool isRunning = _serverServiceController.IsRunning();
                                    string current = string.Empty;
                                    _serverServiceController.StopService();
                                    // Waits up to 30 seconds for the service to report stopped,
                                    // then refreshes the status; the cache is deleted only after
                                    // the stop so the service is not using it.
                                    using (System.ServiceProcess.ServiceController serviceController = new System.ServiceProcess.ServiceController(Atlas40.ServerServiceResource.ServiceUtils.DataServiceServiceName(_config.InstanceName, _config.DataPlatform))) {
                                        serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(30000));
                                    }
                                    ServiceStatus();
                                    // An exception from the stop, the wait, the delete or the
                                    // start skips the restart and the success message.
                                    Atlas40.AtlasServerServiceApp.ServerServiceIO.CacheDelete(_config);
                                    if (isRunning) {
                                        _serverServiceController.StartService();
                                        current = " and service restarted";
                                        ServiceStatus();
                                    }
                                    // Reads "Server cache has been cleared." or "Server cache has
                                    // been cleared and service restarted."
                                    MessageBox.Show(string.Format("Server cache has been cleared{0}.", current), "Atlas Server Service", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                catch (Exception ex) {
                                    MessageBox.Show(string.Format(errorMsg, string.Format("Atlas {0} {1} {2} Service", Atlas40.AtlasCommon.AtlasVersion.VersionNumber(), _config.DataPlatform, _config.InstanceName), ex.Message), "Atlas Server Service", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                finally {
                                    Cursor = savedCursor;
                                }
        }
        
        /// <summary>
        /// OK button onClick
        /// </summary>
        private void cmdOK_Click(object sender, RoutedEventArgs e) {
            ConfigApply();
        }
        
        /// <summary>
        /// Configuration Apply
        /// </summary>
        private void ConfigApply() {
                                // The wait cursor is restored in finally whatever happens.
                                Cursor savedCursor = this.Cursor;
                                this.Cursor = Cursors.Wait;
                                bool isRunning = false;
                                string current = string.Empty;
                                try { 
                                    // A missing controller, as in new-service mode, counts as not
                                    // running, so the config is saved without touching the
                                    // service.
                                    if (_serverServiceController != null) {
                                        isRunning = _serverServiceController.IsRunning();
                                    }
                                    if (isRunning) {
                                        _serverServiceController.StopService();
                                        // The service is stopped before the config is saved so it
                                        // picks up the new settings on restart; a stop that takes
                                        // over 30 seconds throws and the config is not saved.
                                        using (System.ServiceProcess.ServiceController serviceController = new System.ServiceProcess.ServiceController(Atlas40.ServerServiceResource.ServiceUtils.DataServiceServiceName(_config.InstanceName, _config.DataPlatform))) {
                                            serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(30000));
                                        }
                                        ServiceStatus();
                                    }                                
                                    // Field values are copied into _config itself, so the stored
                                    // config matches the screen even if ConfigSave then throws.
                                    ServerConfigFromUI(_config);
                                    Atlas40.AtlasServerServiceApp.ServerServiceIO.ConfigSave(_config);
                                    if (isRunning) {
                                        _serverServiceController.StartService();
                                        current = " and service restarted";
                                        ServiceStatus();
                                    }
                                    // Reads "Server config saved." or "Server config saved and
                                    // service restarted."
                                    MessageBox.Show(string.Format("Server config saved{0}.", current), "Atlas Server Service", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                catch (Exception ex) {
                            MessageBox.Show(string.Format(errorMsg, string.Format("Atlas {0} {1} {2} Service", Atlas40.AtlasCommon.AtlasVersion.VersionNumber(), _config.DataPlatform, _config.InstanceName), ex.Message), "Atlas Server Service", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                finally {
                                    Cursor = savedCursor;
                                }
        }
        
        /// <summary>
        /// Cancel button onClick
        /// </summary>
        private void cmdCancel_Click(object sender, RoutedEventArgs e) {
            // Besides reloading the fields, this recreates the service controller and refreshes
            // the status.
            ServerConfigToUI();
        }
        
        /// <summary>
        /// Not used
        /// </summary>
        private void cmdApply_Click(object sender, RoutedEventArgs e) {
        }
        
        /// <summary>
        /// UseLogFile Checkbox state Change
        /// </summary>
        private void chkLogging_CheckedChange(object sender, RoutedEventArgs e) {
            // Keeps the log path box and its browse button usable only while logging is ticked.
            if (chkLogging.IsChecked.Equals(true)) {
                txtLogPath.IsEnabled = true;
                cmdBrowseLogPath.IsEnabled = true;
            }
            else {
                txtLogPath.IsEnabled = false;
                cmdBrowseLogPath.IsEnabled = false;
            }
        }
        
        /// <summary>
        /// Service Start/Stop button onClick
        /// </summary>
        private void cmdStartStopClick(object sender, RoutedEventArgs e) {
                                Cursor savedCursor = this.Cursor;
                                this.Cursor = Cursors.Wait;
                                // The button goes pending before acting, so it can't be clicked
                                // twice while a start or stop is in progress.
                                StatusPendingChange();
                                try {
                                    // Toggles the service: running is stopped, stopped is started,
                                    // and any other state does nothing.
                                    if (_serverServiceController.IsRunning()) {
                                        _serverServiceController.StopService();
                                    }
                                    else {
                                        if (_serverServiceController.IsStopped()) {
                                            _serverServiceController.StartService();
                                        }
                                    }
                                }
                                catch (Exception ex) {
                                    MessageBox.Show(string.Format(errorMsg, string.Format("Atlas {0} {1} {2} Service", Atlas40.AtlasCommon.AtlasVersion.VersionNumber(), _config.DataPlatform, _config.InstanceName), ex.Message), "Atlas Server Service", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                finally {
                                    Cursor = savedCursor;
                                }
                                // Outside the try, so the status is re-read after both success and
                                // a shown error.
                                ServiceStatus();
        }
        
        /// <summary>
        /// New Service save button onClick
        /// </summary>
        private void cmdServiceNew_Click(object sender, RoutedEventArgs e) {
            // Builds a brand-new config rather than touching _config, with ServerPath set to the
            // running assembly's folder, and hands it to the ServiceNewEvent subscribers.
            OnServiceNewEvent(ServerConfigFromUI(new Atlas40.ServerServiceResource.ServerConfig { ServerPath = this.CurrentPath() }));
        }

        /// <summary>
        /// The Exe Current path.
        /// </summary>
        /// <returns>A string containing the current path</returns>
        private string CurrentPath()
        {
            // Cuts the assembly location at its last backslash: C:\App\x.exe gives C:\App.
            return System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(0, System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'));
        }

        /// <summary>
        /// New Service cancel button onClick
        /// </summary>
        private void cmdServiceNewCancel_Click(object sender, RoutedEventArgs e) {
            // Clears the text boxes and the logging tick; the data platform, web service and
            // licensing fields are left as they are.
            txtServiceName.Text = txtServicePortNumber.Text = txtAXServerName.Text = txtAXPortNumber.Text = txtLabelFolder.Text = txtLogPath.Text = string.Empty;
            chkLogging.IsChecked = false;
        }
        
        /// <summary>
        /// SEvice Name textbox key up state
        /// </summary>
        private void txtServiceName_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            // Save is enabled only while a service name is entered and only for administrators,
            // as set in the constructor.
            cmdServiceNew.IsEnabled = _isAdministrator && !txtServiceName.Text.Length.Equals(0);
        }
        
        /// <summary>
        /// Status refresh button onClick
        /// </summary>
        private void cmdServiceStatisRefreshClick(object sender, RoutedEventArgs e) {
            // A manual refresh re-reads the status without changing the service.
            ServiceStatus();
        }
        
        /// <summary>
        /// Licensing server checkbox state change
        /// </summary>
        private void chkLicensingServer_CheckedChange(object sender, RoutedEventArgs e) {
            // Enables the name and port boxes only while licensing is ticked; ServerConfigFromUI
            // ignores their text when it is unticked.
            txtLicensingServerName.IsEnabled = txtLicensingServerPort.IsEnabled = chkLicenseServer.IsChecked.Equals(true);
        }
        
        /// <summary>
        /// Remove button onClick
        /// </summary>
        private void cmdRemove_Click(object sender, RoutedEventArgs e) {
            // Copies the current fields into _config before raising the event, so subscribers get
            // the on-screen values rather than the last saved ones.
            OnServiceRemoveEvent(ServerConfigFromUI(_config));
        }
    }
}

#pragma warning restore 1591
