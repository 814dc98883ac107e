/*
 * Hosts the OLAP server object as a Windows service over WCF. The constructor passes the
 * InstanceName setting and the DataPlatform setting (default OLAP2014) from
 * ProjectInstaller.GetConfigurationValue to the base class. OnStart builds the server, then hosts
 * that one instance with UDP discovery, a raised object-graph limit and an error handler. OnStop
 * logs users off, releases the server's connection and closes the host. OnStop depends on the
 * _server and _serviceHost that OnStart assigned.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.ServiceModel.Discovery;
using CyriRen.Atlas6.Common;
using System.ServiceModel.Dispatcher;
using CyriRen.Atlas6.Common.Exceptions;
using CustomWCFAttributes = CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using OLAPServer = CyriRen.Atlas6.ServerServiceLibrary.OLAP.OLAPService;

namespace CyriRen.Atlas6.ServerWindowsService.OLAP
{
    public class OLAPService : ServiceBase
    {
        private ServiceHost<OLAPServer> _serviceHost;
        private OLAPServer _server;
        private IContainer components;

        public OLAPService()
            : base(ProjectInstaller.GetConfigurationValue("InstanceName"), ProjectInstaller.GetConfigurationValue("DataPlatform", "OLAP2014"))
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // A temporary host is created only so that its first base address can supply the
                // port number the server is constructed with.
                _serviceHost = new ServiceHost<OLAPServer>();
                var assemblyPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                _server = new OLAPServer(ServiceDisplayName, _serviceHost.BaseAddresses[0].Port.ToString(), assemblyPath);

                // The temporary host is closed and replaced by one bound to the already-built
                // _server instance, so all calls reach that single object.
                _serviceHost.Close();
                _serviceHost = new ServiceHost<OLAPServer>(_server);

                //add discovery behavior
                var sdb = new ServiceDiscoveryBehavior();
                _serviceHost.Description.Behaviors.Add(sdb);
                _serviceHost.Description.Endpoints.Add(new UdpDiscoveryEndpoint());

                //change MaxItemsInObjectGraph attribute
                CustomWCFAttributes.DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_serviceHost.Description);

                //add error handler
                _serviceHost.AddErrrHandler(new ErrorHandler());

                //open service
                _serviceHost.Open();
            }
            catch (Exception ex)
            {
                // Failures are written to the event log and then rethrown, so the start or stop
                // still fails.
                AtlasEventLog.Write(ex);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                _server.LogoffAllUsers();

                if (_server.Connection != null)
                {
                    _server.Connection.Close();
                    _server.Connection.Dispose();
                }

                _serviceHost.Close();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "Service1";
        }
    }
}
