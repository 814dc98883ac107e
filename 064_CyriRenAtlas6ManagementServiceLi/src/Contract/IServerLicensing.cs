/*
 * Declares a WCF service contract for licensing that clients call remotely. It covers activating
 * and validating licenses for users, for the management service and for individual server
 * services, and checking client sessions. It also covers listing and removing users and sessions,
 * and moving license keys between a pool and users or services. Further operations report
 * concurrent designer, runtime and mobile user counts against their limits. The code gives no
 * required call order between operations.
 */
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.PCL;
using System;
using System.Collections.Generic;
using System.ServiceModel;


namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract
{
    /// <summary>
    /// ServiceContract makes this interface a WCF contract. Each method marked OperationContract
    /// becomes a remotely callable operation, so its parameter and return types, such as License,
    /// Service, Server and User, must be serializable for transport.
    /// </summary>
    [ServiceContract]
    public interface IServerLicensing
    {
        [OperationContract]
        void ConnectToAtlasServerServices();

        [OperationContract]
        Service ConnectToAtlasServerService(Guid serviceId);

        [OperationContract]
        License ActivateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId);

        [OperationContract]
        License ActivateManagementService(License licenseDetails, string proxyUserName, string proxyDomain, string proxyPassword);

        [OperationContract]
        License ActivateServerService(Guid serviceId, string proxyUserName, string proxyDomain, string proxyPassword);

        /// <summary>
        /// FaultContract declares ServiceNotActivatedFault as a typed fault for this operation, so
        /// clients can catch it as FaultException&lt;ServiceNotActivatedFault&gt; instead of a
        /// generic fault. With a void return, the outcome of validation reaches the caller only
        /// through whether a fault is raised.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceNotActivatedFault))]
        void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null);

        [OperationContract]
        bool LicenseExist(string userName, string userDomainName);

        [OperationContract]
        License GetLicense(string userName, string userDomainName);

        [OperationContract]
        License ValidateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId);

        [OperationContract]
        License ValidateManagementServiceLicense(string proxyUserName, string proxyDomain, string proxyPassword);

        [OperationContract]
        void RemoveUsers(List<Guid> clientSessionIdList);

        [OperationContract]
        void RemoveUsersAndMarkInvalid(List<Guid> clientSessionIdList);
        
        [OperationContract]
        void RemoveUsersServiceSession(Guid clientSessionIdList, Guid ServiceId);

        [OperationContract]
        List<CyriRen.Atlas6.Common.LicensingUtilities.User> GetOnlineUsers();

        [OperationContract]
        List<CyriRen.Atlas6.Common.LicensingUtilities.User> GetAllUsers();

        [OperationContract]
        void DeleteLicenses(List<CyriRen.Atlas6.Common.LicensingUtilities.User> users);

        [OperationContract]
        List<LicensePoolLicense> GetLicenseKeysFromPool();

        [OperationContract]
        void GetRelatedLicenses(string proxyDomain, string proxyUserName, string proxyPassword);

        [OperationContract]
        void RefreshLicensePool();

        [OperationContract]
        void AllocateLicenseKeys(Dictionary<string, string> licenseKeys);

        [OperationContract]
        Dictionary<string, string> GetAllocatedLicenseKeys();

        [OperationContract]
        string AllocateLicenseKeyFromPool(string userName, bool designer);

        [OperationContract]
        List<Server> AllocateServiceLicenseKeyFromPool(List<Guid> serviceId);

        /// <summary>
        /// This member has no OperationContract attribute, so WCF does not expose it as an
        /// operation to remote clients. Only code holding the interface or the implementing class
        /// in-process can invoke it.
        /// </summary>
        void UnassignServiceLicenseKeyFromPool(List<Service> services);

        [OperationContract]
        bool AllocateServiceLicenseKey(Guid serviceId, string licenseKey);

        [OperationContract]
        List<LicensePoolLicense> UnAllocatedProductionServerLicenseKey();

        [OperationContract]
        List<Server> ClearServiceLicenseKey(List<Guid> serviceId);

        [OperationContract]
        string GetDesignerConcurrentKey();

        [OperationContract]
        string GetRuntimeConcurrentKey();

        [OperationContract]
        int GetDesignerConcurrentUserCount();

        [OperationContract]
        int GetDesignerMaxConcurrentUserLimit();

        [OperationContract]
        int GetRuntimeConcurrentUserCount();

        [OperationContract]
        int GetRuntimeMaxConcurrentUserLimit();

        [OperationContract]
        int GetMobileConcurrentUserCount();

        [OperationContract]
        int GetMobileMaxConcurrentUserLimit();

        [OperationContract]
        string GetServiceName();

        [OperationContract]
        void ResetInactivityTimeout(Guid sessionId);
    }
}
