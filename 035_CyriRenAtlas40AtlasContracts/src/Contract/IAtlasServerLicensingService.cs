/*
 * Duplex licensing contract through which a client activates, validates and releases licenses,
 * manages the server list, license pool and concurrent keys, and reads user counts and limits. Its
 * CallbackContract is IAtlasServerLicensingEvents, so a client opened on it must supply a callback
 * object, and Subscribe chooses with EventType flags which pushes it wants. ActivateLicense and
 * ValidateLicense each take a client session Guid, the same kind of id that RemoveUsers and
 * RemoveUsersAndMarkInvalid take as a list.
 */
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;

namespace CyriRen.Atlas40.AtlasContracts.Contract
{
  [ServiceContract(CallbackContract = typeof(IAtlasServerLicensingEvents))]
  public interface IAtlasServerLicensingService
  {
    [OperationContract]
    void ConnectToAtlasServerServices();

    [OperationContract]
    License ActivateLicense(License licenseDetails, string userName,
      string proxyUserName, string proxyDomain, string proxyPassword, 
      string serverName, string portNumber, ConcurrentLicenseType concurrentLicenseType, System.Guid clientSessionId);    

    [OperationContract]
    bool LicenseExist(string userName);

    [OperationContract]
    License ValidateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, string serverName, string portNumber, System.Guid clientSessionId);

    [OperationContract]
    void RemoveUsers(List<System.Guid> clientSessionIdList);

    [OperationContract]
    void RemoveUsersAndMarkInvalid(List<System.Guid> clientSessionIdList);

    /// <summary>
    /// The argument is a flags value, so several event kinds, or All, can be requested in one call;
    /// Unsubscribe takes no argument.
    /// </summary>
    [OperationContract]
    void Subscribe(EventType eventType);

    [OperationContract]
    void Unsubscribe();

    [OperationContract]
    void KeepConnection();

    [OperationContract]
    List<ServerDetails> LoadServerList();

    [OperationContract]
    void SaveServerList(IList<ServerDetails> servers, bool clientSideAuthentication, bool disableSecurity, bool cloudBasedLicensing);

    [OperationContract]
    List<User> GetOnlineUsers();

    [OperationContract]
    void ImportLicenses(List<string> licenseKeys);

    [OperationContract]
    Dictionary<string, bool> GetLicenseKeysFromPool();

    [OperationContract]
    void RefreshLicensePool();

    /// <summary>
    /// The designer and runtime keys are saved together in one call but read back by separate
    /// getters.
    /// </summary>
    [OperationContract]
    void SaveConcurrentKey(string designerConcurrentKey, string runtimeConcurrentKey);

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
    bool ClientSideAuthenticationEnabled();

    [OperationContract]
    bool SecurityDisabled();

    [OperationContract]
    bool CloudBasedLicensing();
  }
}
