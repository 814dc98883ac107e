/*
 * Drives Management Studio's view models against the management service that the "Management
 * service" collection shares. Each test first sets the activation state with
 * Studio.UseActivatedManagement, then connects through Connect. Messages the studio raised are
 * read back from Studio.Recorded. Anything a test adds to shared state is undone afterwards: the
 * Messenger handler, the service registered with the management service, and the studio
 * container's IAdministrativeService registration. OnlineAdministration answers the Add Services
 * dialog in place of a HubSpot or OData service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary;
using CyriRen.Atlas6.ManagementStudio.MVM.Model.LicenseManagement;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.ManagementStudio.Shared;
using Management.Tests;
using TestSupport;
using Unity;
using Xunit;

namespace ManagementStudio.Tests
{
    /// <summary>Management Studio connects to the running management service through its tree's connection view model.</summary>
    [Collection("Management service")]
    public class ConnectionTests
    {
        private readonly ManagementServiceHost _host;

        public ConnectionTests(ManagementServiceHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Connects as the connection page's Connect command does (its worker overload; the command itself
        /// first sets a flag through WPF's Dispatcher, which Mono's WindowsBase lacks).
        /// </summary>
        private static ConnectionDetailsViewModel Connect(int port)
        {
            var tree = ViewModelLocator.ServerManagerTreeViewModelStatic;
            // Only the server name and port are set, so the connection targets the collection's
            // management service on loopback.
            var connection = new ConnectionDetailsViewModel(new ConnectionDetails { ServerName = "localhost", Port = port });
            connection.Connect(connection.ConnectionDetails, true, Studio.Main);
            return connection;
        }

        [Fact]
        public void ConnectingIsRefusedWhileTheManagementServiceIsNotActivated()
        {
            // The refusal is not an exception: it appears among the recorded messages, and the
            // view model's IsConnected stays false.
            Studio.UseActivatedManagement(false);
            var connection = Connect(_host.Port);

            Assert.Contains("Please activate your management service license", Studio.Recorded());
            Assert.False(connection.IsConnected);
        }

        [Fact]
        public void DecliningToTakeOverAnotherStudiosSessionLeavesThisStudioDisconnected()
        {
            Studio.UseActivatedManagement(true);
            var first = Connect(_host.Port);
            // The recorded messages are joined into the failure text, so a failed connect shows
            // the studio's reason.
            Assert.True(first.IsConnected, string.Join("\n", Studio.Recorded()));

            var asked = new List<string>();
            // Every dialog is captured and answered No, which declines the takeover of the first
            // studio's session.
            Action<ShowDialogWindowMsg<AtlasDialogMessage>> answerNo = m => { asked.Add(m.ParamObject.Content); m.DialogResult = MessageBoxResultEnum.No; };
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register(this, answerNo);
            ConnectionDetailsViewModel second;
            try
            {
                second = Connect(_host.Port);
            }
            finally
            {
                // Unregistering in the finally block removes the No-answering handler even if
                // Connect throws, so later tests' dialogs are not answered by it.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(this);
            }

            Assert.Contains(asked, m => m.Contains("Do you want to take over the session?"));
            Assert.False(second.IsConnected);
            // Declining must leave the first connection's client session as the one the management
            // service still treats as current.
            Assert.True(_host.Proxy().IsCurrentClientSession(first.ClientSessionId));
        }

        [Fact]
        public void ConnectedStudioListsServicesAndReachesADataServiceByAddress()
        {
            // The AX service is only recorded with the management service, never started. Its
            // fresh Guid lets the assertion find it among services other tests may have left.
            var ax = new AxService { Id = Guid.NewGuid(), Name = "Finance AX", DataPlatform = DataPlatform.Ax2012R3, BackendServerName = "aos", BackendPort = 2712, Port = Ports.Free() };
            var server = new Server { ServerName = "finance-host", Services = new List<Service> { ax } };
            ax.Server = server;
            _host.Proxy().AddServices(new List<Server> { server });
            Studio.UseActivatedManagement(true);
            var connection = Connect(_host.Port);

            Assert.True(connection.IsConnected, string.Join("\n", Studio.Recorded()));
            // WaitFor returns false if Studio.Main's proxy never becomes non-null, which fails
            // this assert.
            Assert.True(Studio.WaitFor(() => Studio.Main.Proxy != null));
            // The tree lists what the connected proxy returns (its server nodes need WPF's
            // Dispatcher.Invoke(Action), which Mono's WindowsBase lacks, so the list is read from that proxy).
            Assert.Contains(Studio.Main.Proxy.GetServices().Single(s => s.ServerName == "finance-host").Services, s => s.Id == ax.Id);

            // A data service found by its address answers the studio's administrative client (the Add Services
            // dialog's first call); its GetServerConfig reply does not arrive under Mono (time-out), so the dialog's
            // connection test is not run here.
            using (var db = System.Threading.Tasks.Task.Run(() => new DbDataService()).Result)
            {
                var proxy = Studio.Main.CreateServerServiceProxy("localhost", db.Port, null, null, null);
                // The name returned by the data service matches the one the DbDataService double
                // was configured with.
                Assert.Equal("Atlas 6 DB studio test", proxy.GetServiceName());
                ((CyriRen.Atlas6.Contracts.Contract.IResilientProxy)proxy).CloseProxy();
            }
            // Removes the service added above, so later tests on the shared management service
            // don't list it.
            _host.Proxy().RemoveService(ax);
        }

        /// <summary>A HubSpot or OData data service's administrative endpoint, answering with its settings.</summary>
        private sealed class OnlineAdministration : IAdministrativeService
        {
            private readonly IServiceConfig _config;

            public OnlineAdministration(IServiceConfig config)
            {
                _config = config;
            }

            /// <summary>
            /// The config's DataPlatform string is parsed into the enum; a string that names no
            /// member throws.
            /// </summary>
            public DataPlatform GetDataPlatform() => (DataPlatform)Enum.Parse(typeof(DataPlatform), _config.DataPlatform);
            public string GetServiceName() => "Atlas 6 " + _config.DataPlatform;
            public IServiceConfig GetServerConfig() => _config;
            /// <summary>
            /// Only the three reading members answer; the rest throw NotSupportedException, so the
            /// dialog's add-and-test path must call none of them.
            /// </summary>
            public void MarkUserAsInvalid(Guid clientSessionId) => throw new NotSupportedException();
            public List<CyriRen.Atlas6.Common.LicensingUtilities.LicenseSession> GetValidUsers() => throw new NotSupportedException();
            public void SetManagementService(string serverName, int port) => throw new NotSupportedException();
            public void ClearCache() => throw new NotSupportedException();
            public void UpdateConfig(IServiceConfig config) => throw new NotSupportedException();
        }

        [Fact]
        public void TestingAddedHubSpotAndODataServicesFillsTheirKeyPortalAndUrl()
        {
            // The dictionary keys ApiKey and PortalId are read back later from the tested
            // wrapper's ApiKey and PortalId properties.
            var hubSpot = new ServiceConfigHubSpot(new Dictionary<string, string> { { "ApiKey", "demo-hapikey" }, { "PortalId", "62515" } }, DataPlatform.HubSpot);
            var odata = new ServiceConfigOData(new Dictionary<string, string> { { "Url", "http://localhost:5078/data/" } }, DataPlatform.OData);
            var tested = new List<ServiceWrapperViewModel>();
            try
            {
                foreach (IServiceConfig config in new IServiceConfig[] { hubSpot, odata })
                {
                    // The Add Services dialog's proxy to the data service, resolved from the studio's container.
                    Studio.Main.Container.RegisterInstance<IAdministrativeService>(new OnlineAdministration(config));
                    // The server name and port are never contacted, because the dialog resolves
                    // its proxy from the container, which now holds OnlineAdministration.
                    var add = new AddServicesViewModel { ServerName = "online-host", Port = "9700" };
                    add.AddSingleServiceCommand.Execute(null);
                    // Waits up to 60 seconds for the dialog to signal that adding and testing
                    // finished; a timeout fails the test.
                    Assert.True(add.EventCompleted.WaitOne(TimeSpan.FromSeconds(60)));
                    // Each pass builds a new AddServicesViewModel, so its list holds just the
                    // service added in that pass.
                    tested.Add(add.ServicesToAddList.Single());
                }
            }
            finally
            {
                // Puts back the resilient proxy type, so later resolutions in the shared studio
                // container reach real data services again.
                Studio.Main.Container.RegisterType<IAdministrativeService, AdministrativeServiceResilientProxy>();
            }

            // Results follow the loop's order: index 0 is HubSpot, index 1 is OData.
            Assert.Equal(ServiceStatusEnum.Online, tested[0].ServiceStatus);
            Assert.Equal("demo-hapikey", tested[0].ApiKey);
            Assert.Equal("62515", tested[0].PortalId);
            Assert.Equal("http://localhost:5078/data/", tested[1].ODataUrl);
        }
    }
}
