/*
 * Runs the Atlas server as a Windows service. The constructor builds the instance name from
 * configuration. OnStart creates the AtlasServerService, hosts it over WCF with
 * reference-preserving serialization and an error handler, then opens the host. OnStop saves the
 * server cache and closes the host, so it relies on both fields set by OnStart. Start and stop
 * failures are written to the event log and rethrown.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceProcess;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasServerServiceLibrary;
using System.ComponentModel;

namespace CyriRen.Atlas40.AtlasServerWindowsService
{
    public class AtlasServerWindowsService : ServiceBase
    {
        private ServiceHost<AtlasServerService> _serviceHost;
        private AtlasServerService _server;
        private string _instanceName;
        private IContainer components;

        public AtlasServerWindowsService() 
        { 
            InitializeComponent();

            // InstanceName has no default, so a missing key throws and the service cannot be
            // built; for example "main" with no DataPlatform key gives "Atlas <version> AX2009
            // MAIN Service".
            string instanceName = ProjectInstaller.GetConfigurationValue("InstanceName").ToUpper();
            string version = AtlasVersion.VersionNumber();
            string platform = ProjectInstaller.GetConfigurationValue("DataPlatform", "AX2009").ToUpper();
            _instanceName = string.Format("Atlas {0} {1} {2} Service", version, platform, instanceName);

            EventLog.Source = InstanceName;
        }

        protected virtual string InstanceName { get { return _instanceName; } }

        protected override void OnStart(string[] args)
        {
            try
            {  
                // This first host is built only to read the port of its first base address, which
                // the server's constructor needs; it is then closed and replaced by a host
                // wrapping that server instance.
                _serviceHost = new ServiceHost<AtlasServerService>();
                _server = new AtlasServerService(InstanceName, _serviceHost.BaseAddresses[0].Port.ToString());
                _serviceHost.Close();

                _serviceHost = new ServiceHost<AtlasServerService>(_server);
                
                // Every operation of every endpoint has its data contract serializer behavior
                // swapped for PreserveReferencesOperationBehavior; this must run before Open,
                // because WCF does not apply description changes once the host is open.
                foreach (ServiceEndpoint endpoint in _serviceHost.Description.Endpoints)
                {
                    foreach (OperationDescription operation in endpoint.Contract.Operations)
                    {
                        DataContractSerializerOperationBehavior dc = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                        if (dc != null)
                            operation.Behaviors.Remove(dc);

                        operation.Behaviors.Add(new PreserveReferencesOperationBehavior(operation));
                    }
                }

                _serviceHost.AddErrrHandler(new ErrorHandler());
                _serviceHost.Open();
            }
            catch ( Exception ex )
            {
                AtlasEventLog.Write(ex);
                // Rethrowing after logging lets the service controller see that the start failed.
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                _server.SaveServerCache();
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
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = "Borealis Systems - Atlas Server Windows Service";
        }
    }
}
