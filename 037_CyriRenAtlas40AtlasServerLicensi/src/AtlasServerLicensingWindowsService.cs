/*
 * Hosts the licensing WCF service inside a Windows service. On start it creates the host, swaps
 * the serializer behavior on every operation of every endpoint, attaches an error handler and
 * opens the host. It then connects once to the Atlas server services, giving this machine's name
 * and the host's port, and discards that proxy. On stop it closes the host, and failures in either
 * step go to the event log and are rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceProcess;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using CyriRen.Atlas40.AtlasServerLicensingServiceLibrary;
using CyriRen.Atlas40.ServerServiceResource;

namespace CyriRen.Atlas40.AtlasServerLicensingWindowsService
{
    public class AtlasServerLicensingWindowsService : ServiceBase
    {
        /// <summary>
        /// Static, so it is shared by all instances; it is set in OnStart and closed in OnStop, so
        /// OnStop expects OnStart to have assigned it first.
        /// </summary>
        private static ServiceHost<AtlasServerLicensingService> _serviceHost;
        /// <summary>
        /// Holds the outgoing proxy only while OnStart runs and is set back to null once the
        /// connection call completes.
        /// </summary>
        private ServerLicensingResilientProxy _licenseServer;
        private IContainer components;

        public AtlasServerLicensingWindowsService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                _serviceHost = new ServiceHost<AtlasServerLicensingService>();
                // Behaviors are changed here, before Open, because the host's description must be
                // final by the time it opens.
                foreach (ServiceEndpoint serviceEndpoint in _serviceHost.Description.Endpoints)
                {
                    foreach (OperationDescription operationDescription in serviceEndpoint.Contract.Operations)
                    {
                        // Find returns null when the operation lacks that behavior, so removal
                        // only happens when one exists; either way each operation ends up with the
                        // preserve-references behavior in its place.
                        DataContractSerializerOperationBehavior serviceBehaviors =
                            operationDescription.Behaviors.Find<
                                DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                        if (serviceBehaviors != null)
                        {
                            operationDescription.Behaviors.Remove(serviceBehaviors);
                        }
                        operationDescription.Behaviors.Add(
                            new PreserveReferencesOperationBehavior(operationDescription));
                    }
                }
                _serviceHost.AddErrrHandler(new ErrorHandler());
                _serviceHost.Open();
                // The announced port comes from the first base address, so configuration must
                // define at least one. Built after Open: Mono's duplex client connects as soon as
                // its channel is created.
                _licenseServer = new ServerLicensingResilientProxy(null,Environment.MachineName,
                                                                  _serviceHost.BaseAddresses[0].Port.ToString());
                _licenseServer.ConnectToAtlasServerServices();
                ResilientProxy.CloseProxy(_licenseServer.Instance);
                _licenseServer = null;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, "Atlas Server Licensing App");
                // Rethrowing makes the start fail, so the service control manager reports the
                // error instead of showing a running service with no open host.
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "Atlas Server Licensing";
        }

        #endregion
    }
}
