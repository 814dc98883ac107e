/*
 * Hosts the server library's OData service as a Windows service, with the instance name and data
 * platform read from the executable's configuration passed to the base. OnStart builds a first
 * host only to read the port of its first base address. It then creates the server object with the
 * display name, that port and the executable's folder, and closes the first host. A second host is
 * built around that same server object, with UDP discovery, a serializer limit and an error
 * handler. OnStop logs users off through that object before closing the host, and both methods log
 * failures and rethrow.
 */
namespace CyriRen.Atlas6.ServerWindowsService.OData
{
  using System;
  using CyriRen.Atlas6.Common.CustomWCFAttributes;
  using CyriRen.Atlas6.Common.Exceptions;
  using CyriRen.Atlas6.ServerServiceLibrary.Resources;
  using CyriRen.Atlas6.CommonServer;
  using System.ComponentModel;
  using System.Reflection;
  using System.ServiceModel.Discovery;
  using System.IO;
  using Common;
  // The host is a Windows service: its base is the Resources ServiceBase (instance name, data platform).
  using ServiceBase = CyriRen.Atlas6.ServerServiceLibrary.Resources.ServiceBase;

  public class ODataService : ServiceBase
  {
    private ServiceHost<ServerServiceLibrary.OData.ODataService> _serviceHost;
    private ServerServiceLibrary.OData.ODataService _server;
    private System.ComponentModel.IContainer components = null;

    public ODataService() : base(ProjectInstaller.GetConfigurationValue("InstanceName"), ProjectInstaller.GetConfigurationValue("DataPlatform"))
    {
      this.InitializeComponent();
    }

    protected override void OnStart(string[] args)
    {
      try
      {
        _serviceHost = new ServiceHost<ServerServiceLibrary.OData.ODataService>();
        // The first host supplies only the port string; the exe directory comes from the entry
        // assembly's location.
        _server = new ServerServiceLibrary.OData.ODataService(ServiceDisplayName, _serviceHost.BaseAddresses[0].Port.ToString(), Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
        _serviceHost.Close();

        // Hosting this existing instance means the calls in OnStop act on the object that serves
        // requests.
        _serviceHost = new ServiceHost<ServerServiceLibrary.OData.ODataService>(_server);
    //
    // UDP discoverable endpoint
    //
    ServiceDiscoveryBehavior discoveryBehavior = new ServiceDiscoveryBehavior();
        _serviceHost.Description.Behaviors.Add(discoveryBehavior);
        // The discovery behavior plus a UDP discovery endpoint let clients find the service by
        // probing the network.
        _serviceHost.Description.Endpoints.Add(new UdpDiscoveryEndpoint());

        DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_serviceHost.Description);
        _serviceHost.AddErrrHandler(new ErrorHandler());

        _serviceHost.Open();
      }
      catch (Exception exc)
      {
        // The error is written to the event log and rethrown, so the start itself fails rather
        // than leaving a half-built host.
        Common.AtlasEventLog.Write(exc, Common.AtlasEventLog.EventSource.ServerServiceRunning);
        throw;
      }
    }

    protected override void OnStop()
    {
      try
      {
        // Users are logged off first, while the host is still open.
        _server.LogoffAllUsers();
        _serviceHost.Close();
      }
      catch (Exception exc)
      {
        Common.AtlasEventLog.Write(exc, Common.AtlasEventLog.EventSource.ServerServiceRunning);
        throw;
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.ServiceName = "Service1";
    }
  }
}
