/*
 * Runs the CRM data service as a Windows service. On start it builds a CrmService object and hosts
 * it through WCF with UDP discovery. On stop it lets the server clean up, saves cache data and
 * closes the host. The base class gets the instance name and data platform from the executable's
 * configuration. OnStart sets _server and _serviceHost and OnStop uses them, so a stop depends on
 * a successful start.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.ServiceProcess;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.ServerServiceLibrary.CRM;

namespace CyriRen.Atlas6.ServerWindowsService.CRM
{
    public class CRMService : CyriRen.Atlas6.ServerServiceLibrary.Resources.ServiceBase
    {
        private CyriRen.Atlas6.Common.ServiceHost<CyriRen.Atlas6.ServerServiceLibrary.CRM.CrmService> _serviceHost;
        private CyriRen.Atlas6.ServerServiceLibrary.CRM.CrmService _server;

        /// <summary>
        /// Added to ServiceName to name the file that the server cache is written to on stop.
        /// </summary>
        protected const string CACHE_FILE_EXTENSION = ".cache";
        private IContainer components = null;

        #region [ Constructor ]
        /// <summary>
        /// InstanceName is required, and a missing key throws IndexOutOfRangeException;
        /// DataPlatform falls back to CRM2015.
        /// </summary>
        public CRMService()
            : base(ProjectInstaller.GetConfigurationValue("InstanceName"),
                   ProjectInstaller.GetConfigurationValue("DataPlatform", "CRM2015"))
        {
            InitializeComponent();
            // The service registers under the display name from the base class rather than under a
            // separate name.
            this.ServiceName = this.ServiceDisplayName;
        }
        #endregion

            #region [ public functions ]

        #region Service Events
        protected override void OnStart(string[] args)
        {
            try
            {
                // This first host is used only to read the port of its first base address, and it
                // is closed once the server object exists.
                _serviceHost = new CyriRen.Atlas6.Common.ServiceHost<CyriRen.Atlas6.ServerServiceLibrary.CRM.CrmService>();
                String hostLoc = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                AtlasEventLog.Write(string.Format("new CrmService({0}, {1}, {2})", InstanceName, _serviceHost.BaseAddresses[0].Port, hostLoc), 
                    EventLogEntryType.Information);

                _server = new CyriRen.Atlas6.ServerServiceLibrary.CRM.CrmService(ServiceDisplayName, _serviceHost.BaseAddresses[0].Port.ToString(), hostLoc);
                _serviceHost.Close();

                // A second host is built around the existing server instance, so that this
                // configured object serves the calls.
                _serviceHost = new CyriRen.Atlas6.Common.ServiceHost<CyriRen.Atlas6.ServerServiceLibrary.CRM.CrmService>(_server);
                // Add discovery support
                ServiceDiscoveryBehavior discoveryBehavior = new ServiceDiscoveryBehavior();
                _serviceHost.Description.Behaviors.Add(discoveryBehavior);
                // The discovery behavior and the UDP discovery endpoint together let clients find
                // the service through WS-Discovery probes.
                _serviceHost.Description.Endpoints.Add(new System.ServiceModel.Discovery.UdpDiscoveryEndpoint());

                CyriRen.Atlas6.Common.CustomWCFAttributes.DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(this._serviceHost.Description);
                _serviceHost.AddErrrHandler(new ErrorHandler());
                _serviceHost.Open();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                // Rethrowing after logging makes the service controller see the start as failed.
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                // The server is cleaned up and its cache may be saved before the host stops taking
                // calls.
                _server.preShutdownCleanup();
                if (_server.SaveCache)
                {
                    _server.SaveServerCache();
                }
                _serviceHost.Close();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                throw;
            }

            // FileMode.Create replaces any earlier cache file, which is named ServiceName plus
            // .cache in the common Atlas location.
            using (AtlasFileStream afs = AtlasFile.OpenStream( ServiceName + CACHE_FILE_EXTENSION, 
                                                               FileMode.Create, FileAccess.Write, AtlasFile.AtlasIOLocation.Common))
            {
                ServerCache.SaveInstanceToStream(afs);
                afs.Close();
            }
            try
            {
                _serviceHost.Close();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e);
                throw;
            }
        }
        #endregion

            #endregion

            #region [ protected functions ]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

            #region [ private functions ]
        private void InitializeComponent()
        {
            this.components = new Container();
        }
        #endregion
    }
}
