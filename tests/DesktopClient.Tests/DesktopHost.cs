using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.AX;
using TestSupport;
using Unity;
using Xunit;

namespace DesktopClient.Tests
{
    /// <summary>
    /// What the desktop client finds running when it starts: the AX data service (071) in-process on
    /// its stand-in data behind a management double that accepts the session, and the client service
    /// object (048) signed on to it as a designer, hosted on net.tcp. The client reaches it through
    /// 047's ClientService, whose Unity container is handed a ClientServiceResilientProxy on that
    /// channel (the pipe the proxy builds has no client channel under Mono). The client keeps its
    /// files in a folder of its own.
    /// </summary>
    public sealed class DesktopHost : IDisposable
    {
        /// <summary>047's ClientService keeps the first proxy it is handed, so the test classes share one host.</summary>
        public const string Collection = "Desktop client";
        public const string Connection = "AX DESKTOP TEST";
        private readonly ServiceHost<AtlasServerService> _axHost;
        private readonly ServiceHost<AtlasClientService> _clientHost;
        private readonly ClientServiceResilientProxy _proxy;

        public AtlasClientService Client { get; }
        public string Folder { get; }

        public DesktopHost()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("AxStandInData", Path.Combine(folder, "AxData.xml"));
            Directory.SetCurrentDirectory(folder);
            int port = Ports.Free();
            _axHost = Atlas6Service.Open(new AtlasServerService("Atlas AX DESKTOP TEST Service", port.ToString(), folder), new AcceptingManagement(), port, "AtlasServerService");

            Folder = Path.Combine(Path.GetTempPath(), "atlas-desktop-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var service = new AxService
            {
                Id = Guid.NewGuid(),
                Name = "AX",
                InstanceName = Connection,
                DataPlatform = DataPlatform.Ax2012,
                Server = new Server { ServerName = "localhost" },
                Port = port
            };
            var clientConfig = new ClientConfig { PrivateSavedQueriesPath = Folder };
            clientConfig.ServiceLogonDetails.UserName = @"ATLAS\designer";
            clientConfig.ServiceLogonDetails.Password = "designerpass";
            clientConfig.ServiceLogonDetails.Services = new List<Service> { service };
            clientConfig.ServiceLogonDetails.LogonCredentialsDictionary[service.Id] = new LogonCredential
            {
                UserName = "admin",
                Password = "axpass",
                MachineUserName = "admin",
                ServiceId = service.Id,
                RequireAuth = true
            };
            var licence = new License { LicenseCapabilities = LicenseCapabilities.Designer };
            Client = new AtlasClientService(new ConnectionSettings(), Guid.NewGuid(), licence);
            Client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), clientConfig);

            string tcp = string.Format("net.tcp://localhost:{0}/ClientService", Ports.Free());
            _clientHost = new ServiceHost<AtlasClientService>(Client);
            _clientHost.AddServiceEndpoint(typeof(IAtlasClientService), Atlas6Service.Binding(), tcp);
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_clientHost.Description);
            _clientHost.AddErrrHandler(new ErrorHandler());
            _clientHost.Open();
            _proxy = (ClientServiceResilientProxy)FormatterServices.GetUninitializedObject(typeof(ClientServiceResilientProxy));
            _proxy.Proxy = new AtlasClientServiceClient(Atlas6Service.Binding(), new EndpointAddress(tcp));
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_proxy.Proxy.ChannelFactory);
            ClientService.Container.RegisterInstance<IAtlasClientService>(_proxy);
        }

        public void Dispose()
        {
            try { Client.Logoff(); } catch (Exception) { }
            _proxy.CloseProxy();
            Atlas6Service.Close(_clientHost, _axHost);
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition(DesktopHost.Collection)]
    public sealed class DesktopHostCollection : ICollectionFixture<DesktopHost>
    {
    }
}
