using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.AX;
using TestSupport;
using Unity;

namespace ClientApp.Tests
{
    /// <summary>
    /// What the client's log-on sets up, as far as Mono lets it: the AX data service (071) in-process
    /// on its stand-in behind a management double that accepts the session, and 048's client service
    /// hosted on its named pipe as ServiceHostUtility.InitializeServiceHost hosts it (on a pipe of its
    /// own: the client's pipe name ends in MachineInfo.GenerateHash, which reads WMI, not there under
    /// Mono). Named-pipe client channels don't work under Mono, so the host also serves net.tcp, and
    /// the client proxy the view models reach through 047's ClientService is handed in where 047
    /// resolves it, its Unity container: a ClientServiceResilientProxy whose channel is net.tcp (its
    /// constructor is skipped: it builds the pipe address from MachineInfo.GenerateHash).
    /// </summary>
    public sealed class ClientAppHost : IDisposable
    {
        private readonly ServiceHost<AtlasServerService> _axHost;

        public int AxPort { get; }
        public AtlasClientService Client { get; }
        public ServiceHost<AtlasClientService> ClientHost { get; }

        public ClientAppHost()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("AxStandInData", Path.Combine(folder, "AxData.xml"));
            Directory.SetCurrentDirectory(folder);
            AxPort = Ports.Free();
            _axHost = Atlas6Service.Open(new AtlasServerService("Atlas AX CLIENT APP TEST Service", AxPort.ToString(), folder), new AcceptingManagement(), AxPort, "AtlasServerService");

            var connectionSettings = new ConnectionSettings();
            Client = new AtlasClientService(connectionSettings, Guid.NewGuid(), (License)null);
            string tcp = string.Format("net.tcp://localhost:{0}/ClientService", Ports.Free());
            ClientHost = new ServiceHost<AtlasClientService>(Client);
            ClientHost.AddServiceEndpoint(typeof(IAtlasClientService), ClientService.NamedPipeBinding(connectionSettings), "net.pipe://localhost/Global/Atlas6/ClientService/_" + Guid.NewGuid().ToString("N"));
            ClientHost.AddServiceEndpoint(typeof(IAtlasClientService), Atlas6Service.Binding(), tcp);
            ClientHost.Description.ApplyMaxItemsInObjectGraphBehavior();
            ClientHost.AddErrrHandler(new ErrorHandler());
            ClientHost.Open();

            var proxy = (ClientServiceResilientProxy)FormatterServices.GetUninitializedObject(typeof(ClientServiceResilientProxy));
            proxy.Proxy = new AtlasClientServiceClient(Atlas6Service.Binding(), new EndpointAddress(tcp));
            proxy.Proxy.ChannelFactory.ApplyMaxItemsInObjectGraphBehavior();
            ClientService.Container.RegisterInstance<IAtlasClientService>(proxy);
        }

        public void Dispose()
        {
            Client.Logoff();
            ((ClientServiceResilientProxy)ClientService.Container.Resolve<IAtlasClientService>()).CloseProxy();
            Atlas6Service.Close(ClientHost, _axHost);
        }
    }
}
