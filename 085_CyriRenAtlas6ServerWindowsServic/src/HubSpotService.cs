/*
 * Runs the HubSpot data service as a Windows service. The constructor names it from the configured
 * instance and the HubSpot platform. OnStart builds a HubSpotServerService, hosts it with
 * discovery, a raised serialization limit and an error handler, and then starts its refresh timer.
 * OnStop undoes these steps in order, and pause and continue only toggle the refresh timer. All of
 * these methods share the _serviceHost and _service fields that OnStart sets.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CustomWCFAttributes = CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.ServerServiceLibrary.HubSpot;

using System.ComponentModel.Design;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;

namespace CyriRen.Atlas6.ServerWindowsService.HubSpot
{
    public class HubSpotService : CyriRen.Atlas6.ServerServiceLibrary.Resources.ServiceBase
    {
        #region Constructors etc

        /// <summary>
        /// Replaced during OnStart: the first instance only supplies the port, and the second hosts
        /// _service.
        /// </summary>
        private ServiceHost<HubSpotServerService> _serviceHost;
        private HubSpotServerService _service;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The instance name comes from the InstanceName app setting, and GetConfigurationValue
        /// throws IndexOutOfRangeException if it is absent, so a missing setting fails
        /// construction.
        /// </summary>
        public HubSpotService()
            : base(ProjectInstaller.GetConfigurationValue("InstanceName"), CyriRen.Atlas6.Common.PCL.DataPlatform.HubSpot.ToString())
        {
            InitializeComponent();
        }

        [Conditional("DEBUG")]
        static void DebugMode()
        {
            Debugger.Break();
        }

        #endregion

        #region OnStart / OnStop

        protected override void OnStart(string[] args)
        {
            try
            {
                AtlasEventLog.Write("Starting HubSpot service", EventLogEntryType.Information, AtlasEventLog.EventSource.HubSpot);

                // Create host with no behavious just to retrieve the port number
                _serviceHost = new ServiceHost<HubSpotServerService>();

                // Create the service instance
                _service = new HubSpotServerService(
                    ServiceDisplayName,
                    _serviceHost.BaseAddresses[0].Port.ToString(),
                    Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                // The first host is never opened; it is closed once its port has been read, and a
                // new host is built around the service instance that now exists.
                _serviceHost.Close();

                // Re-create host, this time with service instance
                _serviceHost = new ServiceHost<HubSpotServerService>(_service);

                // Add service discover explicitly in code because app.config approach seems flaky
                var serviceDiscoveryBehavior = new ServiceDiscoveryBehavior();
                _serviceHost.Description.Behaviors.Add(serviceDiscoveryBehavior);

                // Add also the default service discover endpoint
                _serviceHost.Description.Endpoints.Add(new UdpDiscoveryEndpoint());

                // Raise max number of items in the object graph above the default 65,536
                CustomWCFAttributes.DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_serviceHost.Description);
                // The error handler and the behaviors and endpoint above are attached before Open,
                // so the host opens with them in place.
                _serviceHost.AddErrrHandler(new ErrorHandler());

                _serviceHost.Open();

                // The refresh timer starts only after Open succeeds; if Open throws, the timer is
                // never started.
                _service.StartRefreshTimer(startWithDelay: true);

                AtlasEventLog.Write("HubSpot service started", EventLogEntryType.Information, AtlasEventLog.EventSource.HubSpot);
            }
            catch (Exception ex)
            {
                // Failures are logged to the HubSpot event source and then rethrown, so the start
                // is reported as failed.
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.HubSpot);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                AtlasEventLog.Write("Stopping HubSpot service", EventLogEntryType.Information, AtlasEventLog.EventSource.HubSpot);
                // The order matters: the timer stops first so no new refresh begins, users are
                // logged off, and the host closes to stop new calls. Only then are running
                // downloads aborted and awaited. This relies on OnStart having set both fields.
                _service.StopRefreshTimer();
                _service.LogoffAllUsers();
                _serviceHost.Close();

                _service.AbortDownloadsAndDownloadsAndWait(30);
                AtlasEventLog.Write("HubSpot service stopped", EventLogEntryType.Information, AtlasEventLog.EventSource.HubSpot);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.HubSpot);
                throw;
            }
        }

        protected override void OnPause()
        {
            // Pausing stops only the refresh timer; the host stays open and keeps answering calls.
            _service.StopRefreshTimer();
        }

        protected override void OnContinue()
        {
            _service.StartRefreshTimer(startWithDelay: true);
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
        #endregion
    }
}
