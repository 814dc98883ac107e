/*
 * Client-side wrapper for the licensing service that rebuilds its WCF channel after a fault and
 * relays server callbacks. The constructor builds an AtlasServerLicensingClient over net.tcp to
 * the given server and port, with the proxy itself as the callback instance, and hooks the
 * channel's Faulted event. A fault, or a read of Instance while the client is faulted, closing or
 * closed, closes the old client and builds a new one for the same server and port. Service methods
 * forward to whichever client the field holds at that moment, and callbacks are passed on to the
 * supplied events object.
 */
using System;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasContracts.Contract;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;

namespace CyriRen.Atlas40.AtlasContracts.Proxy
{
  public class ServerLicensingResilientProxy : ResilientProxy, IAtlasServerLicensingService, IAtlasServerLicensingEvents
  {
    /// <summary>
    /// Receiver of relayed callbacks; may be null, in which case each event the server pushes is
    /// dropped.
    /// </summary>
    private readonly IAtlasServerLicensingEvents _proxyReference;

    private readonly string _licensingServerName;
    private readonly string _licensingServerPort;

    /// <summary>
    /// Replaced on every rebuild, so a reference to the client kept elsewhere goes stale after a
    /// fault.
    /// </summary>
    private AtlasServerLicensingClient _licensingClient;

    public ServerLicensingResilientProxy(IAtlasServerLicensingEvents proxyReference, string licensingServerName, string licensingServerPort)
    {
      _proxyReference = proxyReference;
      _licensingServerName = licensingServerName;
      _licensingServerPort = licensingServerPort;
      // Building the client here means Instance and the forwarding methods find a client already
      // set in the field.
      InitializeAtlasServerLicensingClient(_licensingServerName, _licensingServerPort);
    }

    /// <summary>
    /// Records the client as current and subscribes HandleFaultedInstance to its inner channel's
    /// Faulted event, so a faulted channel is replaced without the caller asking.
    /// </summary>
    private void ShieldInstance(AtlasServerLicensingClient licensingClient)
    {
      _licensingClient = licensingClient;
      _licensingClient.InnerChannel.Faulted += (sender, e) =>HandleFaultedInstance();
    }

    /// <summary>
    /// Order matters: the old client must be closed while the field still holds it, because
    /// InitializeAtlasServerLicensingClient overwrites the field.
    /// </summary>
    private void HandleFaultedInstance()
    {
      CloseProxy(_licensingClient);
      InitializeAtlasServerLicensingClient(_licensingServerName, _licensingServerPort);
      ShieldInstance(_licensingClient);
    }

    public AtlasServerLicensingClient Instance
    {
      get
      {
        // A closed or closing client cannot send, so these states are rebuilt the same way as a
        // fault; a client in any other state is returned as is.
        if (_licensingClient.State == CommunicationState.Faulted || _licensingClient.State == CommunicationState.Closed || _licensingClient.State == CommunicationState.Closing)
        {
          HandleFaultedInstance();
        }

        return _licensingClient;
      }
    }

    private void InitializeAtlasServerLicensingClient(string licensingServerName, string licensingServerPort)
    {
      var binding = InitializeServerTcpBinding();
      var endpointAddress = new EndpointAddress(new Uri(string.Format("net.tcp://{0}:{1}/AtlasServerLicensingService", licensingServerName, licensingServerPort)),
        EndpointIdentity.CreateSpnIdentity(""));

      // Open, close and send each get five minutes; receive gets 23 hours 59 minutes, which bounds
      // how long the duplex channel can wait between incoming messages before it times out.
      binding.CloseTimeout = new TimeSpan(0, 5, 0);
      binding.OpenTimeout = new TimeSpan(0, 5, 0);
      binding.SendTimeout = new TimeSpan(0, 5, 0);
      binding.ReceiveTimeout = new TimeSpan(23, 59, 00);
      // new InstanceContext(this) makes this object the callback target, so server pushes land in
      // the On methods below.
      _licensingClient = new AtlasServerLicensingClient(new InstanceContext(this), binding, endpointAddress);

      // Behaviours must be changed before the channel opens; each operation's default data
      // contract serializer behaviour is removed and a PreserveReferencesOperationBehavior built
      // for that operation is added in its place.
      foreach (OperationDescription operation in _licensingClient.ChannelFactory.Endpoint.Contract.Operations)
      {
        DataContractSerializerOperationBehavior dataContractBehavior =
               operation.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
        if (dataContractBehavior != null)
        {
          operation.Behaviors.Remove(dataContractBehavior);
        }

        operation.Behaviors.Add(new PreserveReferencesOperationBehavior(operation));
      }

      ShieldInstance(_licensingClient);
    }

    public void ConnectToAtlasServerServices()
    {
       // Each service method here forwards straight to the client field and returns its result
       // unchanged; it does not go through Instance, so no state check runs on this path.
       _licensingClient.ConnectToAtlasServerServices(); 
    }

