/*
 * Backs the properties page of one service. It wraps a service record in an AtlasServiceViewModel,
 * exposes its settings as bindable properties, and offers commands to refresh, clear the cache,
 * edit settings and open the database wizard. Remote calls build an administrative proxy from the
 * service's server, port and credentials, run under a wait cursor, and close the proxy in a
 * finally block. SaveSettings takes an edited copy made by CloneServiceAndSettingsForEditing,
 * pushes it to the service and to the management service, and parks a changed port in NewPort
 * until MakeNewServicePortActive applies it. A small grouping class collects service view models
 * under a name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using ServiceType = CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    /// <summary>
    /// Keeps the live settings view model and the port the service is currently reached on,
    /// separate from an edited port that has been saved but not yet made active.
    /// </summary>
    public class ServiceViewModel : PropertiesPageViewModelBase
    {
        /// <summary>
        /// May be null because the constructor argument is optional; the refresh and clear-cache
        /// commands then report CanExecute false.
        /// </summary>
        private readonly ServiceTreeNodeViewModel _serviceTreeNodeVm;
        private AtlasServiceViewModel _serviceSettingsVm;
        private ServiceType.Service _service;
        /// <summary>
        /// Baseline port that SaveSettings compares edited ports against; it moves only in
        /// MakeNewServicePortActive or when a save succeeds through the edited settings' port.
        /// </summary>
        private int _origPort;
        /// <summary>
        /// Null means no port change is pending.
        /// </summary>
        private int? _newPort;
        private bool _isAdditionalSettingsVisible;

        public ServiceViewModel ( ServiceType.Service service, ServiceTreeNodeViewModel serviceTreeNodeVm = null )
        {
            _serviceTreeNodeVm = serviceTreeNodeVm;
            _service = service;
            _serviceSettingsVm = new AtlasServiceViewModel ( _service, this );
            // Snapshot of the starting port, taken before any edit can change it.
            _origPort = _serviceSettingsVm.Port;
            // CanExecute defers to the tree node's own refresh command, so the button follows that
            // command's state.
            RefreshServiceCommand = new RelayCommand( RefreshPage, () => _serviceTreeNodeVm != null && _serviceTreeNodeVm.RefreshServiceCommand.CanExecute(null) );
            // Clearing the cache borrows the CanExecute of the node's stop command rather than
            // having a rule of its own.
            ClearCacheCommand = new RelayCommand( OnClearCache, () => _serviceTreeNodeVm != null && _serviceTreeNodeVm.StopServiceCommand.CanExecute ( null ) );
            ToggleViewAdditionalSettingsCommand = new RelayCommand( OnToggleViewAdditionalSettings );
            EditSettingsCommand = new RelayCommand < object > ( OnEditSettings );
            LaunchDbConfigToolCommand = new RelayCommand( LaunchDbConfigTool );
            // Receives the full server list on each license update; OnServicesLicenseUpdated picks
            // out this service by Id.
            MessengerInstance.Register < List < Server >> ( this, Constants.MessageToken.ServicesLicenseUpdated, OnServicesLicenseUpdated );
        }
        public override string ToString()
        {
            return _service.ToString();
        }

        /// <summary>
        /// Passes the service through ObjectCopier.Clone, wraps the result in a new view model with
        /// no owner page, then copies the current settings onto it with AssignFrom; SaveSettings
        /// later accepts such a view model as its argument.
        /// </summary>
        internal AtlasServiceViewModel CloneServiceAndSettingsForEditing(AtlasServiceViewModel serviceSettingsVm)
        {
            var copiedScvVm = new AtlasServiceViewModel ( ObjectCopier.Clone(serviceSettingsVm.Service), null );
            copiedScvVm.AssignFrom(serviceSettingsVm);
            return copiedScvVm;
        }

        private void OnServicesLicenseUpdated ( List<Server> serverList )
        {
            // Searches every server's services for the matching Id and takes the first hit; when
            // none matches, the settings are left as they are.
            var service = serverList.SelectMany(s => s.Services.Where(svc => svc.Id == Service.Id)).FirstOrDefault();
            if (service != null)
                _serviceSettingsVm.AssignFrom(new AtlasServiceViewModel(service, null));
        }

        /// <summary>
        /// Example: baseline 8080 and a saved edit of 9090 leave NewPort at 9090; this call then
        /// sets Port and _origPort to 9090 and clears NewPort. With nothing pending it does
        /// nothing.
        /// </summary>
        internal void MakeNewServicePortActive()
        {
            if (NewPort != null)
            {
                ServiceSettings.Port = _origPort = (int) NewPort;
                NewPort = null;
            }
        }

        public string PageTitle
        {
            // Example: server "SRV01" and service "Sales" give "SRV01 / Sales".
            get { return String.Format ( "{0} / {1}", _serviceSettingsVm.Service.Server.ServerName, _serviceSettingsVm.ServiceName ); }
        }
        public ServiceType.Service Service
        {
            get { return _service; }
        }
        public AtlasServiceViewModel ServiceSettings
        {
            get { return _serviceSettingsVm; }
        }
        public int? NewPort
        {
            get { return _newPort; }
            set
            {
                if ( _newPort != value )
                {
                    _newPort = value;
                    RaisePropertyChanged ( () => NewPort );
                }
            }
        }
        /// <summary>
        /// The setter raises change notices for the two derived properties that the view binds to.
        /// </summary>
        public bool IsAdditionalSettingsVisible
        {
            get { return _isAdditionalSettingsVisible; }
            set
            {
                if ( _isAdditionalSettingsVisible != value )
                {
                    _isAdditionalSettingsVisible = value;
                    RaisePropertyChanged ( () => AdditionalSettingsVisibility );
                    RaisePropertyChanged ( () => AdditionalSettingsToggleShowText );
                }
            }
        }
        /// <summary>
        /// Read-only view of the same backing field as IsAdditionalSettingsVisible.
        /// </summary>
        public bool AdditionalSettingsVisibility
        {
            get { return _isAdditionalSettingsVisible; }
        }
        public string AdditionalSettingsToggleShowText
        {
            get { return _isAdditionalSettingsVisible ? "hide" : "show"; }
        }
        /// <summary>
        /// The getter is computed from the data platform; the setter ignores its value and only
        /// raises notifications, so assigning anything makes bindings re-read this and the button
        /// state.
        /// </summary>
        public bool ConfigureDatabaseVisibility
        {
            get { return DataPlatforms.IsDataPlatformDB(Service.DataPlatform); }
            set
            {
                RaisePropertyChanged ( () => ConfigureDatabaseVisibility );
                RaisePropertyChanged ( () => IsConfigureDatabaseBtnEnabled );
            }
        }
        public bool IsConfigureDatabaseBtnEnabled
        {
            // Enabled only for database platforms whose server name equals this machine's name
            // ignoring case; e.g. server "srv01" on machine "SRV01" is enabled.
            get { return ConfigureDatabaseVisibility && string.Compare ( _serviceSettingsVm.ServerName, System.Environment.MachineName, true ) == 0; }
            set { RaisePropertyChanged ( () => IsConfigureDatabaseBtnEnabled ); }
        }
        /// <summary>
        /// These four flag properties pass straight through to ServiceSettings; their setters do
        /// nothing when ServiceSettings is null.
        /// </summary>
        public bool LoggingEnabled
        {
            get { return ServiceSettings.EnableLogging; }
            set
            {
                if ( ServiceSettings != null )
                {
                    ServiceSettings.EnableLogging = value;
                    RaisePropertyChanged ( () => LoggingEnabled );
                }
            }
        }
        public bool AuthenticationRequired
        {
            get { return ServiceSettings.AuthenticationRequired; }
            set
            {
                if ( ServiceSettings != null )
                {
                    ServiceSettings.AuthenticationRequired = value;
                    RaisePropertyChanged ( () => AuthenticationRequired );
                }
            }
        }
        public bool SaveCache
        {
            get { return ServiceSettings.SaveCache; }
            set
            {
                if ( ServiceSettings != null )
                {
                    ServiceSettings.SaveCache = value;
                    RaisePropertyChanged ( () => SaveCache );
                }
            }
        }
        public bool UploadEnabled
        {
            get { return ServiceSettings.EnableUpload; }
            set
            {
                if ( ServiceSettings != null )
                {
                    ServiceSettings.EnableUpload = value;
                    RaisePropertyChanged ( () => UploadEnabled );
                }
            }
        }
        
        /// <summary>
        /// Exposes the port as text; the setter uses int.Parse, so "8080" sets Port to 8080.
        /// </summary>
        public string ServicePort
        {
            get { return ServiceSettings.Port.ToString(); }
            set
            {
                if ( ServiceSettings != null )
                {
                    ServiceSettings.Port = int.Parse ( value );
                    RaisePropertyChanged ( () => ServicePort );
                }
            }
        }
        public RelayCommand RefreshServiceCommand { get; private set; }
        public RelayCommand ClearCacheCommand { get; private set; }
        public RelayCommand ToggleViewAdditionalSettingsCommand { get; private set; }
        public RelayCommand < object > EditSettingsCommand { get; private set; }
        public RelayCommand LaunchDbConfigToolCommand { get; private set; }

        /// <summary>
        /// Runs the tree node's refresh command rather than reloading anything here.
        /// </summary>
        public override void RefreshPage()
        {
            _serviceTreeNodeVm.RefreshServiceCommand.Execute(null);
        }

        private void LaunchDbConfigTool()
        {
            // Sends only the service name; whichever receiver is registered for ShowDbConfigWizard
            // acts on it.
            MessengerInstance.Send(_serviceSettingsVm.ServiceName, Constants.MessageToken.ShowDbConfigWizard);
        }

        private void OnEditSettings( object tabPage )
        {
            var showWindowMsg = new ShowDialogWindowMsg < ServiceViewModel > ( this );
            if ( tabPage != null )
            {
                // The optional parameter goes through Convert.ToInt32 into Tag; e.g. a command
                // parameter "2" becomes 2.
                showWindowMsg.Tag = Convert.ToInt32(tabPage);
            }
            MessengerInstance.Send(showWindowMsg, Constants.MessageToken.ShowEditServiceSettingsWindow);
        }

        private void OnToggleViewAdditionalSettings()
        {
            IsAdditionalSettingsVisible = !_isAdditionalSettingsVisible; //toggles boolean
        }

        /// <summary>
        /// Clears the remote cache through a proxy; on failure it shows a message, writes the event
        /// log and broadcasts the error, and the proxy is closed in every case.
        /// </summary>
        private void OnClearCache ()
        {
            using (new WaitCursor(ViewModelLocator.MainStatic))
            {
                IAdministrativeService proxy = null;
                try
                {
                    using (new WaitCursor(ViewModelLocator.MainStatic))
                    {
                        proxy = CreateServiceProxy(_serviceSettingsVm);
                        proxy.ClearCache();
                    }
                    string title = string.Format("{0} data cache cleared",_serviceSettingsVm.ServiceName);
                    // OData services need a restart after clearing; only those get the restart
                    // prompt, others get a plain confirmation.
                    if (DataPlatforms.DataPlatformGroup(_serviceSettingsVm.DataPlatform) == DataPlatformGroup.OData)
                    {
                        string restartMsg;
                        var canRestart = GetCanRestartAndMsg(out restartMsg);
                        title += "\n\nThe service needs to be restarted - " + restartMsg;
                        // OK/Cancel with a question icon is offered only when a restart is
                        // possible; otherwise the box is informational with OK alone.
                        var btnType = canRestart ? MessageBoxButtonEnum.OKCancel : MessageBoxButtonEnum.OK;
                        var msgIconType = canRestart ? MessageBoxImageEnum.Question : MessageBoxImageEnum.Information;
                        var userChoice = WpfMessageBoxHelper.ShowResult(title, "Restart needed", btnType, msgIconType);
                        if (canRestart && userChoice == MessageBoxResultEnum.OK)
                        {
                            // The previous override cursor is restored in finally, so a failing
                            // restart cannot leave the wait cursor showing.
                            var preservedCursor = Mouse.OverrideCursor;
                            try
                            {
                                Mouse.OverrideCursor = Cursors.Wait;
                                // Targets this machine, which is safe because canRestart is only
                                // true when the service's server name matches the machine name.
                                ServiceUtil.RestartService(_serviceSettingsVm.ServiceName, Environment.MachineName); //restarts the local service
                            }
                            finally
                            {
                                Mouse.OverrideCursor = preservedCursor;
                            }
                        }
                    }
                    else
                    {
                        WpfMessageBoxHelper.Show(title, "", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information);
                    }
                }
                catch (Exception exc)
                {
                    WpfMessageBoxHelper.Show(String.Format("Failed to clear service cache {0} - {1}:{2}",
                        _serviceSettingsVm.ServiceName,
                        _serviceSettingsVm.ServerName,
                        _serviceSettingsVm.Port),
                        null, MessageBoxButtonEnum.OK, MessageBoxImageEnum.Information);
                    var errorMsg = string.Format("Failed to clear service cache {0} - {1}:{2}",
                                                 _serviceSettingsVm.Service.Server.ServerName,
                                                 _serviceSettingsVm.ServiceName,
                                                 _serviceSettingsVm.Port);
                    // Besides the message box, the error is logged and sent on the Error token for
                    // any other listeners.
                    AtlasEventLog.Write(errorMsg, exc, EventLogEntryType.Error);
                    MessengerInstance.Send(new NotificationMessage < Exception > ( exc, errorMsg ), Constants.MessageToken.Error);
                }
                finally
                {
                    // Closed only if creation succeeded; the proxy is treated as an
                    // IResilientProxy to close it.
                    if (proxy != null) ((IResilientProxy)proxy).CloseProxy();
                }
            }
        }

        /// <summary>
        /// Always sets msg. Returns true only when the service's server is this machine (ignoring
        /// case) and the service can be stopped or started here; e.g. server "APP2" on machine
        /// "APP1" returns false with the remote-machine message.
        /// </summary>
        internal bool GetCanRestartAndMsg(out string msg)
        {
            var canRestart = false;
            if (Environment.MachineName.Equals(_serviceSettingsVm.ServerName, StringComparison.OrdinalIgnoreCase))
            {
                canRestart = ServiceUtil.CanStop(_serviceSettingsVm.ServiceName, Environment.MachineName) ||
                             ServiceUtil.CanStart(_serviceSettingsVm.ServiceName, Environment.MachineName);
                msg = canRestart ?
                    "click Yes to restart it now, or click No to restart it yourself later" :
                    "AMS is unable to do it automatically...you'll have to restart it via the Windows Service Control Manager";
            }
            else
            {
                msg = "It does not appear to be running on this machine...you'll need to restart it via the Windows Service Control Manager on the machine where its running";
            }
            return canRestart;
        }

        private IAdministrativeService CreateServiceProxy ( AtlasServiceViewModel serviceSettingsVm )
        {
            return CreateServiceProxy ( serviceSettingsVm.Service );
        }

        private IAdministrativeService CreateServiceProxy ( ServiceType.Service service )
        {
            // The proxy is addressed and authenticated purely from the service record: server
            // name, port, domain, user name and password.
            return ViewModelLocator.MainStatic.CreateServerServiceProxy(service.Server.ServerName, service.Port, service.Domain, service.UserName, service.Password);
        }

        internal IServiceConfig GetServiceConfig()
        {
            IAdministrativeService proxy = null;
            try
            {
                using (new WaitCursor(ViewModelLocator.MainStatic))
                {
                    proxy = CreateServiceProxy(_serviceSettingsVm);
                    // The return value is fetched inside the using block and the finally then
                    // closes the proxy; exceptions reach the caller.
                    return proxy.GetServerConfig();
                }
            }
            finally
            {
                if (proxy != null) ((IResilientProxy)proxy).CloseProxy();
            }
        }

        /// <summary>
        /// Returns false if any step failed. It fetches the current config, copies the edited
        /// platform values into it, sends it back, updates the port bookkeeping and the live view
        /// model, then syncs the management service.
        /// </summary>
        internal bool SaveSettings(AtlasServiceViewModel serviceSettingsVm)
        {
            IAdministrativeService proxy = null;
            bool hadErrors = false;
            try
            {
                using (new WaitCursor(ViewModelLocator.MainStatic))
                {
                    // The first attempt uses the live service record, so it reaches the service on
                    // the port it is known to run on.
                    proxy = CreateServiceProxy(_service);
                    Exception exception = null;
                    IServiceConfig svcCfg = null;
                    try
                    {
                        svcCfg = proxy.GetServerConfig();
                    }
                    catch (Exception exc)
                    {
                        exception = exc;
                    }

                    bool needsToReloadSVs = false;
                    // If the live settings can't reach the service, it retries with the edited
                    // settings, for example after the port was already changed on the service
                    // side.
                    if (exception != null)
                    {
                        var editedSettingsProxy = CreateServiceProxy(serviceSettingsVm);
                        try
                        {
                            svcCfg = editedSettingsProxy.GetServerConfig();
                            ((IResilientProxy)proxy).CloseProxy();
                            proxy = editedSettingsProxy;
                            exception = null;
                            // The edited port answered, so it becomes the baseline and NewPort
                            // will end up null; the tree is refreshed at the end.
                            _origPort = serviceSettingsVm.Port;
                            needsToReloadSVs = true;
                        }
                        catch { /* nothing */ }
                    }
                    if (exception != null)
                        throw exception;

                    // The switch casts both the fetched and edited configs to the platform's
                    // config view model type and copies values with AssignFrom; platform groups
                    // not listed copy nothing.
                    var svcCfgVm = ServiceConfigFactory.Create(svcCfg, null);
                    // Carries the service record's connection settings into the edited config
                    // before it is copied.
                    serviceSettingsVm.ServiceConfig.ConnectionSettings = serviceSettingsVm.Service.ConnectionSettings;
                    switch (DataPlatforms.DataPlatformGroup(serviceSettingsVm.DataPlatform))
                    {
                        case DataPlatformGroup.AX:
                            ((ServiceConfigAXViewModel)svcCfgVm).AssignFrom((ServiceConfigAXViewModel)serviceSettingsVm.ServiceConfig);
                            break;
                        case DataPlatformGroup.DB:
                            ((ServiceConfigDBViewModel)svcCfgVm).AssignFrom((ServiceConfigDBViewModel)serviceSettingsVm.ServiceConfig);
                            break;
                        case DataPlatformGroup.OLAP:
                            ((ServiceConfigOLAPViewModel)svcCfgVm).AssignFrom((ServiceConfigOLAPViewModel)serviceSettingsVm.ServiceConfig);
                            break;
                        case DataPlatformGroup.CRM:
                            ((ServiceConfigCRMViewModel)svcCfgVm).AssignFrom((ServiceConfigCRMViewModel)serviceSettingsVm.ServiceConfig);
                            break;
                        case DataPlatformGroup.OData:
                            ((ServiceConfigODataViewModel)svcCfgVm).AssignFrom((ServiceConfigODataViewModel)serviceSettingsVm.ServiceConfig);
                            break;
                        case DataPlatformGroup.HubSpot:
                            ((ServiceConfigHubSpotViewModel)svcCfgVm).AssignFrom((ServiceConfigHubSpotViewModel)serviceSettingsVm.ServiceConfig);
                            break;
                    }
                    svcCfg.SaveCache = serviceSettingsVm.SaveCache;
                    proxy.UpdateConfig(svcCfg);
                    // Example: baseline 8080 with edited 9090 sets NewPort to 9090; edited 8080
                    // clears it.
                    if (serviceSettingsVm.Port != _origPort) //track the new port to be activated later if the user presses 'OK'
                        NewPort = serviceSettingsVm.Port;
                    else
                        NewPort = null;
                    // Whatever AssignFrom copies, the live Port is put back, so the page keeps
                    // using the active port until MakeNewServicePortActive runs.
                    var livePort = _serviceSettingsVm.Port ;
                    // Copying is skipped when the live view model itself was edited.
                    if (serviceSettingsVm != _serviceSettingsVm)
                        _serviceSettingsVm.AssignFrom(serviceSettingsVm);
                    _serviceSettingsVm.Port = livePort;
                    try
                    {
                        // A failure here is reported and marks the result false, but the service
                        // config has already been updated and the tree refresh below still runs.
                        ViewModelLocator.MainStatic.Proxy.UpdateService(serviceSettingsVm.Service);
                    }
                    catch (Exception exc)
                    {
                        hadErrors = true;
                        var errorMsg = string.Format("Problem syncing with the Atlas Management service.");
                        AtlasEventLog.Write(errorMsg, exc, EventLogEntryType.Error);
                        MessengerInstance.Send(new NotificationMessage<Exception>(exc, errorMsg), Constants.MessageToken.Error);
                    }
                    if ( needsToReloadSVs )
                        _serviceTreeNodeVm.RefreshServiceCommand.Execute(null);
                }
            }
            catch (Exception exc)
            {
                // Any earlier failure, including the rethrown config fetch error, ends here and is
                // logged and broadcast.
                hadErrors = true;
                var errorMsg = string.Format("Failed to save service settings {0} - {1}:{2}",
                                             _serviceSettingsVm.Service.Server.ServerName,
                                             _serviceSettingsVm.ServiceName,
                                             _serviceSettingsVm.Port);
                AtlasEventLog.Write(errorMsg, exc, EventLogEntryType.Error);
                MessengerInstance.Send(new NotificationMessage<Exception>(exc, errorMsg), Constants.MessageToken.Error);
            }
            finally
            {
                if (proxy != null) ((IResilientProxy)proxy).CloseProxy();
            }
            return !hadErrors;
        }
    }

    /// <summary>
    /// Named bucket of service view models; the constructor is internal, so only this assembly
    /// creates groups.
    /// </summary>
    public class ServiceGroupingViewModel : ViewModelBase
    {
        public string GroupName { get; set; }
        public ObservableCollection<AtlasServiceViewModel> Services { get; private set; }
        internal ServiceGroupingViewModel ()
        {
            Services = new ObservableCollection < AtlasServiceViewModel > ();
        }
        public string HeaderBackgroundClr
        {
            // Read on demand: one fixed colour string when the group has services, the gray
            // colour's string when it is empty.
            get { return Services.Count > 0 ? "#FF38761D" : System.Windows.Media.Colors.Gray.ToString(); }
        }
    }
}
