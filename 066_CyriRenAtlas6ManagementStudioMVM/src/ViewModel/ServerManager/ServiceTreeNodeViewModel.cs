/*
 * Represents one service as a node under a server in the management tree, exposing start, stop,
 * restart, refresh, remove and uninstall commands that bind to the UI. Every command runs its work
 * through ServiceUtil, the remote proxies on the main view model or messenger messages, and
 * reports failures by logging them and sending an Error notification. ServiceStatus is the shared
 * state: its setter picks the node icon, and the Can* predicates decide from it which of start,
 * stop and restart are enabled. Name, Activated and InstanceName carry no fields of their own;
 * they read and write the settings held by the node's ServiceViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.MVM.Comparer;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{
    public class ServiceTreeNodeViewModel : BaseTreeNodeViewModel
    {
        /// <summary>
        /// WPF pack URIs to images in the Management Studio assembly; ServiceStatus assigns one of
        /// these three paths to ImageSource whenever the status is set.
        /// </summary>
        public const string UnreachableImagePath = "pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/images/Warning_16.png";
        public const string UntestedImagePath = "pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/images/Question_32.png";
        public const string OnlineImagePath = "pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/images/Online.png";

        /// <summary>
        /// Holds a single user-groups child node, added in the constructor, so the tree shows one
        /// expandable group entry beneath each service.
        /// </summary>
        private readonly ObservableCollection<ServiceUserGroupsTreeNodeViewModel> _serviceUserGroups;
        private readonly ServerTreeNodeViewModel _serverTreeNodeViewModel;
        private readonly ServiceViewModel _serviceVm;

        public ServiceViewModel ServiceVm { get { return _serviceVm; } }

        public ServerTreeNodeViewModel ServerTreeNodeVm { get { return _serverTreeNodeViewModel; } }

        /// <summary>
        /// Read through the service view model's settings on every access, so it reflects any
        /// Service object that RefreshService or other code has assigned there.
        /// </summary>
        public Service Service { get { return _serviceVm.ServiceSettings.Service; } }

        public ServiceTreeNodeViewModel(Service service, ServerTreeNodeViewModel serverTreeNodeViewModel)
            : base()
        {
            ParentViewModel = serverTreeNodeViewModel;
            _serverTreeNodeViewModel = serverTreeNodeViewModel;
            _serviceVm = new ServiceViewModel(service, this);
            _serviceUserGroups = new ObservableCollection<ServiceUserGroupsTreeNodeViewModel>();
            _serviceUserGroups.Add(new ServiceUserGroupsTreeNodeViewModel(this, service));
            // Going through the property setter sets the untested icon and already sends a
            // ServiceStatusChanged message while the node is still being built.
            ServiceStatus = ServiceStatusEnum.Untested;

            // Start, stop and restart get CanExecute predicates tied to ServiceStatus; remove,
            // uninstall and refresh are always enabled.
            StartServiceCommand = new RelayCommand(StartService, CanStartService);
            StopServiceCommand = new RelayCommand(StopService, CanStopService);
            RestartServiceCommand = new RelayCommand(RestartService, CanRestartService);
            RemoveServiceCommand = new RelayCommand(RemoveService);
            UninstallServiceCommand = new RelayCommand(UninstallService);
            RefreshServiceCommand = new RelayCommand(RefreshService);
        }

        private void UninstallService()
        {            
            // Only broadcasts the request on the ServiceUninstall token after confirmation; the
            // uninstall itself is left to whoever listens for that message.
            if (WpfMessageBoxHelper.ShowResult("Are you sure you want to uninstall this Service?", "Confirm",
                              MessageBoxButtonEnum.OKCancel, MessageBoxImageEnum.Question) == MessageBoxResultEnum.OK)
            {
                MessengerInstance.Send(Service, Constants.MessageToken.ServiceUninstall);
            }
        }

        private void RemoveService()
        {
            var result = WpfMessageBoxHelper.ShowResult("Are you sure you want to remove this Service?", "Confirm",
                          MessageBoxButtonEnum.OKCancel, MessageBoxImageEnum.Question);

            // Captured by both lambdas: the background task sets it and the continuation reads it,
            // which is safe because the continuation starts only after the task finishes.
            bool servicesRemoved = false;

            if (result == MessageBoxResultEnum.OK)
            {
                // Created before the task starts and disposed in the continuation, so the wait
                // cursor covers the whole remote call.
                var waitCursor = new WaitCursor(ViewModelLocator.MainStatic);

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // The remote call runs on a background task so the UI thread stays free
                        // while the server removes the service.
                        ViewModelLocator.MainStatic.Proxy.RemoveService(Service);
                        servicesRemoved = true;
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format("Problem encountered removing Service");
                        AtlasEventLog.Write(message, ex, EventLogEntryType.Error);
                        
                        MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, message),
                                                                        Constants.MessageToken.Error);
                    }
                }).ContinueWith(t =>
                {
                    if (servicesRemoved)
                    {
                        // ServiceRemoved is broadcast only after a successful remote call; a
                        // failure has already been reported on the Error token instead.
                        MessengerInstance.Send(Service, Constants.MessageToken.ServiceRemoved);
                    }

                    waitCursor.Dispose();
                    EventCompleted.Set();
                }, CancellationToken.None, TaskContinuationOptions.None, ViewModelLocator.MainStatic.TaskScheduler);
            }
        }

        private bool CanRestartService()
        {
            // Restart and stop are enabled only while the node is Online; start uses the inverse
            // test, so exactly one of those two groups is enabled at a time.
            return ServiceStatus == ServiceStatusEnum.Online;
        }

        private void RestartService()
        {
            try
            {
                using (new OverrideWaitCursor())
                {
                    // A true result marks the node Online and false marks it Offline; Offline
                    // falls into the setter's else branch and shows the untested image.
                    ServiceStatus = ServiceUtil.RestartService(Name, ServerTreeNodeVm.ServerName) ? ServiceStatusEnum.Online : ServiceStatusEnum.Offline;
                }
            }
            catch (Exception ex)
            {
                string message = "Failed to restart service";
                AtlasEventLog.Write(message, ex, EventLogEntryType.Error);
                
                MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, message),
                                                                        Constants.MessageToken.Error);
            }
        }

        private bool CanStopService()
        {
            return ServiceStatus == ServiceStatusEnum.Online;
        }

        private void StopService()
        {
            try
            {
                using (new OverrideWaitCursor())
                {
                    ServiceUtil.StopService(Name, ServerTreeNodeVm.ServerName);
                    // After a stop that returns without throwing, the status becomes Unreachable,
                    // which shows the warning icon and re-enables start.
                    ServiceStatus = ServiceStatusEnum.Unreachable;
                }
            }
            catch (Exception ex)
            {
                string message = "Failed to stop service";
                AtlasEventLog.Write(message, ex, EventLogEntryType.Error);
                
                MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, message),
                                                                        Constants.MessageToken.Error);
            }
        }

        private void StartService()
        {
            try
            {
                using (new OverrideWaitCursor())
                {
                    // If the start call returns false, ServiceStatus is left unchanged, so the
                    // icon and the enabled commands do not move.
                    if(ServiceUtil.StartService(Name, ServerTreeNodeVm.ServerName))
                    {
                        ServiceStatus = ServiceStatusEnum.Online;
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "Failed to start service";
                AtlasEventLog.Write(message, ex, EventLogEntryType.Error);
                
                MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, message),
                                                                        Constants.MessageToken.Error);
            }
        }

        private bool CanStartService()
        {
            // True for Untested, Offline and Unreachable alike, so start is offered whenever the
            // node is not known to be Online.
            return ServiceStatus != ServiceStatusEnum.Online;
        }

        /// <summary>
        /// Connects straight to the service's admin endpoint, pulls its name and configuration into
        /// the local Service and view models, pushes the result to the management server and
        /// refreshes licence state. Failures before the update stage mark the node Unreachable;
        /// failures during the update stage mark it Offline; only full success marks it Online and
        /// broadcasts ServiceRefreshed.
        /// </summary>
        private void RefreshService()
        {
            // Declared outside the try so the finally block can close whichever proxy is current
            // when the method leaves.
            IAdministrativeService adminProxy = null;
            bool success = false;
            Service service = _serviceVm.ServiceSettings.Service;
            try
            {
                using (new OverrideWaitCursor())
                {
                    adminProxy = ViewModelLocator.MainStatic.CreateServerServiceProxy(ServerTreeNodeVm.ServerName, service.Port, service.Domain, service.UserName, service.Password);
                    // The first connection error is held rather than thrown so that a pending new
                    // port can be tried before giving up.
                    Exception exception = null;
                    try
                    {
                        // Name is set as soon as the service answers, so the new name stays on the
                        // node even if a later step fails.
                        Name = adminProxy.GetServiceName();
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }

                    if(exception != null)
                    {
                        // NewPort is a pending port change; if the service answers on it, the old
                        // proxy is closed, the new one replaces it, and the port is saved to the
                        // settings and made active.
                        if (_serviceVm.NewPort != null)
                        {
                            var adminProxyNewPort = ViewModelLocator.MainStatic.CreateServerServiceProxy(ServerTreeNodeVm.ServerName, _serviceVm.NewPort.Value, service.Domain, service.UserName, service.Password);
                            try
                            {
                                Name = adminProxyNewPort.GetServiceName();
                                ((IResilientProxy)adminProxy).CloseProxy();
                                adminProxy = adminProxyNewPort;
                                exception = null;
                                _serviceVm.ServiceSettings.Port = _serviceVm.NewPort.Value;
                                _serviceVm.MakeNewServicePortActive();
                            }
                            catch { }
                        }
                    }


                    if(exception != null)
                    {
                        // Rethrown into the outer catch, which marks the node Unreachable and
                        // reports the stored port in its message.
                        throw exception;
                    }

                    var config = adminProxy.GetServerConfig();
                    // The generic Service fields are filled first; the switch below then copies
                    // the platform-specific fields, building a second view model from the same
                    // config for that purpose.
                    service.AssignFrom((ServiceConfigViewModel)ServiceConfigFactory.Create(config, _serviceVm));

                    switch (DataPlatforms.DataPlatformGroup(service.DataPlatform))
                    {
                        case DataPlatformGroup.AX:
                            ((ServiceConfigAXViewModel)_serviceVm.ServiceSettings.ServiceConfig).AssignFrom((ServiceConfigAXViewModel)ServiceConfigFactory.Create(config, _serviceVm));
                            ((AxService) service).AssignFrom((ServiceConfigAXViewModel) _serviceVm.ServiceSettings.ServiceConfig);
                            break;
                        case DataPlatformGroup.CRM:
                            ((ServiceConfigCRMViewModel)_serviceVm.ServiceSettings.ServiceConfig).AssignFrom((ServiceConfigCRMViewModel)ServiceConfigFactory.Create(config, _serviceVm));
                            ((CrmService) service).AssignFrom((ServiceConfigCRMViewModel) _serviceVm.ServiceSettings.ServiceConfig);
                            break;
                        case DataPlatformGroup.DB:
                            ((ServiceConfigDBViewModel)_serviceVm.ServiceSettings.ServiceConfig).AssignFrom((ServiceConfigDBViewModel)ServiceConfigFactory.Create(config, _serviceVm));
                            // Only the DB group also copies the back-end server name, taken from
                            // the config's DBServerName.
                            service.BackendServerName = ((IServiceConfigData)config).DBServerName;
                            ((DbService)service).AssignFrom((ServiceConfigDBViewModel)_serviceVm.ServiceSettings.ServiceConfig);
                            break;
                        case DataPlatformGroup.HubSpot:
                            ((ServiceConfigHubSpotViewModel)_serviceVm.ServiceSettings.ServiceConfig).AssignFrom((ServiceConfigHubSpotViewModel)ServiceConfigFactory.Create(config, _serviceVm));
                            ((HubSpotService) service).AssignFrom((ServiceConfigHubSpotViewModel) _serviceVm.ServiceSettings.ServiceConfig);
                            break;
                        case DataPlatformGroup.OData:
                            ((ServiceConfigODataViewModel)_serviceVm.ServiceSettings.ServiceConfig).AssignFrom((ServiceConfigODataViewModel)ServiceConfigFactory.Create(config, _serviceVm));
                            ((ODataService)service).AssignFrom((ServiceConfigODataViewModel)_serviceVm.ServiceSettings.ServiceConfig);
                            break;
                        case DataPlatformGroup.OLAP:
                            ((ServiceConfigOLAPViewModel)_serviceVm.ServiceSettings.ServiceConfig).AssignFrom((ServiceConfigOLAPViewModel)ServiceConfigFactory.Create(config, _serviceVm));
                            ((OlapService)service).AssignFrom((ServiceConfigOLAPViewModel)_serviceVm.ServiceSettings.ServiceConfig);
                            break;
                        default:
                            // An unrecognised platform group throws inside the outer try, so the
                            // node ends up Unreachable rather than Offline.
                            throw new Exception("Service tree node unsupported DataPlatformGroup.");
                    }

                    // From here on errors are caught by the inner handler, so the admin endpoint
                    // counts as reached and a failure only sets Offline.
                    service.ConnectionSettings = config.ConnectionSettings;
                    try
                    {
                        // Services listed by the management server, keyed by server name;
                        // ToDictionary throws if two entries share a server name, which lands in
                        // the inner catch.
                        var allServices = ViewModelLocator.MainStatic.Proxy.GetServices().ToDictionary(serv => serv.ServerName, serv => serv.Services);
                        if (allServices.ContainsKey(service.Server.ServerName) &&
                            allServices[service.Server.ServerName].FirstOrDefault(s => s.Id == service.Id) != null)
                        {
                            // UploadTimeout is taken from the management server's stored record
                            // for this service id, overriding the value that came with the
                            // service's own config; if no record matches, the config value stays.
                            service.ConnectionSettings.UploadTimeout = allServices[service.Server.ServerName].FirstOrDefault(s => s.Id == service.Id).ConnectionSettings.UploadTimeout;
                        }

                        ViewModelLocator.MainStatic.Proxy.UpdateService(service);

                        //Update our License status in service view model
                        var newService = ((IServerLicensing)ViewModelLocator.MainStatic.Proxy).ConnectToAtlasServerService(service.Id);
                        // A null result from the licensing call is turned into an exception so the
                        // refresh counts as failed and the node becomes Offline.
                        if(newService == null)
                        {
                            throw new Exception("Unable to connect to service " + service.Name);
                        }

                        Activated = newService.Activated;
                        service.LicenseError = newService.LicenseError;

                        success = true;
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format("Unexpected exception");
                        AtlasEventLog.Write(message, ex, EventLogEntryType.Error);
                        
                        MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, message),
                                                                                Constants.MessageToken.Error);
                    }

                    // Raised unconditionally so bindings re-read Name even when the setter saw no
                    // change.
                    RaisePropertyChanged(NamePropertyName);
                    ServiceStatus = success ? ServiceStatusEnum.Online : ServiceStatusEnum.Offline;
                }
            }
            catch (Exception ex)
            {
                ServiceStatus = ServiceStatusEnum.Unreachable;
                string message = string.Format("Failed to connect to {0}:{1}", ServerTreeNodeVm.ServerName, service.Port);
                AtlasEventLog.Write(message, ex, EventLogEntryType.Error);
                
                MessengerInstance.Send<NotificationMessage<Exception>>(new NotificationMessage<Exception>(ex, message),
                                                                        Constants.MessageToken.Error);
            }
            finally
            {
                // Closes the proxy on every exit path, whichever port it ended up pointing at.
                if (adminProxy != null)
                {
                    ((IResilientProxy)adminProxy).CloseProxy();
                }
            }


            
            if (success)
            {
                // Broadcast only after a full success and after the proxy has been closed.
                MessengerInstance.Send(service, Constants.MessageToken.ServiceRefreshed);
            }
        
        }

        public ObservableCollection<ServiceUserGroupsTreeNodeViewModel> ServiceUserGroups
        {
            get
            {
                return _serviceUserGroups;
            }
        }

        public string InstanceName
        {
            get { return _serviceVm.ServiceSettings.InstanceName; }
            set
            {
                _serviceVm.ServiceSettings.InstanceName = value;
                // Raised on every assignment, with no equality check as Name and Activated have.
                RaisePropertyChanged(() => InstanceName);
            }
        }

        public string HashCode
        {
            // Joins the hash codes of the node, its view model and the settings, for example
            // "101,202,303", so a different value in any part shows which object instance changed.
            get { return GetHashCode() + "," + _serviceVm.GetHashCode() + "," + _serviceVm.ServiceSettings.GetHashCode(); }
        }

        public const string NamePropertyName = "Name";
        public string Name
        {
            get
            {
                return _serviceVm.ServiceSettings.ServiceName;
            }
            set
            {
                // The equality check avoids a change notification when a refresh returns the same
                // name.
                if (_serviceVm.ServiceSettings.ServiceName != value)
                {
                    _serviceVm.ServiceSettings.ServiceName = value;
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        public const string ActivatedPropertyName = "Activated";
        public bool Activated
        {
            get
            {
                return _serviceVm.ServiceSettings.IsActivated;
            }
            set
            {
                if (_serviceVm.ServiceSettings.IsActivated != value)
                {
                    _serviceVm.ServiceSettings.IsActivated = value;
                    RaisePropertyChanged(() => Activated);
                }
            }       
        }

        private string _imageSource;
        public string ImageSource
        {
            get { return _imageSource; }
            private set
            {
                if (_imageSource != value)
                {
                    _imageSource = value;
                    RaisePropertyChanged(() => ImageSource);
                }
            }
        }
        private ServiceStatusEnum _serviceStatus;
        /// <summary>
        /// The setter has no equality check: every assignment, even of the same value, resets the
        /// icon, raises the change and sends a ServiceStatusChanged message.
        /// </summary>
        public ServiceStatusEnum ServiceStatus
        {
            get { return _serviceStatus; }
            set
            {
                _serviceStatus = value;
                // Online and Unreachable have their own icons; every other status, including
                // Offline, shows the untested question-mark image.
                if (_serviceStatus == ServiceStatusEnum.Online)
                {
                    ImageSource = OnlineImagePath;
                }
                else if (_serviceStatus == ServiceStatusEnum.Unreachable)
                {
                    ImageSource = UnreachableImagePath;
                }
                else
                {
                    ImageSource = UntestedImagePath;
                }
                RaisePropertyChanged(() => ServiceStatus);

                // The message is sent from a task on the default scheduler, so receivers are
                // called off the UI thread and the setter returns without waiting for them.
                Task.Factory.StartNew(()=>MessengerInstance.Send(Service, Constants.MessageToken.ServiceStatusChanged),
                    CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);

            }
        }


        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);
                    // Only the change to selected sends a message; it names this node as sender
                    // and the service view model as content so the additional-properties pane can
                    // switch to it.
                    if (_isSelected)
                    {
                        var message = new NotificationMessage<ViewModelBase>(this, _serviceVm, null);
                        MessengerInstance.Send(message, Constants.MessageToken.ChangeAdditionalPropertiesView);
                    }
                }
            }
        }

        /// <summary>
        /// Bound by the view; set once in the constructor and never replaced.
        /// </summary>
        public RelayCommand StartServiceCommand { get; private set; }
        public RelayCommand StopServiceCommand { get; private set; }

        public RelayCommand RestartServiceCommand { get; private set; }

        public RelayCommand RemoveServiceCommand { get; private set; }

        public RelayCommand UninstallServiceCommand { get; private set; }

        public RelayCommand RefreshServiceCommand { get; private set; }
    }
}