    public License ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, string serverName, string portNumber, ConcurrentLicenseType concurrentLicenseType, Guid clientSessionId)
    {
      return _licensingClient.ActivateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, serverName, portNumber, concurrentLicenseType, clientSessionId); 
    }

    public bool LicenseExist(string userName)
    {
      return _licensingClient.LicenseExist(userName); 
    }

    public License ValidateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, string serverName, string portNumber, Guid clientSessionId)
    {
      return _licensingClient.ValidateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, serverName, portNumber, clientSessionId); 
    }

    public void RemoveUsers(List<Guid> clientSessionIdList)
    {
      _licensingClient.RemoveUsers(clientSessionIdList); 
    }

    public void RemoveUsersAndMarkInvalid(List<Guid> clientSessionIdList)
    {
      _licensingClient.RemoveUsersAndMarkInvalid(clientSessionIdList); 
    }

    public void Subscribe(EventType eventType)
    {
      _licensingClient.Subscribe(eventType); 
    }

    public void Unsubscribe()
    {
      _licensingClient.Unsubscribe(); 
    }

    public void KeepConnection()
    {
       _licensingClient.KeepConnection(); 
    }

    public List<ServerDetails> LoadServerList()
    {
      return _licensingClient.LoadServerList(); 
    }

    public void SaveServerList(IList<ServerDetails> servers, bool clientSideAuthentication, bool disableSecurity, bool cloudBasedLicensing)
    {
      _licensingClient.SaveServerList(servers, clientSideAuthentication, disableSecurity, cloudBasedLicensing); 
    }

    public List<User> GetOnlineUsers()
    {
      return _licensingClient.GetOnlineUsers(); 
    }

    public void ImportLicenses(List<string> licenseKeys)
    {
      _licensingClient.ImportLicenses(licenseKeys); 
    }

    public Dictionary<string, bool> GetLicenseKeysFromPool()
    {
      return _licensingClient.GetLicenseKeysFromPool(); 
    }

    public void RefreshLicensePool()
    {
      _licensingClient.RefreshLicensePool(); 
    }

    public void SaveConcurrentKey(string designerConcurrentKey, string runtimeConcurrentKey)
    {
      _licensingClient.SaveConcurrentKey(designerConcurrentKey, runtimeConcurrentKey); 
    }

    public string GetDesignerConcurrentKey()
    {
      return _licensingClient.GetDesignerConcurrentKey();
    }

    public string GetRuntimeConcurrentKey()
    {
      return _licensingClient.GetRuntimeConcurrentKey();
    }

    public int GetDesignerConcurrentUserCount()
    {
      return _licensingClient.GetDesignerConcurrentUserCount(); 
    }

    public int GetDesignerMaxConcurrentUserLimit()
    {
      return _licensingClient.GetDesignerMaxConcurrentUserLimit(); 
    }

    public int GetRuntimeConcurrentUserCount()
    {
      return _licensingClient.GetRuntimeConcurrentUserCount(); 
    }

    public int GetRuntimeMaxConcurrentUserLimit()
    {
      return _licensingClient.GetRuntimeMaxConcurrentUserLimit(); 
    }

    public bool ClientSideAuthenticationEnabled()
    {
      return _licensingClient.ClientSideAuthenticationEnabled(); 
    }

    public bool SecurityDisabled()
    {
      return _licensingClient.SecurityDisabled(); 
    }

    public bool CloudBasedLicensing()
    {
      return _licensingClient.CloudBasedLicensing(); 
    }


    /// <summary>
    /// Each callback method relays its argument unchanged to the supplied events object after a
    /// null check.
    /// </summary>
    public void OnOnlineUserListChanged(List<User> onlineUsers)
    {
      if (_proxyReference != null)
        _proxyReference.OnOnlineUserListChanged(onlineUsers);
    }

    public void OnErrorMsg(string errorMsg)
    {
      if (_proxyReference != null)
        _proxyReference.OnErrorMsg(errorMsg);
    }

    public void OnInfoMsg(string infoMsg)
    {
      if (_proxyReference != null)
        _proxyReference.OnInfoMsg(infoMsg);
    }

    public void OnLicensePoolChange(Dictionary<string, bool> licensePool)
    {
      if (_proxyReference != null)
        _proxyReference.OnLicensePoolChange(licensePool);
    }

    public void OnDesignerConcurrentUserCountChange(int count)
    {
      if (_proxyReference != null)
       _proxyReference.OnDesignerConcurrentUserCountChange(count);
    }

    public void OnDesignerMaxConcurrentUserLimitChange(int max)
    {
      if (_proxyReference != null)
        _proxyReference.OnDesignerMaxConcurrentUserLimitChange(max);
    }

    public void OnRuntimeConcurrentUserCountChange(int count)
    {
      if (_proxyReference != null)
        _proxyReference.OnRuntimeConcurrentUserCountChange(count);
    }

    public void OnRuntimeMaxConcurrentUserLimitChange(int max)
    {
      if (_proxyReference != null)
        _proxyReference.OnRuntimeMaxConcurrentUserLimitChange(max);
    }
  }
}
