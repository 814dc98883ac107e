/*
 * Runs a single-instance WCF management service that holds one management client session, a
 * catalog of servers and their services, a set of user groups and the service's configuration. The
 * constructor loads the configuration, then the user groups, then the servers, and only after that
 * resolves the licensing component and hands it this instance. Licensing and event calls are
 * passed on to that component and to a shared callbacks object. Every change to servers or user
 * groups rewrites the whole collection through AtlasFile. Adding or removing servers or services
 * also reconnects the server services, and user access is worked out by matching the user against
 * group members and the group ids linked to each service.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Comparer;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;

using Unity;
using Unity.Resolution;
using System.Configuration;
using System.ServiceModel.Configuration;
using User = CyriRen.Atlas6.ManagementServiceLibrary.Shared.User;
using LicensingUser = CyriRen.Atlas6.Common.LicensingUtilities.User;

namespace CyriRen.Atlas6.ManagementServiceLibrary
{
    /// <summary>
    /// One instance serves every client call, so the session fields, server catalog and user-group
    /// dictionary below are shared by all callers for as long as the host runs.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ManagementService : IManagementService, IServerLicensing, IManagementServiceCallbacks
    {
        #region Private Members

        /// <summary>
        /// Id of the one client session that holds the management connection, or null when no
        /// client holds it. ConnectToMgtService sets it and DisconnectFromMgtService clears it.
        /// </summary>
        private string _clientSessionId;
        /// <summary>
        /// User name given by the session holder; ConnectToMgtService hands it back through its out
        /// parameter to a caller that is refused.
        /// </summary>
        private string _clientSessionUserName;
        /// <summary>
        /// Built by LoadConfiguration from the app config port and Config.xml, and replaced as a
        /// whole by UpdateConfig.
        /// </summary>
        private ManagementServiceConfig _config;
        /// <summary>
        /// Receives every Subscribe, Unsubscribe and RaiseEvent call made here. It is created
        /// before the load methods run, so their error events already have a target.
        /// </summary>
        private readonly IManagementServiceCallbacks _callback;
        private readonly IUnityContainer _container;
        /// <summary>
        /// Folder that ConfigFilename combines with Config.xml.
        /// </summary>
        private readonly string _directoryPath;
        /// <summary>
        /// Component that most licensing and usage members pass their calls to. It is resolved last
        /// in the constructor, with this instance passed in.
        /// </summary>
        private readonly IServerLicensing _serverLicensing;
        /// <summary>
        /// Server catalog keyed by server name, ignoring case, so "ALPHA" and "alpha" are the same
        /// entry. LoadServers replaces the dictionary but keeps the same comparer.
        /// </summary>
        private Dictionary<string, Server> _servers = new Dictionary<string, Server>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// User groups keyed by their Id; services refer to them through the Guid lists in
        /// Service.UserGroups.
        /// </summary>
        private Dictionary<Guid, UserGroup> _userGroups = new Dictionary<Guid, UserGroup>();

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Sets no fields except the two dictionaries. Members that use licensing, callbacks,
        /// configuration or the config file need the directory constructor instead.
        /// </summary>
        public ManagementService()
        {
        }

        public ManagementService(string directoryPath, IUnityContainer container = null)
        {
            // Without a container, the service builds its own and maps the default licensing and
            // administrative-service types, so the Resolve call at the end can build them.
            if (container == null)
            {
                 _container = new UnityContainer();
                _container.RegisterType<IServerLicensing, ServerLicensing>();
                _container.RegisterType<IAdministrativeService, AdministrativeServiceResilientProxy>();
            }
            else
            {
                _container = container;
            }

            _directoryPath = directoryPath;
            _callback = new ManagementServiceCallbacks();
            // Loads in a fixed order: configuration, then user groups, then servers. Each loader
            // rethrows on failure, so the constructor fails if any settings source cannot be read.
            LoadConfiguration();
            LoadUserGroups();
            LoadServers();
            // Unity matches ParameterOverride by parameter name, so these three names must match
            // the constructor parameters of the type mapped to IServerLicensing. That type gets
            // this instance, the same callback object and the same container.
            _serverLicensing = _container.Resolve<IServerLicensing>(new ParameterOverride("managementService", this),
                new ParameterOverride("callback", _callback), new ParameterOverride("container", _container));
        }

        #endregion Constructor

        #region Implementation of IManagementService

        /// <summary>
        /// Hands out the single management slot. Example: session "A" holds it. "B" calls without
        /// forceTakeover and gets false, with currentUserName set to A's user. "B" calls with
        /// forceTakeover, so LicenseRemovedFromPool is raised and B takes the slot. "A" calling
        /// again without forcing while holding the slot gets true with no change. A null or empty
        /// id always gets false and a null currentUserName.
        /// </summary>
        public bool ConnectToMgtService(string clientSessionId, string userName, bool forceTakeover, out string currentUserName)
        {
            bool isConnected = false;
            currentUserName = null;
            if (!string.IsNullOrEmpty(clientSessionId))
            {
                // The slot is taken when it is free or when the caller forces it.
                if (forceTakeover || _clientSessionId == null)
                {
                    if (forceTakeover && (_clientSessionId != null))
                    {
                        // The event is raised only when a different session is pushed out, not
                        // when the holder forces a reconnect. Its arguments are the old session id
                        // and the new caller's user name.
                        if (clientSessionId != _clientSessionId)
                        {
                            RaiseEvent(EventType.LicenseRemovedFromPool, 
                                new List<object>() {_clientSessionId, userName});
                        }
                    }
                    _clientSessionId = clientSessionId;
                    _clientSessionUserName = userName;
                    isConnected = true;
                }
                else
                {
                    // The current holder reconnecting succeeds; anyone else is told who holds the
                    // slot and stays out.
                    if (clientSessionId == _clientSessionId)
                    {
                        isConnected = true;
                    }
                    else
                    {
                        currentUserName = _clientSessionUserName;
                    }
                }
            }
            return isConnected;
        }

        /// <summary>
        /// Relative name passed to AtlasFile together with the user IO location when user groups
        /// are loaded and saved.
        /// </summary>
        private static string UserGroupFilename
        {
            get
            {
                return Path.Combine("ServerManager", "UserGroups");
            }
        }

        /// <summary>
        /// Plain equality, so a null argument matches when no session holds the slot.
        /// </summary>
        public bool IsCurrentClientSession(string clientSessionId)
        {
            return _clientSessionId == clientSessionId;
        }

        /// <summary>
        /// Only the holder can release the slot; any other id leaves the session unchanged.
        /// </summary>
        public void DisconnectFromMgtService(string clientSessionId)
        {
            if (_clientSessionId == clientSessionId)
            {
                _clientSessionId = _clientSessionUserName = null;
            }
        }

        public void ConnectToAtlasServerServices()
        {
            _serverLicensing.ConnectToAtlasServerServices();
        }

        public Service ConnectToAtlasServerService(Guid serviceId)
        {
            return _serverLicensing.ConnectToAtlasServerService(serviceId);
        }

        #endregion Implementation of IManagementService

        #region Implementation of IServerLicensing

        /// <summary>
        /// Each IServerLicensing member in this region passes its arguments unchanged to
        /// _serverLicensing and returns its result.
        /// </summary>
        public License ActivateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, 
            string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return _serverLicensing.ActivateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, 
                proxyPassword, clientSessionId);
        }

        public License ActivateManagementService(License licenseDetails, string proxyUserName, string proxyDomain, 
            string proxyPassword)
        {
            return _serverLicensing.ActivateManagementService(licenseDetails, proxyUserName, proxyDomain, proxyPassword);
        }

        public License ActivateServerService(Guid serviceId, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return _serverLicensing.ActivateServerService(serviceId, proxyUserName, proxyDomain, proxyPassword);
        }

        public void ValidateSession(string userName, string userDomainName, string serverName, string portNumber,
            Guid clientSessionId, Guid serviceId, string deviceName = null)
        {
            _serverLicensing.ValidateSession(userName, userDomainName, serverName, portNumber,clientSessionId, serviceId, deviceName);
        }

        public bool LicenseExist(string userName, string userDomainName)
        {
            return _serverLicensing.LicenseExist(userName, userDomainName);
        }

        public License GetLicense(string userName, string userDomainName)
        {
            return _serverLicensing.GetLicense(userName, userDomainName);
        }

        public License ValidateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, 
            string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return _serverLicensing.ValidateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, 
                proxyPassword, clientSessionId);
        }

        public License ValidateManagementServiceLicense(string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return _serverLicensing.ValidateManagementServiceLicense(proxyUserName, proxyDomain, proxyPassword);
        }

        public void RemoveUsers(List<Guid> clientSessionIdList)
        {
            _serverLicensing.RemoveUsers(clientSessionIdList);

        }

        public void RemoveUsersAndMarkInvalid(List<Guid> clientSessionIdList)
        {
            _serverLicensing.RemoveUsersAndMarkInvalid(clientSessionIdList);
        }

        public void RemoveUsersServiceSession(Guid clientSessionIdList, Guid ServiceId)
        {
            _serverLicensing.RemoveUsersServiceSession(clientSessionIdList,  ServiceId);
        }

        #endregion Implementation of IServerLicensing

        #region Implementation of IManagementServiceCallbacks



        /// <summary>
        /// The callback members pass their calls to _callback, the same object the licensing
        /// component received at construction.
        /// </summary>
        public void Subscribe(EventType mask)
        {
            _callback.Subscribe(mask);
        }

        public void Unsubscribe()
        {
            _callback.Unsubscribe();
        }

        public void RaiseEvent(EventType eventToRaise, List<object> arguments)
        {
            _callback.RaiseEvent(eventToRaise, arguments);
        }

        /// <summary>
        /// Does no work and returns at once.
        /// </summary>
        public void KeepConnection()
        {
            //Do nothing.
        }



        #endregion Implementation of IManagementServiceCallbacks

        #region Others

        /// <summary>
        /// Merges incoming servers into the catalog. A new server name is added whole. For a known
        /// name, only the services that ServiceComparer finds missing are appended. Example: stored
        /// "S1" has services X and Y; incoming "s1" has Y and Z; the key matches despite case, so
        /// only Z is appended. Matching services are not updated here; UpdateService does that.
        /// </summary>
        public void AddServices(List<Server> servers)
        {
            bool modified = false;
            foreach (Server server in servers)
            {
                var serverName = server.ServerName;
                if (!_servers.ContainsKey(server.ServerName))
                {
                    _servers.Add(serverName, server);
                    modified = true;
                }
                else
                {
                    // Except with ServiceComparer yields the incoming services that have no equal
                    // among the stored services of that server.
                    var createdServices = server.Services.Except(_servers[serverName].Services, new ServiceComparer()).ToList();
                    if (createdServices.Any())
                    {
                        modified = true;
                        foreach (var createdService in createdServices)
                        {
                            _servers[serverName].Services.Add(createdService);
                            // Points the appended service at the stored Server object rather than
                            // at the incoming copy, so Service.Server agrees with the catalog.
                            createdService.Server = _servers[server.ServerName];
                        }
                    }
                }
            }
            // Saving and reconnecting happen only when something was added; an all-known batch
            // leaves storage and connections alone.
            if (modified)
            {
                SaveServers(_servers.Values.ToList());
                _serverLicensing.ConnectToAtlasServerServices();
            }
        }

        /// <summary>
        /// Copies editable settings from the incoming service onto the stored service that
        /// ServiceComparer matches, within the server named by service.Server. An unknown server or
        /// service changes and saves nothing. The service's UserGroups list is not touched here;
        /// the user-group methods manage it.
        /// </summary>
        public void UpdateService(Service service)
        {
            if (_servers.ContainsKey(service.Server.ServerName))
            {
                Service existingService = _servers[service.Server.ServerName].Services.FirstOrDefault(s => new ServiceComparer().Equals(s, service));
                if (existingService != null)
                {
                    existingService.BackendServerName = service.BackendServerName;
                    existingService.Domain = service.Domain;
                    existingService.EnableLogging = service.EnableLogging;
                    existingService.EnableUpload = service.EnableUpload;
                    existingService.Name = service.Name;
                    existingService.InstanceName = service.InstanceName;
                    existingService.Port = service.Port;
                    existingService.AuthenticationRequired = service.AuthenticationRequired;
                    existingService.SaveCache = service.SaveCache;
                    existingService.ConnectionSettings.OpenTimeout = service.ConnectionSettings.OpenTimeout;
                    existingService.ConnectionSettings.CloseTimeout = service.ConnectionSettings.CloseTimeout;
                    existingService.ConnectionSettings.ReceiveTimeout = service.ConnectionSettings.ReceiveTimeout;
                    existingService.ConnectionSettings.SendTimeout = service.ConnectionSettings.SendTimeout;
                    existingService.ConnectionSettings.UploadTimeout = service.ConnectionSettings.UploadTimeout;
                    existingService.ConnectionSettings.ReaderQuotasMaxDepth = service.ConnectionSettings.ReaderQuotasMaxDepth;
                    existingService.ConnectionSettings.ReaderQuotasMaxStringContentLength
                        = service.ConnectionSettings.ReaderQuotasMaxStringContentLength;
                    existingService.ConnectionSettings.ReaderQuotasMaxArrayLength
                        = service.ConnectionSettings.ReaderQuotasMaxArrayLength;
                    existingService.ConnectionSettings.ReaderQuotasMaxBytesPerRead
                        = service.ConnectionSettings.ReaderQuotasMaxBytesPerRead;
                    existingService.ConnectionSettings.ReaderQuotasMaxNameTableCharCount
                        = service.ConnectionSettings.ReaderQuotasMaxNameTableCharCount;
                    existingService.ConnectionSettings.MaxBufferPoolSize = service.ConnectionSettings.MaxBufferPoolSize;
                    existingService.ConnectionSettings.MaxReceivedMessageSize = service.ConnectionSettings.MaxReceivedMessageSize;
                    existingService.ConnectionSettings.MaxBufferSize = service.ConnectionSettings.MaxBufferSize;

                    //Set Data Platform specific properties
                    switch (DataPlatforms.DataPlatformGroup(existingService.DataPlatform))
                    {
                        // The platform group comes from the stored service, and both objects are
                        // cast to that group's subtype, so the incoming service must be of the
                        // same subtype or the cast throws InvalidCastException. A group with no
                        // case here gets only the shared fields copied above.
                        case DataPlatformGroup.AX:
                            ((AxService)existingService).BackendPort = ((AxService)service).BackendPort;
                            break;
                        case DataPlatformGroup.CRM:
                            ((CrmService)existingService).OrganizationUri = ((CrmService)service).OrganizationUri;
                            ((CrmService)existingService).DiscoveryUri = ((CrmService)service).DiscoveryUri;
                            break;
                        case DataPlatformGroup.DB:
                            ((DbService)existingService).BackendDatabaseName = ((DbService)service).BackendDatabaseName;
                            break;
                        case DataPlatformGroup.Mobile:
                            ((MobileService)existingService).MobileServicePort = ((MobileService)service).MobileServicePort;
                            ((MobileService)existingService).IsSecure = ((MobileService)service).IsSecure;
                            ((MobileService)existingService).CertificateName = ((MobileService)service).CertificateName;
                            break;
                        case DataPlatformGroup.OLAP:
                            ((OlapService)existingService).BackendDatabaseName = ((OlapService)service).BackendDatabaseName;
                            ((OlapService)existingService).BackendCubeName = ((OlapService)service).BackendCubeName;
                            break;
                        case DataPlatformGroup.OData:
                            ((ODataService)existingService).Url = ((ODataService)service).Url;
                            ((ODataService)existingService).ClientId = ((ODataService)service).ClientId;
                            ((ODataService)existingService).Authority = ((ODataService)service).Authority;
                            ((ODataService)existingService).Resource = ((ODataService)service).Resource;
                            break;
                        // The refresh schedule and the last-refresh values are taken from the
                        // caller too, so they overwrite whatever is stored.
                        case DataPlatformGroup.HubSpot:
                            ((HubSpotService)existingService).ApiKey = ((HubSpotService)service).ApiKey;
                            ((HubSpotService)existingService).PortalId = ((HubSpotService)service).PortalId;
                            ((HubSpotService)existingService).DailyRefreshTime = ((HubSpotService)service).DailyRefreshTime;
                            ((HubSpotService)existingService).LastRefreshTime = ((HubSpotService)service).LastRefreshTime;
                            ((HubSpotService)existingService).LastRefreshDuration = ((HubSpotService)service).LastRefreshDuration;
                            ((HubSpotService)existingService).IncrementalRefreshPeriod = ((HubSpotService)service).IncrementalRefreshPeriod;
                            ((HubSpotService)existingService).ForceDataRefresh = ((HubSpotService)service).ForceDataRefresh;
                            break;
                    }

                    // Saved only after a matched update. Unlike adding or removing, no reconnect
                    // follows.
                    SaveServers(_servers.Values.ToList());
                }
            }
        }

        /// <summary>
        /// Releases the matched service's license key through licensing first, then removes from
        /// that server every entry equal to it under ServiceComparer, saves and reconnects. A
        /// server name not in the catalog does nothing.
        /// </summary>
        public void RemoveService(Service service)
        {
            if (_servers.ContainsKey(service.Server.ServerName))
            {
                // The unassign runs first, while the stored service is still in the server's list
                // and can be looked up.
                _serverLicensing.UnassignServiceLicenseKeyFromPool
                    (new List<Service>()
                    {
                        _servers[service.Server.ServerName].Services.FirstOrDefault(s => new ServiceComparer().Equals(s, service))
                    });
                _servers[service.Server.ServerName].Services.RemoveAll(s => new ServiceComparer().Equals(s, service));

                SaveServers(_servers.Values.ToList());
                _serverLicensing.ConnectToAtlasServerServices();
            }
        }

        /// <summary>
        /// Returns a new list, but its Server objects are the stored ones, so a caller's changes to
        /// them change the catalog.
        /// </summary>
        public List<Server> GetServices()
        {
            return _servers.Values.ToList();
        }

        /// <summary>
        /// Leaves services on the SalesforceOperationsHub platform out of the list shown to the
        /// user, although IsAllowedAccess still counts them.
        /// </summary>
        public List<Service> GetAllowedServices(string userName)
        {
            return GetAllAllowedServices(userName).Where(service => service.DataPlatform != DataPlatform.SalesforceOperationsHub).ToList();
        }

        /// <summary>
        /// Checks by Id across all services the user's groups grant, including
        /// SalesforceOperationsHub ones.
        /// </summary>
        public bool IsAllowedAccess(string userName, Guid serviceId)
        {
            return GetAllAllowedServices(userName).Any(service => service.Id == serviceId);
        }

        /// <summary>
        /// Links group ids to the matched service. An id is added only if it names a known group
        /// and is not already linked; unknown ids are skipped without error.
        /// </summary>
        public void AddUserGroupsToService(Service service, List<Guid> userGroupList)
        {
            if (_servers.ContainsKey(service.Server.ServerName))
            {
                Service existingService = _servers[service.Server.ServerName].Services.Find(s => new ServiceComparer().Equals(s, service));
                if (existingService != null)
                {
                    // A null list becomes empty even when nothing is added afterwards.
                    if (existingService.UserGroups == null)
                    {
                        existingService.UserGroups = new List<Guid>();
                    }
                    // An empty request causes no save. A non-empty one saves even if every id was
                    // skipped.
                    if (userGroupList.Any())
                    {
                        foreach (Guid userGroup in userGroupList)
                        {
                            if (!existingService.UserGroups.Contains(userGroup) && _userGroups.ContainsKey(userGroup))
                            {
                                existingService.UserGroups.Add(userGroup);
                            }
                        }
                        SaveServers(_servers.Values.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Inserts new groups or updates existing ones in place. A new group is stored as the
        /// incoming object itself. An existing entry keeps its object but takes the incoming name,
        /// permission flags and users. If the batch holds the same Id twice, the later entry's
        /// values win. The file is written once, after the loop, and only for a non-empty batch.
        /// </summary>
        public void AddUpdateUserGroup(List<UserGroup> userGroupsList)
        {
            if (userGroupsList.Any())
            {
                foreach (UserGroup userGroup in userGroupsList)
                {
                    if (!_userGroups.ContainsKey(userGroup.Id))
                    {
                        _userGroups.Add(userGroup.Id, userGroup);
                    }
                    else
                    {
                        _userGroups[userGroup.Id].Name = userGroup.Name;
                        _userGroups[userGroup.Id].Upload = userGroup.Upload;
                        _userGroups[userGroup.Id].Excel = userGroup.Excel;
                        _userGroups[userGroup.Id].Word = userGroup.Word;
                        _userGroups[userGroup.Id].PowerPoint = userGroup.PowerPoint;
                        _userGroups[userGroup.Id].Outlook = userGroup.Outlook;
                        // A null Users list becomes empty. An existing list is cleared rather than
                        // merged, so users the caller left out are removed.
                        if (_userGroups[userGroup.Id].Users == null)
                        {
                            _userGroups[userGroup.Id].Users = new List<User>();
                        }
                        else
                        {
                            _userGroups[userGroup.Id].Users.Clear();
                        }
                        if (userGroup.Users != null && userGroup.Users.Any())
                        {
                            foreach (var user in userGroup.Users)
                            {
                                _userGroups[userGroup.Id].Users.Add(user);
                            }
                        }
                    }
                }
                SaveUserGroups(_userGroups.Values.ToList());
            }
        }

        /// <summary>
        /// Removes the group, saves the groups file, then strips the id from every service that
        /// links it. The servers file is rewritten only if some service held the id. An unknown id
        /// changes nothing.
        /// </summary>
        public void RemoveUserGroup(UserGroup userGroup)
        {
            if (_userGroups.ContainsKey(userGroup.Id))
            {
                _userGroups.Remove(userGroup.Id);

                SaveUserGroups(_userGroups.Values.ToList());

                bool modified = false;
                foreach (var key in _servers.Values)
                {
                    foreach (var service in key.Services)
                    {
                        if (service.UserGroups != null && service.UserGroups.Contains(userGroup.Id))
                        {
                            service.UserGroups.Remove(userGroup.Id);
                            modified = true;
                        }
                    }
                }
                if (modified)
                {
                    SaveServers(_servers.Values.ToList());
                }
            }
        }

        public List<UserGroup> GetUserGroups()
        {
            return _userGroups.Values.ToList();
        }

        /// <summary>
        /// With no serviceId, every group is a candidate; otherwise only the groups linked to the
        /// service with that Id are. Candidates are then kept only if a member's UserNameWithDomain
        /// equals userName, ignoring case, so userName must already be in that form. A serviceId
        /// matching no service returns null rather than an empty list. A malformed serviceId makes
        /// Guid.Parse throw FormatException as soon as a service is compared.
        /// </summary>
        public List<UserGroup> GetUserGroupsForUser(string userName, string serviceId)
        {
            List<UserGroup> allowedUserGroups = null;
            if (string.IsNullOrEmpty(serviceId))
            {
                allowedUserGroups = GetUserGroups();
            }
            else
            {
                var matchingService = GetServices().SelectMany(server => server.Services)
                    .FirstOrDefault(service => service.Id.Equals(Guid.Parse(serviceId)));

                if (matchingService != null)
                {
                    allowedUserGroups = GetUserGroups().Where(userGroup =>
                            matchingService.UserGroups != null && matchingService.UserGroups.Contains(userGroup.Id)).ToList();
                }
            }

            // Null is passed through as is, so a caller can tell an unknown service from a user
            // who belongs to no group.
            if (allowedUserGroups != null)
            {
                allowedUserGroups = allowedUserGroups.Where(userGroup =>
                                 userGroup.Users != null && userGroup.Users.Any(user =>
                                     user.UserNameWithDomain.Equals(userName, StringComparison.InvariantCultureIgnoreCase))).ToList();
            }
            return allowedUserGroups;
        }

        /// <summary>
        /// Unlinks the listed ids from the matched service. Ids not linked are ignored, and ids are
        /// not checked against the known groups. A save follows whenever the service is found with
        /// a non-null list, even if nothing was removed.
        /// </summary>
        public void RemoveUserGroupsFromService(Service service, List<Guid> userGroupList)
        {
            if (_servers.ContainsKey(service.Server.ServerName))
            {
                Service existingService = _servers[service.Server.ServerName].Services.Find(s => new ServiceComparer().Equals(s, service));
                if (existingService != null && existingService.UserGroups != null)
                {
                    foreach (Guid toRemove in userGroupList)
                    {
                        existingService.UserGroups.Remove(toRemove);
                    }
                    SaveServers(_servers.Values.ToList());
                }
            }
        }

        /// <summary>
        /// Releases the license keys of all the server's services, drops the entry (name matched
        /// ignoring case), saves and reconnects. An unknown server does nothing.
        /// </summary>
        public void RemoveServer(Server server)
        {
            if (_servers.ContainsKey(server.ServerName))
            {
                _serverLicensing.UnassignServiceLicenseKeyFromPool(_servers[server.ServerName].Services);
                _servers.Remove(server.ServerName);
                SaveServers(_servers.Values.ToList());
                _serverLicensing.ConnectToAtlasServerServices();
            }
        }


        public List<LicensingUser> GetOnlineUsers()
        {
            return _serverLicensing.GetOnlineUsers();
        }

        public List<LicensingUser> GetAllUsers()
        {
            return _serverLicensing.GetAllUsers();
        }

        public void DeleteLicenses(List<LicensingUser> users)
        {
            _serverLicensing.DeleteLicenses(users);
        }

        public List<LicensePoolLicense> GetLicenseKeysFromPool()
        {
            return _serverLicensing.GetLicenseKeysFromPool();
        }

        public void GetRelatedLicenses(string proxyDomain, string proxyUserName, string proxyPassword)
        {
            _serverLicensing.GetRelatedLicenses(proxyDomain, proxyUserName, proxyPassword);
        }

        public void RefreshLicensePool()
        {
            _serverLicensing.RefreshLicensePool();
        }

        public void AllocateLicenseKeys(Dictionary<string, string> licenseKeys)
        {
            _serverLicensing.AllocateLicenseKeys(licenseKeys);
        }

        public Dictionary<string, string> GetAllocatedLicenseKeys()
        {
            return _serverLicensing.GetAllocatedLicenseKeys();
        }

        public string AllocateLicenseKeyFromPool(string userName, bool designer)
        {
            return _serverLicensing.AllocateLicenseKeyFromPool(userName, designer);
        }

        public List<Server> AllocateServiceLicenseKeyFromPool(List<Guid> serviceId)
        {
            return _serverLicensing.AllocateServiceLicenseKeyFromPool(serviceId);
        }

        public void UnassignServiceLicenseKeyFromPool(List<Service> services)
        {
            throw new NotSupportedException();
        }

        public bool AllocateServiceLicenseKey(Guid serviceId, string licenseKey)
        {
            return _serverLicensing.AllocateServiceLicenseKey(serviceId, licenseKey);
        }

        public List<LicensePoolLicense> UnAllocatedProductionServerLicenseKey()
        {
            throw new NotSupportedException();
        }

        public List<Server> ClearServiceLicenseKey(List<Guid> serviceId)
        {
            return _serverLicensing.ClearServiceLicenseKey(serviceId);
        }

        public string GetDesignerConcurrentKey()
        {
            return _serverLicensing.GetDesignerConcurrentKey();
        }

        public string GetRuntimeConcurrentKey()
        {
            return _serverLicensing.GetRuntimeConcurrentKey();
        }

        public int GetDesignerConcurrentUserCount()
        {
            return _serverLicensing.GetDesignerConcurrentUserCount();
        }

        public int GetDesignerMaxConcurrentUserLimit()
        {
            return _serverLicensing.GetDesignerMaxConcurrentUserLimit();
        }

        public int GetRuntimeConcurrentUserCount()
        {
            return _serverLicensing.GetRuntimeConcurrentUserCount();
        }

        public int GetRuntimeMaxConcurrentUserLimit()
        {
            return _serverLicensing.GetRuntimeMaxConcurrentUserLimit();
        }

        public int GetMobileConcurrentUserCount()
        {
            return _serverLicensing.GetMobileConcurrentUserCount();
        }

        public int GetMobileMaxConcurrentUserLimit()
        {
            return _serverLicensing.GetMobileMaxConcurrentUserLimit();
        }

        /// <summary>
        /// Returns the stored object itself, not a copy.
        /// </summary>
        public ManagementServiceConfig GetConfig()
        {
            return _config;
        }

        /// <summary>
        /// Writes the port into the app config and four settings into Config.xml. _config is
        /// replaced first, so it holds the new values even if a later write throws.
        /// </summary>
        public void UpdateConfig(ManagementServiceConfig config)
        {
            try
            {
                _config = config;
                var xConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var serviceModelSection = ServiceModelSectionGroup.GetSectionGroup(xConfiguration);
                if (serviceModelSection != null)
                {
                    ServiceElementCollection services = serviceModelSection.Services.Services;
                    // Only the first service element and its first base address are changed;
                    // without a serviceModel section or any service the port is not written.
                    if (services.Count > 0)
                    {
                        var serviceElement = services[0];
                        UriBuilder uriFind = new UriBuilder(serviceElement.Host.BaseAddresses[0].BaseAddress);
                        uriFind.Port = config.Port;

                        serviceElement.Host.BaseAddresses[0].BaseAddress = uriFind.ToString();

                        //save changes
                        xConfiguration.Save();
                    }
                }
                //read external config file
                var configFile = LoadConfigFile();
                // The root element is created if it is missing, so the lookups below find it.
                if (configFile.Element("AtlasConfiguration") == null)
                {
                    configFile.Add(new XElement("AtlasConfiguration"));
                }

                // Each of the four settings follows the same pattern: create the element if it is
                // absent, otherwise empty it, then add the new value as its only content.
                if (configFile.Element("AtlasConfiguration").Element("ClientSideAuthentication") == null)
                {
                    configFile.Element("AtlasConfiguration").Add(new XElement("ClientSideAuthentication"));
                }
                else
                {
                    configFile.Element("AtlasConfiguration").Element("ClientSideAuthentication").RemoveNodes();
                }
                configFile.Element("AtlasConfiguration").Element("ClientSideAuthentication").Add(config.ClientSideAuthentication);

                if (configFile.Element("AtlasConfiguration").Element("DisableSecurity") == null)
                {
                    configFile.Element("AtlasConfiguration").Add(new XElement("DisableSecurity"));
                }
                else
                {
                    configFile.Element("AtlasConfiguration").Element("DisableSecurity").RemoveNodes();
                }
                configFile.Element("AtlasConfiguration").Element("DisableSecurity").Add(config.DisableSecurity);

                if (configFile.Element("AtlasConfiguration").Element("MobilePublishLocation") == null)
                {
                    configFile.Element("AtlasConfiguration").Add(new XElement("MobilePublishLocation"));
                }
                else
                {
                    configFile.Element("AtlasConfiguration").Element("MobilePublishLocation").RemoveNodes();
                }
                configFile.Element("AtlasConfiguration").Element("MobilePublishLocation").Add(config.MobilePublishLocation);

                if (configFile.Element("AtlasConfiguration").Element("InactivityTimeout") == null)
                {
                    configFile.Element("AtlasConfiguration").Add(new XElement("InactivityTimeout"));
                }
                else
                {
                    configFile.Element("AtlasConfiguration").Element("InactivityTimeout").RemoveNodes();
                }

                // Limits the timeout to 0 through 2147483647, the largest 32-bit signed int.
                // Example: -5 is stored as 0 and 3000000000 as 2147483647. The clamped value is
                // also written back into the caller's config object, which is now _config.
                if (config.InactivityTimeout > 0x7FFFFFFF)
                {
                    config.InactivityTimeout = 0x7FFFFFFF;
                }
                else if (config.InactivityTimeout <= 0)
                {
                    config.InactivityTimeout = 0;
                }
                configFile.Element("AtlasConfiguration").Element("InactivityTimeout").Add(config.InactivityTimeout);

                // Overwrites Config.xml in the settings directory, which LoadConfiguration reads
                // on the next construction.
                configFile.Save(ConfigFilename());
            }
            catch (Exception ex)
            {
                // The failure is logged, reported to subscribers as an Error event carrying the
                // message, and rethrown to the caller.
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementService);

                _callback.RaiseEvent(EventType.Error, new List<object>() { ex.Message });
                throw;
            }
        }

        public string GetServiceName()
        {
            return _serverLicensing.GetServiceName();
        }

        public void ResetInactivityTimeout(Guid sessionId)
        {
            _serverLicensing.ResetInactivityTimeout(sessionId);
        }

        /// <summary>
        /// Lists the files directly inside the backup folder and reads each archive's entry names.
        /// The last extension is stripped from each name and the rest is parsed as a
        /// ConfigFileEnum. Entries that do not parse are dropped, and an archive with no recognized
        /// entry is left out of the result. Any other failure is logged and rethrown.
        /// </summary>
        public ArchiveFileSet[] GetArchiveFiles()
        {
            try
            {
                ServerConfigArchiver.CheckBackupPathCreateDirectory();
                var dirInfo = new DirectoryInfo(ServerConfigArchiver.GetServerMgrBackupPath());
                var files = dirInfo.EnumerateFiles(@"*.*", SearchOption.TopDirectoryOnly);

                // 10 is only the starting capacity; the list grows with the number of archives.
                var fileSets = new List<ArchiveFileSet>(10);
                foreach(var file in files)
                {
                    var contentNames = ServerConfigArchiver.GetArchivedFileList(file.FullName);
                    // NOTE: Names contained in the archive include an extension, remove it
                    var fileSet = new ArchiveFileSet() { Filename = file.Name };
                    List<ConfigFileEnum> configFileNames = new List<ConfigFileEnum>();
                    foreach(var cname in contentNames)
                    {
                        string fname = cname;
                        // Only the last extension is removed. Example: "Settings.backup.xml"
                        // becomes "Settings.backup", and a name without a dot is used as it is.
                        int ix = cname.LastIndexOf('.');
                        if(ix >=0)
                        {
                            fname = cname.Substring(0, ix);
                        }
                        // A parse failure affects only that entry; the loop goes on with the next
                        // name.
                        try
                        {
                            ConfigFileEnum fid = (ConfigFileEnum)Enum.Parse(typeof(ConfigFileEnum), fname);
                            configFileNames.Add(fid);
                        }
                        catch
                        {
                            /// IGNORE
                        }
                    }

                    if (configFileNames.Count > 0)
                    {
                        fileSet.ConfigFileNames = configFileNames.ToArray();
                        fileSets.Add(fileSet);
                    }

                }
                return fileSets.ToArray();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementService);
                throw;
            }
        }

        /// <summary>
        /// Passes the set to ServerConfigArchiver; a failure is logged and rethrown without raising
        /// an Error event.
        /// </summary>
        public void BackupFileSet(ArchiveFileSet fileset)
        {
            try
            {
                ServerConfigArchiver.Backup(fileset);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementService);
                throw;
            }
        }

        /// <summary>
        /// Same wrapping as BackupFileSet. The restore does not reload the in-memory servers, user
        /// groups or configuration.
        /// </summary>
        public void RestoreFileSet(ArchiveFileSet fileset)
        {
            try
            {
                ServerConfigArchiver.Restore(fileset);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementService);
                throw;
            }
        }

        #region Private Methods

        /// <summary>
        /// Splits userName at '@': "name@dom" gives UserName "name" and DomainName "dom", while
        /// "name" alone leaves DomainName null. A User built from those parts supplies the
        /// UserNameWithDomain that is compared, ignoring case, with group members. The ids of the
        /// matching groups then select every service linking any of them. Each service is tested
        /// once, so one linked through two matching groups still appears only once.
        /// </summary>
        private IEnumerable<Service> GetAllAllowedServices(string userName)
        {
            string domainName = null;
            var splitted = userName.Split('@');
            userName = splitted[0];
            if (splitted.Length > 1)
            {
                domainName = splitted[1];
            }
            User currentUser = new User
            {
                DomainName = domainName,
                UserName = userName
            };
            var userGroups = _userGroups.Values.Where(userGroup => userGroup.Users != null && userGroup.Users.Any(user =>
                 user.UserNameWithDomain.Equals(currentUser.UserNameWithDomain, StringComparison.InvariantCultureIgnoreCase))).ToList();
            var idList = userGroups.Select(userGroup => userGroup.Id).ToList();

            // Servers with a null Services list are skipped. The result is a finished list, but
            // its items are the stored service objects.
            return _servers.Values.Where(server => server.Services != null).SelectMany(server => server.Services)
                .Where(service => service.UserGroups != null && service.UserGroups.Any(idList.Contains)).ToList();
        }

        /// <summary>
        /// Writes the whole server list to the user location. On failure it logs, raises an Error
        /// event and rethrows, while the in-memory changes the caller already made stay in place.
        /// </summary>
        internal void SaveServers(IList<Server> servers)
        {
            try
            {
                AtlasFile.Save(servers, AtlasFile.AtlasIOLocation.User, FileNames.ManagementService.ServerList, "managementservicesettings");
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementService);

                RaiseEvent(EventType.Error, new List<object>() { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Replaces the catalog with the stored list, keyed by name ignoring case. Two stored
        /// servers whose names differ only in case make ToDictionary throw ArgumentException, which
        /// is logged, reported and rethrown, so construction fails.
        /// </summary>
        private void LoadServers()
        {
            try
            {
                _servers = AtlasFile.Load<List<Server>>(AtlasFile.AtlasIOLocation.User, FileNames.ManagementService.ServerList, "managementservicesettings")
                    .ToDictionary(s => s.ServerName, s => s, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementService);

                RaiseEvent(EventType.Error, new List<object>() { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Same write-and-report pattern as SaveServers, but for the user-group file.
        /// </summary>
        private void SaveUserGroups(IList<UserGroup> userGroups)
        {
            try
            {
                AtlasFile.Save(userGroups, AtlasFile.AtlasIOLocation.User, UserGroupFilename, "managementservicesettings");
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementService);

                RaiseEvent(EventType.Error, new List<object>() { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Replaces the group dictionary with the stored list. A duplicate Id makes ToDictionary
        /// throw ArgumentException, which is logged, reported and rethrown.
        /// </summary>
        private void LoadUserGroups()
        {
            try
            {
                var userGroups = AtlasFile.Load<List<UserGroup>>(AtlasFile.AtlasIOLocation.User, UserGroupFilename, "managementservicesettings");
                _userGroups = userGroups.ToDictionary(u => u.Id, u => u);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementService);

                RaiseEvent(EventType.Error, new List<object>() { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Starts from a new ManagementServiceConfig, so any setting that is absent keeps that
        /// type's default. The port comes from the first service's first base address in the app
        /// config. Any failure, including a missing Config.xml, is logged, raised as an Error event
        /// through _callback and rethrown.
        /// </summary>
        private void LoadConfiguration ()
        {
            try
            {
                //Read App Config
                _config = new ManagementServiceConfig();
                var xConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var serviceModelSection = ServiceModelSectionGroup.GetSectionGroup(xConfiguration);
                if (serviceModelSection != null)
                {
                    ServiceElementCollection services = serviceModelSection.Services.Services;
                    if (services.Count > 0)
                    {
                        var uri = new Uri(services[0].Host.BaseAddresses[0].BaseAddress);
                        _config.Port = uri.Port;
                    }
                }

                //Read external config
                var mgrSettings = LoadConfigFile().Element("AtlasConfiguration");
                // Without an AtlasConfiguration root, every setting except Port keeps its default.
                if (mgrSettings != null)
                {
                    var element = mgrSettings.Element("ClientSideAuthentication");
                    if ((element != null))
                    {
                        // Boolean.Parse accepts the "true"/"false" text that UpdateConfig writes,
                        // ignoring case; any other text throws FormatException.
                        _config.ClientSideAuthentication = Boolean.Parse(element.Value);
                    }

                    element = mgrSettings.Element("DisableSecurity");
                    if ((element != null))
                    {
                        _config.DisableSecurity = Boolean.Parse(element.Value);
                    }

                    element = mgrSettings.Element("MobilePublishLocation");
                    if ((element != null))
                    {
                        _config.MobilePublishLocation = element.Value;
                    }

                    element = mgrSettings.Element("InactivityTimeout");
                    if ((element != null))
                    {
                        // Double.Parse uses the current culture when reading the timeout text.
                        _config.InactivityTimeout = Double.Parse(element.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementService);

                _callback.RaiseEvent(EventType.Error, new List<object>() { ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Reads Config.xml from disk on every call; nothing is cached between calls.
        /// </summary>
        public XDocument LoadConfigFile()
        {
            return XDocument.Load(ConfigFilename());
        }

        /// <summary>
        /// Always the Config.xml in the directory given to the constructor.
        /// </summary>
        private string ConfigFilename()
        {
            return Path.Combine(_directoryPath, "Config.xml");
        }


        /// <summary>
        /// Static, so it can be called before any instance exists. A failure is logged and rethrown
        /// without an event, because no callback object is available here.
        /// </summary>
        static public void BackupPathCreateDirectory() 
        {
            try
            {
                ServerConfigArchiver.CheckBackupPathCreateDirectory();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementService);
                throw;
            }
        }
        #endregion Private Methods

        #endregion Others
    }
}
