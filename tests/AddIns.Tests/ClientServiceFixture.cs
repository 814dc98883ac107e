using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.AX;
using TestSupport;
using Unity;

namespace AddIns.Tests
{
    /// <summary>
    /// The AX data service (071) in-process on its stand-in, behind a management double that accepts
    /// the session, and the client service (048) logged on to it as user admin. The add-ins reach the
    /// client service through 047's ClientService, which resolves its proxy from its Unity container:
    /// the test hands in a ClientServiceResilientProxy whose channel goes to the client service over
    /// net.tcp. The proxy's own constructor can't run under Mono (its named-pipe address is a hash of
    /// WMI values, and Mono's named-pipe client channels fail), so the instance is made without it.
    /// </summary>
    public sealed class ClientServiceFixture : IDisposable
    {
        public const string Connection = "AX ADDIN TEST";
        private readonly ServiceHost<AtlasServerService> _axHost;
        private readonly ServiceHost _clientHost;
        private readonly AtlasClientService _client;

        public ClientServiceFixture()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("AxStandInData", Path.Combine(folder, "AxData.xml"));
            Directory.SetCurrentDirectory(folder);
            int axPort = Ports.Free();
            _axHost = Atlas6Service.Open(new AtlasServerService("Atlas AX ADDIN TEST Service", axPort.ToString(), folder), new AcceptingManagement(), axPort, "AtlasServerService");

            _client = new AtlasClientService(new ConnectionSettings(), Guid.NewGuid(), (License)null);
            var service = new AxService
            {
                Id = Guid.NewGuid(),
                Name = "AX",
                InstanceName = Connection,
                DataPlatform = DataPlatform.Ax2012,
                Server = new Server { ServerName = "localhost" },
                Port = axPort
            };
            var clientConfig = new ClientConfig();
            clientConfig.ServiceLogonDetails.Services = new List<Service> { service };
            clientConfig.ServiceLogonDetails.LogonCredentialsDictionary[service.Id] = new LogonCredential
            {
                UserName = "admin",
                Password = "axpass",
                MachineUserName = "admin",
                ServiceId = service.Id,
                RequireAuth = true
            };
            _client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), clientConfig);

            var address = string.Format("net.tcp://localhost:{0}/ClientService", Ports.Free());
            _clientHost = new ServiceHost(_client);
            _clientHost.AddServiceEndpoint(typeof(IAtlasClientService), Atlas6Service.Binding(), address);
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_clientHost.Description);
            _clientHost.Open();

            var proxy = (ClientServiceResilientProxy)FormatterServices.GetUninitializedObject(typeof(ClientServiceResilientProxy));
            proxy.Proxy = new AtlasClientServiceClient(Atlas6Service.Binding(), new EndpointAddress(address));
            proxy.Proxy.ChannelFactory.ApplyMaxItemsInObjectGraphBehavior();
            ClientService.Container.RegisterInstance<IAtlasClientService>(proxy);
        }

        public void Dispose()
        {
            ClientService.LogOff();
            Atlas6Service.Close(_clientHost, _axHost);
        }
    }
}
