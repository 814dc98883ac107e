/*
 * Hosts a DbService server as a Windows-service class: start builds the server and opens a host
 * for it with discovery, serializer and error-handling behaviors; stop logs every user off before
 * closing that host. Failures in either are written to the Atlas event log and rethrown.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.ServiceModel.Discovery;
using System.Diagnostics;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.ServerServiceLibrary.DB;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;

namespace CyriRen.Atlas6.ServerWindowsService.DB {
    public class DBService : ServiceBase {
        private ServiceHost<DbService> _serviceHost;
        private DbService _server;
        private IContainer components;
        public DBService()
            : base(ProjectInstaller.GetConfigurationValue("InstanceName"), ProjectInstaller.GetConfigurationValue("DataPlatform"))
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calls are dropped from builds without the DEBUG symbol, so the debugger break happens
        /// only in debug builds.
        /// </summary>
        [Conditional("DEBUG")]
        static void DebugMode() {
			Debugger.Break();
        }
        #region Service methods
        protected override void OnStart(string[] args) {
            try {
                // A first host is built only to read the port of its first base address, which the
                // server needs; it is closed before the real host is made around that server.
                _serviceHost = new ServiceHost<DbService>();
                string exePath = Assembly.GetEntryAssembly().Location;
                _server = new DbService(this.ServiceDisplayName, _serviceHost.BaseAddresses[0].Port.ToString(), System.IO.Path.GetDirectoryName(exePath));
                _serviceHost.Close();

                _serviceHost = new ServiceHost<DbService>(_server);
				//Discovery service behaviour
                ServiceDiscoveryBehavior serviceDiscovery = new ServiceDiscoveryBehavior();
                _serviceHost.Description.Behaviors.Add(serviceDiscovery);

                _serviceHost.Description.Endpoints.Add(new UdpDiscoveryEndpoint());

                //Add serialization maitems behavior
                DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_serviceHost.Description);
                _serviceHost.AddErrrHandler(new ErrorHandler());
                _serviceHost.Open();
            } catch (Exception ex) {
                AtlasEventLog.Write(ex);
                throw;
            }
        }

        protected override void OnStop() {
            try {
                // Users are logged off while the host is still open; the host is closed only after
                // that succeeds.
                _server.LogoffAllUsers();
                _serviceHost.Close();
            } catch (Exception ex) {
                AtlasEventLog.Write(ex);
                throw;
            }
        }
        #endregion

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new Container();
            this.ServiceName = "Service1";
        }
    }
}
