/*
 * Runs the management service as a Windows service. OnStart builds a ManagementService rooted at
 * the executable's folder, hosts it with an object-graph limit and error handler applied, and
 * opens the host; OnStop closes it. Failures in either step are logged to the Atlas event log and
 * rethrown.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.ManagementServiceLibrary;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

namespace CyriRen.Atlas6.ManagementWindowsService {
    public class ManagementWindowsService : ServiceBase {
        /// <summary>
        /// This field is static, so the host is shared process-wide; OnStart replaces it and OnStop
        /// closes whatever it holds.
        /// </summary>
        private static ServiceHost<ManagementService> _serviceHost;

        private ManagementService _server;

        private IContainer components;

        public ManagementWindowsService() {
            InitializeComponent();
        }

        protected override void OnStart(string[] args) {
            try {
                _serviceHost = new ServiceHost<ManagementService>();
                // The folder is taken from the entry assembly's location, not the working
                // directory; for C:\Svc\Host.exe it is C:\Svc.
                _server = new ManagementService(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                _serviceHost.Close();

                _serviceHost = new ServiceHost<ManagementService>(_server);

                // WCF behaviors must be added before Open.
                DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_serviceHost.Description);

                _serviceHost.AddErrrHandler(new ErrorHandler());
                _serviceHost.Open();
            }
            catch (Exception exp) {
                AtlasEventLog.Write(exp, AtlasEventLog.EventSource.ManagementService);
                // Rethrowing lets the service control manager see the start as failed once the
                // event is logged.
                throw;
            }
        }

        protected override void OnStop() {
            try {
                _serviceHost.Close();
            }
            catch (Exception exp) {
                AtlasEventLog.Write(exp, AtlasEventLog.EventSource.ManagementService);
                throw;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ServiceName = "Atlas Management Service";
        }
    }
}
