using System;
using System.Collections.Generic;
using System.IO.Compression;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Security.Cryptography.X509Certificates;
using User = CyriRen.Atlas6.Common.LicensingUtilities.User;

namespace CyriRen.Atlas6.ManagementServiceLibrary 
{
  /// <summary>
  /// This class brokers synchronous calls to the administrative and management service hosted
  /// by the server
  /// </summary>
  public class AdministrativeServiceResilientProxy : ResilientProxy<AdministrativeServiceClient, IAdministrativeService>, IAdministrativeService, ICommonServerService
  {
    #region readonly fields

    private readonly string _serverName;

    #endregion

    #region private fields
    private string _portNumber;
    #endregion

    #region constructors

    /// <summary>
    /// Constructs a new instance of <see cref="AdministrativeServiceResilientProxy"/>
    /// </summary>
    /// <param name="serverName">the name of the server hosting the service</param>
    /// <param name="portNumber">the port number of the service</param>
    [Unity.InjectionConstructor]
    public AdministrativeServiceResilientProxy(string serverName, string portNumber)
    {
      _serverName = serverName;
      _portNumber = portNumber;
      try
      {
        InitializeAtlasServerClient(_serverName, _portNumber, null, null, null);
      }
      catch (System.Net.Sockets.SocketException)
      {
        // Mono connects a session channel as soon as it is created (.NET at the first call), so an
        // unreachable service fails here; it is left to fail at the first call, as it does on .NET.
      }
    }

    /// <summary>
    /// Constructs a new instance of <see cref="AdministrativeServiceResilientProxy"/>
    /// </summary>
    public AdministrativeServiceResilientProxy()
    {
    }

    #endregion

    #region overriden methods

    /// <summary>
    /// Handle channel failure.
    /// Clients see these errors when the channel is faulted but the communication
    /// object is not disposed (channel is faulted). Request will fail but the
    /// communication object will be recycled.
    /// </summary>
    protected override void HandleFaultedInstance()
    {
      // Order matters: the old client is closed before a new one is created from the stored server
      // name and port, then shielded.
      CloseProxy();
      // With the parameterless constructor both values are unset, so the rebuilt client gets null
      // server name and port.
      InitializeAtlasServerClient(_serverName, _portNumber, null, null, null);
      ShieldInstance();
    }

    #endregion

    #region Public Properties
    /// <summary>
    /// Changing the port does not rebuild the client; the new value only takes effect at the next
    /// fault recovery.
    /// </summary>
    public string Port
    {
      get { return _portNumber; }

      set
      {
        _portNumber = value;
      }
    }


    #endregion Public Properties

    public virtual void MarkUserAsInvalid(Guid clientSessionId)
    {
      try
      {
        Proxy.MarkUserAsInvalid(clientSessionId);
      }
      catch (MessageSecurityException)
      {
        // The faulted channel is closed and rebuilt before the single retry, so the retry runs on
        // a fresh client; a second failure propagates to the caller.
        HandleFaultedInstance();
        Proxy.MarkUserAsInvalid(clientSessionId);
      }
      catch (CommunicationException)
      {
        // The retry reuses the existing client without rebuilding it; a second failure propagates
        // to the caller.
        Proxy.MarkUserAsInvalid(clientSessionId);
      }
    }

    public virtual List<Common.LicensingUtilities.LicenseSession> GetValidUsers()
    {
      try
      {
        return Proxy.GetValidUsers();
      }
      catch (MessageSecurityException)
      {
        HandleFaultedInstance();
        return Proxy.GetValidUsers();
      }
      catch (CommunicationException)
      {
        return Proxy.GetValidUsers();
      }
    }

    /// <summary>
    /// Unlike the other calls this one has no retry, so any communication fault reaches the caller
    /// directly.
    /// </summary>
    public string GetServiceName()
    {
      return Proxy.GetServiceName();
    }

    public virtual void SetManagementService(string serverName, int port)
    {
      try
      {
        Proxy.SetManagementService(serverName, port);

      }
      catch (MessageSecurityException)
      {
        HandleFaultedInstance();
        Proxy.SetManagementService(serverName, port);
      }
      catch (CommunicationException)
      {
        Proxy.SetManagementService(serverName, port);
      }
    }

    /// <summary>
    /// The three members below exist to satisfy ICommonServerService and throw on every call.
    /// </summary>
    public void UpdateConfig(IServiceConfig config)
    {
      throw new NotImplementedException();
    }

    public IServiceConfig GetServerConfig()
    {
      throw new NotImplementedException();
    }

    public void ClearCache()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Same retry pattern as the other calls: at most one retry, with a rebuild only after a
    /// security fault.
    /// </summary>
    public DataPlatform GetDataPlatform()
    {
      try
      {
        return Proxy.GetDataPlatform();
      }
      catch (MessageSecurityException)
      {
        HandleFaultedInstance();
        return Proxy.GetDataPlatform();
      }
      catch (CommunicationException)
      {
        return Proxy.GetDataPlatform();
      }
    }
  }
}
