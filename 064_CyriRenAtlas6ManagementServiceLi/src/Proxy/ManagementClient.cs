using System.Collections.Generic;
using System;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy
{
    /// <summary>
    /// Duplex client: the callback InstanceContext passed to the constructors receives
    /// server-pushed events. Every method forwards to Channel, so a faulted channel makes each call
    /// throw until the client is recreated.
    /// </summary>
    public class ManagementClient : DuplexClientBase<IManagementService>, IManagementService, IServerLicensing, IManagementServiceCallbacks
    {
        public ManagementClient(InstanceContext callbackContext) : base(callbackContext) { }

        public ManagementClient(InstanceContext callbackContext, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(callbackContext, binding, remoteAddress) { }

        #region SESSION STUFF

        /// <summary>
        /// Returns through currentUserName the user the service reports for the session;
        /// forceTakeover is forwarded as given.
        /// </summary>
        public virtual bool ConnectToMgtService(string clientSessionId, string userName, bool forceTakeover, out string currentUserName)
        {
            return Channel.ConnectToMgtService(clientSessionId, userName, forceTakeover, out currentUserName);
        }


        public virtual bool IsCurrentClientSession(string clientSessionId)
        {
            return Channel.IsCurrentClientSession(clientSessionId);
        }


        public virtual void DisconnectFromMgtService(string clientSessionId)
        {
            Channel.DisconnectFromMgtService(clientSessionId);
        }

        public virtual void ConnectToAtlasServerServices()
        {
            Channel.ConnectToAtlasServerServices();
        }

        public Service ConnectToAtlasServerService(Guid serviceId)
        {
            return Channel.ConnectToAtlasServerService(serviceId);
        }
       
        #endregion

        #region Licensing
        #region Management Service's Licence Pool
        public virtual License ActivateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return Channel.ActivateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword, clientSessionId);
        }
        public License ActivateManagementService(License licenseDetails, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Channel.ActivateManagementService(licenseDetails, proxyUserName, proxyDomain, proxyPassword);
        }
        public virtual License ActivateServerService(Guid serviceId, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Channel.ActivateServerService(serviceId, proxyUserName, proxyDomain, proxyPassword);
        }

        /// <summary>
        /// The cast routes the call through the IServerLicensing contract the channel implements,
        /// as IManagementService itself does not declare ValidateSession.
        /// </summary>
        public void ValidateSession(string userName, string userDomainName, string serverName,
            string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null)
        {
            ((IServerLicensing)Channel).ValidateSession(userName, userDomainName, serverName, portNumber, clientSessionId, serviceId, deviceName);
        }

        public virtual bool LicenseExist(string userName, string userDomainName)
        {
            return Channel.LicenseExist(userName, userDomainName);
        }

        public License GetLicense(string userName, string userDomainName)
        {
            return Channel.GetLicense(userName, userDomainName);
        }

        #endregion

        public virtual License ValidateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return Channel.ValidateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword, clientSessionId);
        }

        public License ValidateManagementServiceLicense(string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Channel.ValidateManagementServiceLicense(proxyUserName, proxyDomain, proxyPassword);
        }



        public virtual void RemoveUsers(List<Guid> clientSessionIdList)
        {
            Channel.RemoveUsers(clientSessionIdList);
        }

        public virtual void RemoveUsersAndMarkInvalid(List<Guid> clientSessionIdList)
        {
            Channel.RemoveUsersAndMarkInvalid(clientSessionIdList);
        }

        #endregion

        /// <summary>
        /// Despite its name, clientSessionIdList is a single session id; it is paired with
        /// ServiceId to remove one user's session on one service.
        /// </summary>
        public void RemoveUsersServiceSession(Guid clientSessionIdList,Guid ServiceId)
        {
            Channel.RemoveUsersServiceSession(clientSessionIdList, ServiceId);
        }

        /// <summary>
        /// Subscriptions are delivered through the callback context, so that context must stay
        /// alive for events to arrive.
        /// </summary>
        public virtual void Subscribe(EventType eventType)
        {
            Channel.Subscribe(eventType);
        }

        public virtual void Unsubscribe()
        {
            Channel.Unsubscribe();
        }

        public void RaiseEvent(EventType eventToRaise, List<Object> arguments)
        {
            Channel.RaiseEvent(eventToRaise, arguments);
        }

        /// <summary>
        /// Call periodically to keep the duplex session open; an idle session can be closed by the
        /// binding's timeouts.
        /// </summary>
        public virtual void KeepConnection()
        {
            Channel.KeepConnection();
        }
        #region For Service Control View

        /// <summary>
        /// Adds the services to the server.
        /// </summary>
        /// <param name="servers">The servers.</param>
        public void AddServices(List<Server> servers)
        {
            Channel.AddServices(servers);
        }

        /// <summary>
        /// Updates the service.
        /// </summary>
        /// <param name="service">The service.</param>
        public void UpdateService(Service service)
        {
            Channel.UpdateService(service);
        }

        /// <summary>
        /// Removes the service.
        /// </summary>
        /// <param name="service">The service.</param>
        public void RemoveService(Service service)
        {
            Channel.RemoveService(service);
        }

        /// <summary>
        /// Gets the services.
        /// </summary>
        /// <returns></returns>
        public List<Server> GetServices()
        {
            return Channel.GetServices();
        }

        /// <summary>
        /// Gets the allowed services.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        public List<Service> GetAllowedServices(string userName)
        {
            return Channel.GetAllowedServices(userName);
        }

        /// <summary>
        /// Determines whether [is allowed access] [the specified user name].
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="serviceId">The service identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is allowed access] [the specified user name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAllowedAccess(string userName, Guid serviceId)
        {
            return Channel.IsAllowedAccess(userName, serviceId);
        }
        #endregion

        #region UserGroup Control View
        #region Secure Service's user groups

        /// <summary>
        /// Adds the user groups to service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="userGroupList">The user group list.</param>
        public void AddUserGroupsToService(Service service, List<Guid> userGroupList)
        {
            Channel.AddUserGroupsToService(service, userGroupList);
        }

        /// <summary>
        /// Adds the update user group.
        /// </summary>
        /// <param name="userGroupsList">The user groups list.</param>
        public void AddUpdateUserGroup(List<UserGroup> userGroupsList)
        {
            Channel.AddUpdateUserGroup(userGroupsList);
        }

        /// <summary>
        /// Removes the user group.
        /// </summary>
        /// <param name="userGroup">The user group.</param>
        public void RemoveUserGroup(UserGroup userGroup)
        {
            Channel.RemoveUserGroup(userGroup);
        }


        /// <summary>
        /// Gets the user groups.
        /// </summary>
        /// <returns></returns>
        public List<UserGroup> GetUserGroups()
        {
            return Channel.GetUserGroups();
        }

        /// <summary>
        /// Gets the user groups for user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="serviceId">The service identifier.</param>
        /// <returns></returns>
        public List<UserGroup> GetUserGroupsForUser(string userName, string serviceId)
        {
            // serviceId is passed as a string here, unlike the Guid ids used elsewhere.
            return Channel.GetUserGroupsForUser(userName, serviceId);
        }

        /// <summary>
        /// Removes the user groups from service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="userGroupList">The user group list.</param>
        public void RemoveUserGroupsFromService(Service service, List<Guid> userGroupList)
        {
            Channel.RemoveUserGroupsFromService(service, userGroupList);
        }

        /// <summary>
        /// Removes the server.
        /// </summary>
        /// <param name="server">The server.</param>
        public void RemoveServer(Server server)
        {
            Channel.RemoveServer(server);
        }
        #endregion
        #endregion

        #region For License view
        /// <summary>
        /// These User types come from LicensingUtilities and are distinct from the Shared User
        /// class in this namespace.
        /// </summary>
        public virtual List<CyriRen.Atlas6.Common.LicensingUtilities.User> GetOnlineUsers()
        {
            return Channel.GetOnlineUsers();
        }

        public virtual List<CyriRen.Atlas6.Common.LicensingUtilities.User> GetAllUsers()
        {
            return Channel.GetAllUsers();
        }

        /// <summary>
        /// Each entry identifies the user whose licence is removed; the list is passed as given.
        /// </summary>
        public virtual void DeleteLicenses(List<CyriRen.Atlas6.Common.LicensingUtilities.User> users)
        {
            Channel.DeleteLicenses(users);
        }
        #endregion

        #region For Licence Manager View
        /// <summary>
        /// Gets the license keys from pool.
        /// </summary>
        /// <returns></returns>
        public virtual List<LicensePoolLicense> GetLicenseKeysFromPool()
        {
            return Channel.GetLicenseKeysFromPool();
        }

        /// <summary>
        /// Gets the related licenses.
        /// </summary>
        /// <param name="proxyDomain">The proxy domain.</param>
        /// <param name="proxyUserName">Name of the proxy user.</param>
        /// <param name="proxyPassword">The proxy password.</param>
        public void GetRelatedLicenses(string proxyDomain, string proxyUserName, string proxyPassword)
        {
            // Returns nothing; any results come back through the service side or callbacks.
            Channel.GetRelatedLicenses(proxyDomain, proxyUserName, proxyPassword);
        }

        /// <summary>
        /// Refreshes the license pool.
        /// </summary>
        public virtual void RefreshLicensePool()
        {
            Channel.RefreshLicensePool();
        }

        /// <summary>
        /// Allocates the license keys.
        /// </summary>
        /// <param name="licenseKeys">The license keys.</param>
        public void AllocateLicenseKeys(Dictionary<string, string> licenseKeys)
        {
            // Forwarded unchanged; the meaning of each key and value pair is decided by the
            // service.
            Channel.AllocateLicenseKeys(licenseKeys);
        }

        /// <summary>
        /// Gets the allocated license keys.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetAllocatedLicenseKeys()
        {
            return Channel.GetAllocatedLicenseKeys();
        }

        /// <summary>
        /// Allocates the key.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="designer">Whether a designer key is requested.</param>
        public string AllocateLicenseKeyFromPool(string userName, bool designer)
        {
            // The designer flag selects which kind of key is requested from the pool.
            return Channel.AllocateLicenseKeyFromPool(userName, designer);
        }

        /// <summary>
        /// Allocates the service license keys from pool.
        /// </summary>
        /// <param name="serviceId">The service identifiers.</param>
        public virtual List<Server> AllocateServiceLicenseKeyFromPool(List<Guid> serviceId)
        {
            // Takes a list of service ids and returns the servers as the service reports them
            // after allocation.
            return Channel.AllocateServiceLicenseKeyFromPool(serviceId);
        }

        /// <summary>
        /// Unassigns the service license key from pool.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <exception cref="System.NotImplementedException"></exception>
        public void UnassignServiceLicenseKeyFromPool(List<Service> services)
        {
            // Throws on every call and never reaches the service.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Allocates the service license key.
        /// </summary>
        /// <param name="serviceId">The service identifier.</param>
        /// <param name="licenseKey">The license key.</param>
        public virtual bool AllocateServiceLicenseKey(Guid serviceId, string licenseKey)
        {
            return Channel.AllocateServiceLicenseKey(serviceId, licenseKey);
        }

        /// <summary>
        /// UnAllocateds the production server license key.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public List<LicensePoolLicense> UnAllocatedProductionServerLicenseKey()
        {
            // Throws on every call and never reaches the service.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clears the service license key.
        /// </summary>
        /// <param name="serviceId">The service identifier.</param>
        /// <returns></returns>
        public List<Server> ClearServiceLicenseKey(List<Guid> serviceId)
        {
            // Returns the servers as reported after their keys are cleared.
            return Channel.ClearServiceLicenseKey(serviceId);
        }
        #endregion

        #region Configurations
        public virtual string GetDesignerConcurrentKey()
        {
            return Channel.GetDesignerConcurrentKey();
        }

        public virtual string GetRuntimeConcurrentKey()
        {
            return Channel.GetRuntimeConcurrentKey();
        }

        public virtual int GetDesignerConcurrentUserCount()
        {
            return Channel.GetDesignerConcurrentUserCount();
        }

        /// <summary>
        /// Gets the designer maximum concurrent user limit.
        /// </summary>
        /// <returns></returns>
        public virtual int GetDesignerMaxConcurrentUserLimit()
        {
            return Channel.GetDesignerMaxConcurrentUserLimit();
        }

        /// <summary>
        /// Gets the runtime concurrent user count.
        /// </summary>
        /// <returns></returns>
        public virtual int GetRuntimeConcurrentUserCount()
        {
            return Channel.GetRuntimeConcurrentUserCount();
        }

        /// <summary>
        /// Gets the runtime maximum concurrent user limit.
        /// </summary>
        /// <returns></returns>
        public virtual int GetRuntimeMaxConcurrentUserLimit()
        {
            return Channel.GetRuntimeMaxConcurrentUserLimit();
        }

        /// <summary>
        /// Gets the mobile concurrent user count.
        /// </summary>
        /// <returns></returns>
        public virtual int GetMobileConcurrentUserCount()
        {
            return Channel.GetMobileConcurrentUserCount();
        }

        /// <summary>
        /// Gets the mobile maximum concurrent user limit.
        /// </summary>
        /// <returns></returns>
        public virtual int GetMobileMaxConcurrentUserLimit()
        {
            return Channel.GetMobileMaxConcurrentUserLimit();
        }
        public ManagementServiceConfig GetConfig()
        {
            return Channel.GetConfig();
        }

        public virtual void UpdateConfig(ManagementServiceConfig config)
        {
            Channel.UpdateConfig(config);
        }

        public virtual string GetServiceName()
        {
            return Channel.GetServiceName();
        }
        #endregion
        #region Backups and Restoration

        public void ResetInactivityTimeout(Guid sessionId)
        {
#pragma warning disable CS0618
            Channel.ResetInactivityTimeout(sessionId);
#pragma warning restore CS0618
        }

        public ArchiveFileSet[] GetArchiveFiles()
        {
            return Channel.GetArchiveFiles();
        }

        public void BackupFileSet(ArchiveFileSet fileset)
        {
            Channel.BackupFileSet(fileset);
        }

        public void RestoreFileSet(ArchiveFileSet fileset)
        {
            Channel.RestoreFileSet(fileset);
        }
        #endregion

    }

}
