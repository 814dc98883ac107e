/*
 * Client-side proxy for the management service. It forwards every service operation unchanged to
 * the current ManagementClient, held in the base class's Proxy property, and passes every callback
 * from the service on to the IManagementEvents receiver supplied at construction. The constructor
 * keeps the server name, port and Windows credentials so that HandleFaultedInstance can close a
 * faulted client and build a new one with identical settings. Each forwarding method reads Proxy
 * at the moment it runs, so calls made after a rebuild go to the new client with no other change.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy
{
    public partial class ManagementResilientProxy : ResilientProxy<ManagementClient, IManagementService>, IManagementService, IManagementEvents
    {
        /// <summary>
        /// Receiver for notifications the service pushes back. It may be null, in which case each
        /// On... method drops the notification.
        /// </summary>
        readonly IManagementEvents _proxyReference;

        /// <summary>
        /// Leaves every field null and builds no client, so a subclass that uses this constructor
        /// must set up Proxy itself before any call is forwarded.
        /// </summary>
        protected ManagementResilientProxy() { }

        /// <summary>
        /// The five connection settings are kept only so the client can be rebuilt after a fault
        /// with the same server, port and credentials.
        /// </summary>
        private readonly string _licensingServerName;
        private readonly string _licensingServerPort;
        private readonly string _domain;
        private readonly string _userName;
        private readonly string _password;

        /// <summary>
        /// Builds the client at once, so a malformed server name or port throws from the
        /// constructor. proxyReference may be null if no notifications are wanted.
        /// </summary>
        public ManagementResilientProxy(IManagementEvents proxyReference, string licensingServerName, string licensingServerPort, string domain, string userName, string password)
        {
            _proxyReference = proxyReference;
            _licensingServerName = licensingServerName;
            _licensingServerPort = licensingServerPort;
            _domain = domain;
            _userName = userName;
            _password = password;

            InitializeManagementClient(_licensingServerName, _licensingServerPort, _domain, _userName, _password);
        }

        /// <summary>
        /// Replaces a faulted client. The old one is closed first so it is released before Proxy is
        /// overwritten. A new client is then built from the stored settings with this same object
        /// as callback target, and ShieldInstance runs once more on the result.
        /// </summary>
        protected override void HandleFaultedInstance()
        {
            CloseProxy();

            InitializeManagementClient(_licensingServerName, _licensingServerPort, _domain, _userName, _password);

            ShieldInstance();
        }

        /// <summary>
        /// Builds the binding, endpoint and ManagementClient and stores the client in Proxy. It
        /// runs both at construction and after a fault, so everything the client needs must be set
        /// here.
        /// </summary>
        private void InitializeManagementClient(string licensingServerName, string licensingServerPort, string domain, string userName, string password)
        {
            var binding = InitializeServerBinding();
            EndpointAddress endPoint;
            EndpointIdentity endPointIdentity;

            var address = new Uri($"net.tcp://{licensingServerName}:{licensingServerPort}/ManagementService");
            // An empty service principal name means Kerberos cannot be used for Windows
            // authentication, so negotiation falls back to NTLM.
            endPointIdentity = EndpointIdentity.CreateSpnIdentity(string.Empty);

            endPoint = new EndpointAddress(address, endPointIdentity);

            // Timeouts come from the shared defaults and are set on the binding before the client
            // is created from it.
            binding.CloseTimeout = ConnectionSettings.DefaultCloseTimeout;
            binding.OpenTimeout = ConnectionSettings.DefaultOpenTimeout;
            binding.SendTimeout = ConnectionSettings.DefaultSendTimeout;
            binding.ReceiveTimeout = ConnectionSettings.DefaultReceiveTimeout;

            // The InstanceContext wraps this object, which is why the class also implements
            // IManagementEvents: service callbacks arrive at the On... methods below.
            Proxy = new ManagementClient(new InstanceContext(this), binding, endPoint);
            // Explicit credentials are set only when a user name is given; otherwise the client
            // keeps its default Windows identity, that of the running process or thread. The
            // domain and password are passed through as given, null included.
            if (!string.IsNullOrEmpty(userName))
            {
                Proxy.ClientCredentials.Windows.ClientCredential = new System.Net.NetworkCredential(userName, password, domain);
            }

            // Applied to the channel factory before any call opens it, since a factory's behaviors
            // cannot change once it is open.
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(Proxy.ChannelFactory);
            // Called last, once Proxy, credentials and behaviors are all in place.
            ShieldInstance();
        }

        public virtual bool ConnectToMgtService(string clientSessionId, string userName, bool forceTakeover, out string currentUserName)
        {
            // Like every forwarding method here, this neither catches nor retries: a communication
            // exception reaches the caller, and rebuilding the client after a fault is left to
            // HandleFaultedInstance.
            return Proxy.ConnectToMgtService(clientSessionId, userName, forceTakeover, out currentUserName);
        }

        public virtual bool IsCurrentClientSession(string clientSessionId)
        {
            return Proxy.IsCurrentClientSession(clientSessionId);
        }

        public virtual void DisconnectFromMgtService(string clientSessionId)
        {
            Proxy.DisconnectFromMgtService(clientSessionId);
        }

        public virtual void ConnectToAtlasServerServices()
        {
            Proxy.ConnectToAtlasServerServices();
        }

        public virtual Service ConnectToAtlasServerService(Guid serviceId)
        {
            return Proxy.ConnectToAtlasServerService(serviceId);
        }

        public virtual License ActivateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return Proxy.ActivateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword, clientSessionId);
        }

        public virtual License ActivateManagementService(License licenseDetails, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Proxy.ActivateManagementService(licenseDetails, proxyUserName, proxyDomain, proxyPassword);
        }

        public virtual License ActivateServerService(Guid serviceId, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Proxy.ActivateServerService(serviceId, proxyUserName, proxyDomain, proxyPassword);
        }

        /// <summary>
        /// The default of null for deviceName applies only to calls made on this class. A call
        /// through an interface reference uses the default, if any, declared on that interface.
        /// </summary>
        public virtual void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null)
        {
            Proxy.ValidateSession(userName, userDomainName, serverName, portNumber, clientSessionId, serviceId, deviceName);
        }

        public virtual bool LicenseExist(string userName, string userDomainName)
        {
            return Proxy.LicenseExist(userName, userDomainName);
        }

        public virtual License GetLicense(string userName, string userDomainName)
        {
            return Proxy.GetLicense(userName, userDomainName);
        }

        public virtual License ValidateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return Proxy.ValidateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword, clientSessionId);
        }

        public virtual License ValidateManagementServiceLicense(string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Proxy.ValidateManagementServiceLicense(proxyUserName, proxyDomain, proxyPassword);
        }

        /// <summary>
        /// This and RemoveUsersAndMarkInvalid below differ only in which service operation they
        /// call. Both pass the list unchanged, so handling of a null or empty list is up to the
        /// service.
        /// </summary>
        public virtual void RemoveUsers(List<Guid> clientSessionIdList)
        {
            Proxy.RemoveUsers(clientSessionIdList);
        }

        public virtual void RemoveUsersAndMarkInvalid(List<Guid> clientSessionIdList)
        {
            Proxy.RemoveUsersAndMarkInvalid(clientSessionIdList);
        }

        /// <summary>
        /// Not virtual, unlike most members here, so a subclass cannot override it. The same holds
        /// for IsAllowedAccess, GetUserGroupsForUser and the two mobile callbacks.
        /// </summary>
        public void RemoveUsersServiceSession(Guid clientSessionIdList, Guid ServiceId)
        {
            Proxy.RemoveUsersServiceSession(clientSessionIdList, ServiceId);
        }

        /// <summary>
        /// The mask is sent as is; for example Error | Info sends 2 | 4 = 6, asking for both kinds
        /// of event.
        /// </summary>
        public virtual void Subscribe(EventType eventType)
        {
            Proxy.Subscribe(eventType);
        }

        public virtual void Unsubscribe()
        {
            Proxy.Unsubscribe();
        }

        public virtual void RaiseEvent(EventType eventToRaise, List<object> arguments)
        {
            // Each argument's runtime type must be one the message serializer can handle, or the
            // call fails when the message is built.
            Proxy.RaiseEvent(eventToRaise, arguments);
        }

        public virtual void KeepConnection()
        {
            Proxy.KeepConnection();
        }

        public virtual void AddServices(List<Server> servers)
        {
            Proxy.AddServices(servers);
        }
        public virtual void UpdateService(Service service)
        {
            Proxy.UpdateService(service);
        }

        public virtual void RemoveService(Service service)
        {
            Proxy.RemoveService(service);
        }

        public virtual List<Server> GetServices()
        {
            return Proxy.GetServices();
        }

        public virtual List<Service> GetAllowedServices(string userName)
        {
            return Proxy.GetAllowedServices(userName);
        }

        public bool IsAllowedAccess(string userName, Guid serviceId)
        {
            return Proxy.IsAllowedAccess(userName, serviceId);
        }

        public virtual void AddUserGroupsToService(Service service, List<Guid> userGroupList)
        {
            Proxy.AddUserGroupsToService(service, userGroupList);
        }

        public virtual void AddUpdateUserGroup(List<UserGroup> userGroupsList)
        {
            Proxy.AddUpdateUserGroup(userGroupsList);
        }

        public virtual void RemoveUserGroup(UserGroup userGroup)
        {
            Proxy.RemoveUserGroup(userGroup);
        }

        public virtual List<UserGroup> GetUserGroups()
        {
            return Proxy.GetUserGroups();
        }

        public List<UserGroup> GetUserGroupsForUser(string userName,string serviceId)
        {
            return Proxy.GetUserGroupsForUser(userName, serviceId);
        }

        public virtual void RemoveUserGroupsFromService(Service service, List<Guid> userGroupList)
        {
            Proxy.RemoveUserGroupsFromService(service, userGroupList);
        }
        public virtual void RemoveServer(Server server)
        {
            Proxy.RemoveServer(server);
        }

        /// <summary>
        /// The User type is spelled out so it names the licensing utilities type rather than any
        /// other type called User that is in scope.
        /// </summary>
        public virtual List<CyriRen.Atlas6.Common.LicensingUtilities.User> GetOnlineUsers()
        {
            return Proxy.GetOnlineUsers();
        }

        public virtual List<CyriRen.Atlas6.Common.LicensingUtilities.User> GetAllUsers()
        {
            return Proxy.GetAllUsers();
        }

        public virtual void DeleteLicenses(List<CyriRen.Atlas6.Common.LicensingUtilities.User> users)
        {
            Proxy.DeleteLicenses(users);
        }

        public virtual List<LicensePoolLicense> GetLicenseKeysFromPool()
        {
            return Proxy.GetLicenseKeysFromPool();
        }

        public virtual void GetRelatedLicenses(string proxyDomain, string proxyUserName, string proxyPassword)
        {
            Proxy.GetRelatedLicenses(proxyDomain, proxyUserName, proxyPassword);
        }

        public virtual void RefreshLicensePool()
        {
            Proxy.RefreshLicensePool();
        }

        public virtual void AllocateLicenseKeys(Dictionary<string, string> licenseKeys)
        {
            Proxy.AllocateLicenseKeys(licenseKeys);
        }

        public virtual Dictionary<string, string> GetAllocatedLicenseKeys()
        {
            return Proxy.GetAllocatedLicenseKeys();
        }

        /// <summary>
        /// Returns whatever string the service allocates; this proxy adds no checks on userName or
        /// on the result.
        /// </summary>
        public virtual string AllocateLicenseKeyFromPool(string userName, bool designer)
        {
            return Proxy.AllocateLicenseKeyFromPool(userName, designer);
        }

        public virtual List<Server> AllocateServiceLicenseKeyFromPool(List<Guid> serviceId)
        {
            return Proxy.AllocateServiceLicenseKeyFromPool(serviceId);
        }

        public virtual bool AllocateServiceLicenseKey(Guid serviceId, string licenseKey)
        {
            return Proxy.AllocateServiceLicenseKey(serviceId, licenseKey);
        }

        public virtual List<Server> ClearServiceLicenseKey(List<Guid> serviceIdList)
        {
            return Proxy.ClearServiceLicenseKey(serviceIdList);
        }

        public virtual string GetDesignerConcurrentKey()
        {
            return Proxy.GetDesignerConcurrentKey();
        }

        public virtual string GetRuntimeConcurrentKey()
        {
            return Proxy.GetRuntimeConcurrentKey();
        }

        public virtual int GetDesignerConcurrentUserCount()
        {
            return Proxy.GetDesignerConcurrentUserCount();
        }

        public virtual int GetDesignerMaxConcurrentUserLimit()
        {
            return Proxy.GetDesignerMaxConcurrentUserLimit();
        }

        public virtual int GetRuntimeConcurrentUserCount()
        {
            return Proxy.GetRuntimeConcurrentUserCount();
        }

        public virtual int GetRuntimeMaxConcurrentUserLimit()
        {
            return Proxy.GetRuntimeMaxConcurrentUserLimit();
        }

        public virtual int GetMobileConcurrentUserCount()
        {
            return Proxy.GetMobileConcurrentUserCount();
        }

        public virtual int GetMobileMaxConcurrentUserLimit()
        {
            return Proxy.GetMobileMaxConcurrentUserLimit();
        }

        public virtual ManagementServiceConfig GetConfig()
        {
            return Proxy.GetConfig();
        }

        public virtual void UpdateConfig(ManagementServiceConfig config)
        {
            Proxy.UpdateConfig(config);
        }

        public virtual string GetServiceName()
        {
            return Proxy.GetServiceName();
        }

        public virtual void ResetInactivityTimeout(Guid sessionId)
        {
            Proxy.ResetInactivityTimeout(sessionId);
        }

        /// <summary>
        /// Runs when the service calls back on this client. It hands the list on to the receiver,
        /// or drops it silently if none was given; the other On... methods below follow the same
        /// pattern.
        /// </summary>
        public virtual void OnOnlineUserListChanged(List<CyriRen.Atlas6.Common.LicensingUtilities.User> onlineUsers)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnOnlineUserListChanged(onlineUsers);
            }
        }

        public virtual void OnErrorMsg(string errorMsg)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnErrorMsg(errorMsg);
            }
        }

        public virtual void OnInfoMsg(string infoMsg)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnInfoMsg(infoMsg);
            }
        }

        public virtual void OnLicensePoolChange(List<LicensePoolLicense> licensePool)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnLicensePoolChange(licensePool);
            }
        }

        public virtual void OnDesignerConcurrentUserCountChange(int count)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnDesignerConcurrentUserCountChange(count);
            }
        }

        public virtual void OnDesignerMaxConcurrentUserLimitChange(int max)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnDesignerMaxConcurrentUserLimitChange(max);
            }
        }

        public virtual void OnRuntimeConcurrentUserCountChange(int count)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnRuntimeConcurrentUserCountChange(count);
            }
        }

        public virtual void OnRuntimeMaxConcurrentUserLimitChange(int max)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnRuntimeMaxConcurrentUserLimitChange(max);
            }
        }

        public void OnMobileConcurrentUserCountChange(int count)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnMobileConcurrentUserCountChange(count);
            }
        }

        public void OnMobileMaxConcurrentUserLimitChange(int max)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnMobileMaxConcurrentUserLimitChange(max);
            }
        }

        public virtual void OnServicesLicenseUpdated(List<Server> services)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnServicesLicenseUpdated(services);
            }
        }

        /// <summary>
        /// Passes on the session id and user name exactly as the service sent them; this proxy
        /// takes no action of its own, such as closing the channel.
        /// </summary>
        public virtual void OnForceDisconnectByOtherUser(string clientSessionId, string userName)
        {
            if (_proxyReference != null)
            {
                _proxyReference.OnForceDisconnectByOtherUser(clientSessionId, userName);
            }
        }

        /// <summary>
        /// Archive operations forward to the current client like the rest, so after a fault they go
        /// to the rebuilt one.
        /// </summary>
        public virtual ArchiveFileSet[] GetArchiveFiles()
        {
            return Proxy.GetArchiveFiles();
        }

        public virtual void BackupFileSet(ArchiveFileSet fileset)
        {
            Proxy.BackupFileSet(fileset);
        }

        public virtual void RestoreFileSet(ArchiveFileSet fileset)
        {
            Proxy.RestoreFileSet(fileset);
        }
    }
}
