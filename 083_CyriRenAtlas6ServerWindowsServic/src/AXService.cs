/*
 * Runs the server as a Windows service. The constructor passes the configured instance name and
 * data platform (default "AX2009") to the base class. OnStart hosts one AtlasServerService
 * instance over WCF with UDP discovery, and OnStop may save that server's cache before it closes
 * the host. Errors during start or stop go to the event log and are rethrown, so the service
 * control manager sees the failure.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.ServiceModel.Channels;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.AX;
using System.ServiceModel.Discovery;

namespace CyriRen.Atlas6.ServerWindowsService.AX
{
    public class AXService : ServiceBase
    {
        private ServiceHost<AtlasServerService> _serviceHost;
        private AtlasServerService _server;
        private IContainer components;

        public AXService() : base( ProjectInstaller.GetConfigurationValue( "InstanceName" ), ProjectInstaller.GetConfigurationValue( "DataPlatform", "AX2009" ) )
        {
            InitializeComponent();
        }

        protected override void OnStart( string[] args )
        {
            try
            {
                // This first host exists only so the port of its first base address can be read
                // and passed to the server; it is closed right after.
                _serviceHost = new ServiceHost<AtlasServerService>();

                string exePath = Path.GetDirectoryName( Assembly.GetEntryAssembly().Location );
                _server = new AtlasServerService( ServiceDisplayName, _serviceHost.BaseAddresses[ 0 ].Port.ToString(), exePath );
                _serviceHost.Close();

                // The host is rebuilt around the existing _server object, which OnStop later uses
                // to save the cache.
                _serviceHost = new ServiceHost<AtlasServerService>( _server );
                _serviceHost.Description.Behaviors.Add( new ServiceDiscoveryBehavior() );
                // The discovery behavior and UDP endpoint let clients find the service by
                // multicast probes instead of a fixed address.
                _serviceHost.Description.Endpoints.Add( new UdpDiscoveryEndpoint() );
                // Description changes like this must happen before Open, since WCF builds its
                // runtime from the description at that point.
                DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior( _serviceHost.Description );
                _serviceHost.AddErrrHandler( new ErrorHandler() );
                _serviceHost.Open();
            }
            catch ( Exception ex )
            {
                AtlasEventLog.Write( ex );
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                // The cache is saved while the host is still open, before Close.
                if ( _server.SaveCache )
                    _server.SaveServerCache();

                _serviceHost.Close();
            }
            catch ( Exception ex )
            {
                AtlasEventLog.Write( ex );
                throw;
            }
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // AXService
            // 
            this.components = new Container();
            ServiceName = "CyriRen - Atlas Server Windows Service"; 
        }

        #endregion
    }
}
