/*
 * Callback contract through which the licensing server pushes changes to a connected client:
 * online users, error and info messages, the license pool, and designer and runtime
 * concurrent-user counts and limits.
 */
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;

namespace CyriRen.Atlas40.AtlasContracts.Contract
{
  public interface IAtlasServerLicensingEvents
  {
    /// <summary>
    /// Every callback is one-way, so the server does not wait for the client to process it and gets
    /// no result or fault back.
    /// </summary>
    [OperationContract(IsOneWay = true)]    
    void OnOnlineUserListChanged(List<User> onlineUsers);

    [OperationContract(IsOneWay = true)]    
    void OnErrorMsg(string errorMsg);

    [OperationContract(IsOneWay = true)]    
    void OnInfoMsg(string infoMsg);

    [OperationContract(IsOneWay = true)]
    void OnLicensePoolChange(Dictionary<string, bool> licensePool);

    [OperationContract(IsOneWay = true)]
    void OnDesignerConcurrentUserCountChange(int count);

    [OperationContract(IsOneWay = true)]
    void OnDesignerMaxConcurrentUserLimitChange(int max);

    [OperationContract(IsOneWay = true)]
    void OnRuntimeConcurrentUserCountChange(int count);

    [OperationContract(IsOneWay = true)]
    void OnRuntimeMaxConcurrentUserLimitChange(int max);
  }
}
