/*
 * Wraps one Service record as an editable properties page. Most properties read and write straight
 * through to the Service object and raise change notifications. A few settings are also pushed
 * into a platform-specific config view model built by ServiceConfigFactory. Status and online-user
 * counts arrive through the messenger: refresh and status messages re-query the server tree for a
 * view model with the same service name, and online-user list changes recount the users tied to
 * this service. AssignFrom copies another instance's values, including its config page, into this
 * one, and two commands ask the UI to navigate to the service's server or to the service itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class AtlasServiceViewModel : PropertiesPageViewModelBase
    {
        /// <summary>
        /// The wrapped record; the properties below mutate its fields directly.
        /// </summary>
        private readonly Service _service = null;
        /// <summary>
        /// Platform-specific config page. It may be null, which is why the setters that mirror
        /// values into it check first and why AssignFrom creates one when it is missing.
        /// </summary>
        private IServiceConfigViewModel _serviceConfig = null;

        /// <summary>
        /// Read from the main locator on each access rather than stored.
        /// </summary>
        private IManagementService Proxy { get { return ViewModelLocator.MainStatic.Proxy; } }

        internal AtlasServiceViewModel(Service service, ServiceViewModel serviceViewModel = null)
        {
            _service = service;
            // The factory receives the tree's service view model when one is passed; the parameter
            // defaults to null.
            _serviceConfig = ServiceConfigFactory.CreateServiceConfigViewModel(service, serviceViewModel);

            // These handlers stay registered for the life of this instance. The status-changed
            // handler ignores which service changed and re-reads its own status every time.
            MessengerInstance.Register<Service>(this, Constants.MessageToken.ServiceRefreshed, OnServiceRefreshed);
            MessengerInstance.Register<List<User>>(this, Constants.MessageToken.OnOnlineUserListChanged, OnlineUserListChanged);
            MessengerInstance.Register<Service>(this, Constants.MessageToken.ServiceStatusChanged, svc =>
            {
                SetStatusImageSource();
            });

            // Seeds the status icon at construction; if the server tree gives no match,
            // ServiceStatusImgSrc stays null.
            SetStatusImageSource();
            NavigateToServerCommand = new RelayCommand(() =>
            {
                // The receiver gets the server name as content and the data platform in Tag.
                var msg = new AtlasNotificationMessage<String>(_service.Server.ServerName);
                msg.Tag = _service.DataPlatform;
                MessengerInstance.Send<AtlasNotificationMessage<String>>(msg, Constants.MessageToken.NavigateToServer);
            });
            NavigateToServiceCommand = new RelayCommand(() =>
            {
                // The service is identified by its Guid in string form.
                MessengerInstance.Send<String>(_service.Id.ToString(), Constants.MessageToken.NavigateToService);
            });
        }

        private IList<ServerTreeNodeViewModel> GetAllServers()
        {
            // Whoever handles GetAllServers is expected to invoke the callback with the tree.
            // MvvmLight delivers Send synchronously, so servers is filled before the return if a
            // recipient calls back; with no recipient it stays null.
            IList<ServerTreeNodeViewModel> servers = null;
            MessengerInstance.Send<NotificationMessageAction<List<ServerTreeNodeViewModel>>>
                (
                    new NotificationMessageAction<List<ServerTreeNodeViewModel>>(
                    null,
                    s =>
                    {
                        servers = s;
                    }),
                    Constants.MessageToken.GetAllServers
                );
            return servers;
        }

        private void SetStatusImageSource()
        {
            var servers = GetAllServers();
            if (servers != null)
            {
                // Searches every server's service list and takes the first view model whose Name
                // equals this service's name. If two servers host services with the same name, the
                // first server in list order wins.
                var service = servers.SelectMany(s =>
                    s.ServiceViewModelList.Where(s2 => s2.Name == _service.Name)
                    ).FirstOrDefault();
                if (service != null)
                {
                    // Both values are copied only on a match; otherwise the previous icon and
                    // status remain.
                    ServiceStatusImgSrc = service.ImageSource;
                    ServiceStatus = service.ServiceStatus;
                }
            }
        }

        /// <summary>
        /// Copies go through the public setters, so each one raises its own notification. Port,
        /// EnableLogging, EnableUpload, AuthenticationRequired and SaveCache are also written into
        /// the current config page before that page is updated below.
        /// </summary>
        public void AssignFrom(AtlasServiceViewModel other)
        {
            Id = other.Id;
            ServerName = other.ServerName;
            ServiceName = other.ServiceName;
            InstanceName = other.InstanceName;
            Port = other.Port;
            EnableLogging = other.EnableLogging;
            EnableUpload = other.EnableUpload;
            DataPlatform = other.DataPlatform;
            Domain = other.Domain;
            UserName = other.UserName;
            Password = other.Password;
            IsActivated = other.IsActivated;
            ServiceStatusImgSrc = other.ServiceStatusImgSrc;
            ServiceStatus = other.ServiceStatus;
            AuthenticationRequired = other.AuthenticationRequired;
            SaveCache = other.SaveCache;

            // With no config page, a fresh one is made for the other service's platform instead of
            // copying the other's config settings.
            if (_serviceConfig == null)
            {
                _serviceConfig = ServiceConfigFactory.Create(other.DataPlatform);
            }
            else
            {
                // The group comes from the other instance. Each cast requires both config pages to
                // be of that group's type, and it throws InvalidCastException if this page was
                // built for a different group. Groups without a case leave the config untouched.
                switch (DataPlatforms.DataPlatformGroup(other.DataPlatform))
                {
                    case DataPlatformGroup.AX:
                        var thisAX = (ServiceConfigAXViewModel)_serviceConfig;
                        var otherAX = (ServiceConfigAXViewModel)other.ServiceConfig;
                        thisAX.AssignFrom(otherAX);
                        break;
                    case DataPlatformGroup.DB:
                        var thisDB = (ServiceConfigDBViewModel)_serviceConfig;
                        var otherDB = (ServiceConfigDBViewModel)other.ServiceConfig;
                        thisDB.AssignFrom(otherDB);
                        break;
                    case DataPlatformGroup.OLAP:
                        var thisOLAP = (ServiceConfigOLAPViewModel)_serviceConfig;
                        var otherOLAP = (ServiceConfigOLAPViewModel)other.ServiceConfig;
                        thisOLAP.AssignFrom(otherOLAP);
                        break;
                    case DataPlatformGroup.CRM:
                        var thisCRM = (ServiceConfigCRMViewModel)_serviceConfig;
                        var otherCRM = (ServiceConfigCRMViewModel)other.ServiceConfig;
                        thisCRM.AssignFrom(otherCRM);
                        break;
                    case DataPlatformGroup.HubSpot:
                        var thisHubSpot = (ServiceConfigHubSpotViewModel)_serviceConfig;
                        var otherHubSpot = (ServiceConfigHubSpotViewModel)other.ServiceConfig;
                        thisHubSpot.AssignFrom(otherHubSpot);
                        break;
                    case DataPlatformGroup.OData:
                        var thisODATA = (ServiceConfigODataViewModel)_serviceConfig;
                        var otherODATA = (ServiceConfigODataViewModel)other.ServiceConfig;
                        thisODATA.AssignFrom(otherODATA);
                        break;
                }
            }

            // Setting LicenseKey also refreshes IsActivatedAndHasLicenseKey. The remaining fields
            // are written to the Service directly, so they raise no notifications.
            LicenseKey = other.LicenseKey;
            _service.LicenseError = other.Service.LicenseError;
            _service.Server = other.Service.Server;
            _service.UserGroups = other.Service.UserGroups;
            _service.ConnectionSettings = other.Service.ConnectionSettings;
        }

        /// <summary>
        /// The setter replaces the config page without raising a change notification.
        /// </summary>
        public IServiceConfigViewModel ServiceConfig
        {
            get
            {
                return _serviceConfig;
            }
            set
            {
                _serviceConfig = value;
            }
        }

        private void OnServiceRefreshed(Service service)
        {
            // Matches by name, not Id, just as the status lookup does.
            if (service.Name == _service.Name)
            {
                SetStatusImageSource();
            }
        }

        /// <summary>
        /// Requests the current online-user list; the recipient calls back into the list overload
        /// below.
        /// </summary>
        private void RefreshOnlineUsers()
        {
            MessengerInstance.Send<NotificationMessageAction<List<User>>>(new NotificationMessageAction<List<User>>(null, RefreshOnlineUsers), Constants.MessageToken.GetOnlineUsers);
        }

        private void OnlineUserListChanged(List<User> userList)
        {
            RefreshOnlineUsers(userList);
        }

        /// <summary>
        /// userList must be non-null. OData services skip counting and keep their previous
        /// ActiveUsers value. The field is reset and counted without going through the setter, so
        /// exactly one notification is raised afterwards, even when the count is unchanged.
        /// </summary>
        private void RefreshOnlineUsers(IList<User> userList)
        {
            if (_service.DataPlatform != DataPlatform.OData)
            {
                _activeUsers = 0;
                foreach (User user in userList)
                {
                    if (IsUserForThisService(user))
                        _activeUsers++;
                }
                RaisePropertyChanged(() => ActiveUsers);
            }
        }

        /// <summary>
        /// A user belongs to this service when its ServiceId matches, or else when both server name
        /// and port match. Example: ServerPort "8080" on the same server name as a service on port
        /// 8080 matches. An unparsable port becomes 0 and matches only a service on port 0.
        /// </summary>
        private Boolean IsUserForThisService(User user)
        {
            if (user.ServiceId == _service.Id)
                return true;

            int userPort;
            Int32.TryParse(user.ServerPort, out userPort);
            // When the service has no server, only the ServiceId test can succeed.
            return _service.Server != null && user.ServerName == _service.Server.ServerName && userPort == _service.Port;
        }

        public override string ToString()
        {
            return _service.ToString();
        }

        public Service Service { get { return _service; } }

        /// <summary>
        /// Returns null when no service is wrapped.
        /// </summary>
        public string ServiceTypeDescription
        {
            get
            {
                if (_service == null)
                    return null;
                return DataPlatforms.DataPlatformTitle[_service.DataPlatform];
            }
        }

        private String _serviceStatusImgSrc;
        public String ServiceStatusImgSrc
        {
            get
            {
                return _serviceStatusImgSrc;
            }
            set
            {
                if (_serviceStatusImgSrc != value)
                {
                    _serviceStatusImgSrc = value;
                    RaisePropertyChanged(() => ServiceStatusImgSrc);
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; SetStatusImageSource and AssignFrom set
        /// it together with the icon.
        /// </summary>
        public ServiceStatusEnum ServiceStatus { get; set; }

        /// <summary>
        /// Reads as an empty string when the service has no server. The setter does nothing in that
        /// case, so the name cannot be set until a server is attached.
        /// </summary>
        public string ServerName
        {
            get
            {
                if (_service.Server == null)
                    return "";
                return _service.Server.ServerName;
            }
            set
            {
                if (_service.Server != null && _service.Server.ServerName != value)
                {
                    _service.Server.ServerName = value;
                    RaisePropertyChanged(() => ServerName);
                }
            }
        }

        /// <summary>
        /// Renaming changes the key that status lookup and refresh matching compare against.
        /// </summary>
        public String ServiceName
        {
            get
            {
                return _service.Name;
            }
            set
            {
                if (_service.Name != value)
                {
                    _service.Name = value;
                    RaisePropertyChanged(() => ServiceName);
                }
            }
        }

        public String InstanceName
        {
            get
            {
                return _service.InstanceName;
            }
            set
            {
                if (_service.InstanceName != value)
                {
                    _service.InstanceName = value;
                    RaisePropertyChanged(() => InstanceName);
                }
            }
        }

        public Boolean IsActivated
        {
            get
            {
                return _service.Activated;
            }
            set
            {
                if (_service.Activated != value)
                {
                    _service.Activated = value;
                    RaisePropertyChanged(() => IsActivated);
                    RaisePropertyChanged(() => IsActivatedAndHasLicenseKey);                                // need to refresh since this one depends on IsActivated
                }
            }
        }

        public String LicenseKey
        {
            get
            {
                return _service.LicenseKey;
            }
            set
            {
                if (_service.LicenseKey != value)
                {
                    _service.LicenseKey = value;
                    RaisePropertyChanged(() => LicenseKey);
                    RaisePropertyChanged(() => IsActivatedAndHasLicenseKey);     // need to refresh since this one depends on LicenseKey
                }
            }
        }

        /// <summary>
        /// Example: Activated with a key of only spaces gives false; Activated with any non-blank
        /// key gives true.
        /// </summary>
        public Boolean IsActivatedAndHasLicenseKey
        {
            get
            {
                return _service.Activated && (!String.IsNullOrWhiteSpace(_service.LicenseKey));
            }
        }

        public Guid Id
        {
            get
            {
                return _service.Id;
            }
            set
            {
                if (_service.Id != value)
                {
                    _service.Id = value;
                    RaisePropertyChanged(() => Id);
                }
            }
        }

        public int Port
        {
            get
            {
                return _service.Port;
            }
            set
            {
                if (_service.Port != value)
                {
                    _service.Port = value;
                    // Keeps the config page's string copy of the port in step when a config page
                    // is present.
                    if (_serviceConfig != null)
                        _serviceConfig.ServicePort = Port.ToString();
                    RaisePropertyChanged(() => Port);
                }
            }
        }

        public Boolean EnableLogging
        {
            get
            {
                return _service.EnableLogging;
            }
            set
            {
                if (_service.EnableLogging != value)
                {
                    _service.EnableLogging = value;
                    // Like Port, the value is mirrored into the config page when one exists.
                    if (_serviceConfig != null)
                        _serviceConfig.LoggingEnabled = value;
                    RaisePropertyChanged(() => EnableLogging);
                }
            }
        }

        public Boolean EnableUpload
        {
            get
            {
                return _service.EnableUpload ;
            }
            set
            {
                if (_service.EnableUpload != value)
                {
                    _service.EnableUpload = value;
                    // Mirrored into the config page the same way as EnableLogging.
                    if (_serviceConfig != null)
                        _serviceConfig.UploadEnabled = value;
                    RaisePropertyChanged(() => EnableUpload);
                }
            }
        }

        public DataPlatform DataPlatform
        {
            get
            {
                return _service.DataPlatform;
            }
            set
            {
                if (_service.DataPlatform != value)
                {
                    _service.DataPlatform = value;
                    RaisePropertyChanged(() => DataPlatform);
                }
            }
        }

        public String DataPlatformString
        {
            get
            {
                return DataPlatforms.DataPlatformTitle[_service.DataPlatform];
            }
        }

        /// <summary>
        /// Computed on each read. Changing DataPlatform raises no notification for this property or
        /// for IsAllowedUpload.
        /// </summary>
        public DataPlatformGroup DataPlatformGroup
        {
            get
            {
                return DataPlatforms.DataPlatformGroup(this.DataPlatform);
            }
        }

        /// <summary>
        /// True for the AX, CRM, DB, OData and HubSpot groups; OLAP and any other group give false.
        /// </summary>
        public Boolean IsAllowedUpload
        {
            get
            {
                return DataPlatformGroup == DataPlatformGroup.AX ||
                    DataPlatformGroup == DataPlatformGroup.CRM ||
                    DataPlatformGroup == DataPlatformGroup.DB  ||
                    DataPlatformGroup == DataPlatformGroup.OData ||
                    DataPlatformGroup == DataPlatformGroup.HubSpot;
            }
        }

        /// <summary>
        /// These timeout properties dereference ConnectionSettings, which must be non-null.
        /// </summary>
        public TimeSpan OpenTimeout
        {
            get
            {
                return _service.ConnectionSettings.OpenTimeout;
            }
            set
            {
                if (_service.ConnectionSettings.OpenTimeout != value)
                {
                    _service.ConnectionSettings.OpenTimeout = value;
                    RaisePropertyChanged(() => OpenTimeout);
                }
            }
        }
        public TimeSpan CloseTimeout
        {
            get
            {
                return _service.ConnectionSettings.CloseTimeout;
            }
            set
            {
                if (_service.ConnectionSettings.CloseTimeout != value)
                {
                    _service.ConnectionSettings.CloseTimeout = value;
                    RaisePropertyChanged(() => CloseTimeout);
                }
            }
        }
        public TimeSpan SendTimeout
        {
            get
            {
                return _service.ConnectionSettings.SendTimeout;
            }
            set
            {
                if (_service.ConnectionSettings.SendTimeout != value)
                {
                    _service.ConnectionSettings.SendTimeout = value;
                    RaisePropertyChanged(() => SendTimeout);
                }
            }
        }

        public TimeSpan ReceiveTimeout
        {
            get
            {
                return _service.ConnectionSettings.ReceiveTimeout;
            }
            set
            {
                if (_service.ConnectionSettings.ReceiveTimeout != value)
                {
                    _service.ConnectionSettings.ReceiveTimeout = value;
                    RaisePropertyChanged(() => ReceiveTimeout);
                }
            }
        }

        public TimeSpan UploadTimeout
        {
            get
            {
                return _service.ConnectionSettings.UploadTimeout;
            }
            set
            {
                if (_service.ConnectionSettings.UploadTimeout != value)
                {
                    _service.ConnectionSettings.UploadTimeout = value;
                    RaisePropertyChanged(() => UploadTimeout);
                }
            }
        }

        public int MaxReceivedMessageSize
        {
            get
            {
                // Converts the stored size to int with Convert.ToInt32.
                return Convert.ToInt32(_service.ConnectionSettings.MaxReceivedMessageSize);
            }
            set
            {
                // Only MaxReceivedMessageSize is compared, yet the one value feeds all eight size
                // and reader-quota settings, so they match after every set here. Example: setting
                // 65536 makes MaxBufferSize, ReaderQuotasMaxDepth and the rest all 65536.
                if (_service.ConnectionSettings.MaxReceivedMessageSize != value)
                {
                    _service.ConnectionSettings.MaxReceivedMessageSize = value;
                    _service.ConnectionSettings.MaxBufferPoolSize = value;
                    _service.ConnectionSettings.MaxBufferSize = value;
                    _service.ConnectionSettings.ReaderQuotasMaxArrayLength = value;
                    _service.ConnectionSettings.ReaderQuotasMaxBytesPerRead = value;
                    _service.ConnectionSettings.ReaderQuotasMaxDepth = value;
                    _service.ConnectionSettings.ReaderQuotasMaxNameTableCharCount = value;
                    _service.ConnectionSettings.ReaderQuotasMaxStringContentLength = value;
                    RaisePropertyChanged(() => MaxReceivedMessageSize);
                }
            }
        }

        public String Domain
        {
            get
            {
                return _service.Domain;
            }
            set
            {
                if (_service.Domain != value)
                {
                    _service.Domain = value;
                    RaisePropertyChanged(() => Domain);
                }
            }
        }

        public String UserName
        {
            get
            {
                return _service.UserName;
            }
            set
            {
                if (_service.UserName != value)
                {
                    _service.UserName = value;
                    RaisePropertyChanged(() => UserName);
                }
            }
        }

        public String Password
        {
            get
            {
                return _service.Password;
            }
            set
            {
                if (_service.Password != value)
                {
                    _service.Password = value;
                    RaisePropertyChanged(() => Password);
                }
            }
        }

        /// <summary>
        /// Counted by RefreshOnlineUsers, which writes this field directly.
        /// </summary>
        private int _activeUsers = 0;
        public int ActiveUsers
        {
            get
            {
                return _activeUsers;
            }
            set
            {
                if (_activeUsers != value)
                {
                    _activeUsers = value;
                    RaisePropertyChanged(() => ActiveUsers);
                }
            }
        }

        /// <summary>
        /// Nothing in this class computes this value; it is only held and announced.
        /// </summary>
        private int _maxAllowedUsers;
        public int MaxAllowedUsers
        {
            get
            {
                return _maxAllowedUsers;
            }
            set
            {
                if (_maxAllowedUsers != value)
                {
                    _maxAllowedUsers = value;
                    RaisePropertyChanged(() => MaxAllowedUsers);
                }
            }
        }

        /// <summary>
        /// Stored as a string separately from Port and not kept in step with it.
        /// </summary>
        private string _serverPort;
        public string ServerPort
        {
            get { return _serverPort; }
            set
            {
                if (_serverPort != value)
                {
                    _serverPort = value;
                    RaisePropertyChanged(() => ServerPort);
                }
            }
        }

        /// <summary>
        /// Both commands are created in the constructor and have no CanExecute condition, so they
        /// are always enabled.
        /// </summary>
        public RelayCommand NavigateToServerCommand { get; private set;}
        public RelayCommand NavigateToServiceCommand { get; private set; }


        public bool AuthenticationRequired
        {
            get
            {
                return _service.AuthenticationRequired;
            }
            set
            {
                if (_service.AuthenticationRequired != value)
                {
                    _service.AuthenticationRequired = value;
                    // Mirrored into the config page like EnableLogging.
                    if (_serviceConfig != null)
                        _serviceConfig.AuthenticationRequired = value;
                    RaisePropertyChanged(() => AuthenticationRequired);
                }
            }
        }

        public bool SaveCache
        {
            get
            {
                return _service.SaveCache;
            }
            set
            {
                if (_service.SaveCache != value)
                {
                    _service.SaveCache = value;
                    // Like AuthenticationRequired, the config page gets the same value.
                    if (_serviceConfig != null)
                        _serviceConfig.SaveCache = value;
                    RaisePropertyChanged(() => SaveCache);
                }
            }
        }
    }
}
