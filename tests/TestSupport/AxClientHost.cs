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
using Unity;

namespace TestSupport
{
    /// <summary>
    /// The AX data service (071) in-process on its stand-in data (the AxData.xml the test project's
    /// 083 reference copies), behind a management double that accepts the session, as the AX service
    /// of the given connection name; Logon gives 048's client service object signed on to it as admin.
    /// HostClient serves the client service on net.tcp and hands 047's ClientService, in its Unity
    /// container, a ClientServiceResilientProxy on that channel: the proxy's own constructor can't run
    /// under Mono (its named-pipe address is a hash of WMI values, and Mono's named-pipe client
    /// channels fail), so the instance is made without it.
    /// </summary>
    public class AxClientHost : IDisposable
    {
        private readonly ServiceHost<AtlasServerService> _axHost;
        private ClientServiceResilientProxy _proxy;

        public int AxPort { get; }
        public AxService Service { get; }
        public AtlasClientService Client { get; protected set; }
        public ServiceHost<AtlasClientService> ClientHost { get; private set; }

        public AxClientHost(string connection)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("AxStandInData", Path.Combine(folder, "AxData.xml"));
            Directory.SetCurrentDirectory(folder);
            AxPort = Ports.Free();
            _axHost = Atlas6Service.Open(new AtlasServerService("Atlas " + connection + " Service", AxPort.ToString(), folder), new AcceptingManagement(), AxPort, "AtlasServerService");
            Service = new AxService
            {
                Id = Guid.NewGuid(),
                Name = "AX",
                InstanceName = connection,
                DataPlatform = DataPlatform.Ax2012,
                Server = new Server { ServerName = "localhost" },
                Port = AxPort
            };
        }

        /// <summary>The client's configuration before the AX service and its admin log-on are added.</summary>
        protected virtual ClientConfig Config()
        {
            return new ClientConfig();
        }

        /// <summary>
        /// A client service object signed on to the AX service with the licence the client app read
        /// for it (046 hands it to the service object it hosts).
        /// </summary>
        public AtlasClientService Logon(License license)
        {
            ClientConfig clientConfig = Config();
            clientConfig.ServiceLogonDetails.Services = new List<Service> { Service };
            clientConfig.ServiceLogonDetails.LogonCredentialsDictionary[Service.Id] = new LogonCredential
            {
                UserName = "admin",
                Password = "axpass",
                MachineUserName = "admin",
                ServiceId = Service.Id,
                RequireAuth = true
            };
            var client = new AtlasClientService(new ConnectionSettings(), Guid.NewGuid(), license);
            client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), clientConfig);
            return client;
        }

        /// <summary>Hosts Client on net.tcp (and on the endpoints <paramref name="endpoints"/> adds) for 047's ClientService.</summary>
        protected void HostClient()
        {
            string tcp = string.Format("net.tcp://localhost:{0}/ClientService", Ports.Free());
            ClientHost = new ServiceHost<AtlasClientService>(Client);
            ClientHost.AddServiceEndpoint(typeof(IAtlasClientService), Atlas6Service.Binding(), tcp);
            ClientHost.Description.ApplyMaxItemsInObjectGraphBehavior();
            ClientHost.AddErrrHandler(new ErrorHandler());
            ClientHost.Open();
            _proxy = (ClientServiceResilientProxy)FormatterServices.GetUninitializedObject(typeof(ClientServiceResilientProxy));
            _proxy.Proxy = new AtlasClientServiceClient(Atlas6Service.Binding(), new EndpointAddress(tcp));
            _proxy.Proxy.ChannelFactory.ApplyMaxItemsInObjectGraphBehavior();
            ClientService.Container.RegisterInstance<IAtlasClientService>(_proxy);
        }

        public virtual void Dispose()
        {
            try { Client?.Logoff(); } catch (Exception) { }
            _proxy?.CloseProxy();
            Atlas6Service.Close(ClientHost, _axHost);
        }
    }
}
