/*
 * Wraps the licensing server's contract in a WCF duplex proxy. DuplexClientBase needs an
 * InstanceContext holding the callback object, so both constructors take one, and the service can
 * call that object back over the same channel. Each operation forwards its arguments to Channel
 * unchanged and returns the channel's result. Client sessions are identified by Guids passed to
 * activation, validation and removal, and Subscribe takes an EventType while Unsubscribe takes
 * none.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasContracts.Contract;

namespace CyriRen.Atlas40.AtlasContracts.Proxy
{
	public class AtlasServerLicensingClient : System.ServiceModel.DuplexClientBase<IAtlasServerLicensingService>, IAtlasServerLicensingService
	{
        /// <summary>
        /// Uses the default endpoint from configuration; the object inside callbackContext must
        /// implement the contract's callback interface, or channel creation throws.
        /// </summary>
        public AtlasServerLicensingClient(System.ServiceModel.InstanceContext callbackContext) :
            base(callbackContext)
        {
        }

        /// <summary>
        /// The binding must support duplex messaging for callbacks to reach callbackContext; a
        /// one-way-only binding cannot carry this contract.
        /// </summary>
        public AtlasServerLicensingClient(System.ServiceModel.InstanceContext callbackContext,
            System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(callbackContext, binding, remoteAddress)
        {
        }

#region IAtlasServerLicensingService Members

	    public void ConnectToAtlasServerServices()
        {
            Channel.ConnectToAtlasServerServices();
        }

	    /// <summary>
	    /// Server name and port travel as strings alongside the clientSessionId Guid; the service
	    /// returns a License rather than a status string.
	    /// </summary>
	    public License ActivateLicense(License licenseDetails, string userName, string proxyUserName, 
            string proxyDomain, string proxyPassword, string serverName, string portNumber,ConcurrentLicenseType concurrentLicenseType, Guid clientSessionId)
        {
            return Channel.ActivateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, serverName, portNumber, concurrentLicenseType, clientSessionId);
        }

        public bool LicenseExist(string userName)
        {
            return Channel.LicenseExist(userName);
        }

	    public License ValidateLicense(License licenseDetails, 
            string userName, string proxyUserName, string proxyDomain, string proxyPassword, string serverName, string portNumber, Guid clientSessionId)
        {
            return Channel.ValidateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, serverName, portNumber, clientSessionId);
        }

        /// <summary>
        /// The list goes in one call, and an empty list is still sent as a round trip.
        /// </summary>
        public void RemoveUsers(List<Guid> clientSessionIdList)
        {
            Channel.RemoveUsers(clientSessionIdList);
        }

        /// <summary>
        /// A separate operation from RemoveUsers, taking the same Guid list, so callers pick the
        /// behaviour by which method they call.
        /// </summary>
        public void RemoveUsersAndMarkInvalid(List<Guid> clientSessionIdList)
        {
            Channel.RemoveUsersAndMarkInvalid(clientSessionIdList);
        }

        public void Subscribe(EventType eventType)
        {
            Channel.Subscribe(eventType);
        }

        /// <summary>
        /// Takes no EventType, so it cannot cancel just one subscription made by Subscribe.
        /// </summary>
        public void Unsubscribe()
        {
            Channel.Unsubscribe();
        }

        public void KeepConnection()
        {
            Channel.KeepConnection();
        }

        public List<ServerDetails> LoadServerList()
        {
            return Channel.LoadServerList();
        }

        /// <summary>
        /// The server list and the three flags are sent together in one message.
        /// </summary>
        public void SaveServerList(IList<ServerDetails> servers, bool clientSideAuthentication, bool disableSecurity, bool cloudBasedLicensing)
        {
            Channel.SaveServerList(servers, clientSideAuthentication, disableSecurity, cloudBasedLicensing);
        }

        public List<User> GetOnlineUsers()
        {
            return Channel.GetOnlineUsers();
        }

        public void ImportLicenses(List<string> licenseKeys)
        {
            Channel.ImportLicenses(licenseKeys);
        }

        public Dictionary<string, bool> GetLicenseKeysFromPool()
        {
            return Channel.GetLicenseKeysFromPool();
        }

        public void RefreshLicensePool()
        {
            Channel.RefreshLicensePool();
        }

        public void SaveConcurrentKey(string designerConcurrentKey, string runtimeConcurrentKey)
        {
            Channel.SaveConcurrentKey(designerConcurrentKey, runtimeConcurrentKey);
        }

        public string GetDesignerConcurrentKey()
        {
            return Channel.GetDesignerConcurrentKey();
        }

        public string GetRuntimeConcurrentKey()
        {
            return Channel.GetRuntimeConcurrentKey();
        }

        /// <summary>
        /// Counts and limits are separate calls, so comparing them takes two round trips that the
        /// service may answer at different moments.
        /// </summary>
        public int GetDesignerConcurrentUserCount()
        {
            return Channel.GetDesignerConcurrentUserCount();
        }

        public int GetDesignerMaxConcurrentUserLimit()
        {
            return Channel.GetDesignerMaxConcurrentUserLimit();
        }

        public int GetRuntimeConcurrentUserCount()
        {
            return Channel.GetRuntimeConcurrentUserCount();
        }

        public int GetRuntimeMaxConcurrentUserLimit()
        {
            return Channel.GetRuntimeMaxConcurrentUserLimit();
        }

        public bool ClientSideAuthenticationEnabled()
        {
            return Channel.ClientSideAuthenticationEnabled();
        }

        public bool SecurityDisabled()
        {
            return Channel.SecurityDisabled();
        }

        public bool CloudBasedLicensing()
        {
            return Channel.CloudBasedLicensing();
        }

        #endregion 
    }
}
