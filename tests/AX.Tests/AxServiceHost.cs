using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.AX;
using Unity;

namespace AX.Tests
{
    /// <summary>
    /// The AX data service (071) hosted in-process as its Windows service (083) hosts it: one
    /// AtlasServerService built on the host's shipped settings (exe.config, config.xml, AxData.xml,
    /// Labels), net.tcp without security on a free loopback port, the Atlas error handler; the client
    /// is 053's AtlasServerServiceClient. The licence check of the management service is replaced by
    /// a test double registered in the service's Unity container (no licence exists here).
    /// </summary>
    public sealed class AxServiceHost : IDisposable
    {
        /// <summary>Management proxy that accepts every session and records removals.</summary>
        public sealed class AcceptingManagement : ManagementResilientProxy
        {
            public readonly List<Guid> Removed = new List<Guid>();

            public override void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null)
            {
            }

            public override void RemoveUsers(List<Guid> clientSessionIdList)
            {
                Removed.AddRange(clientSessionIdList);
            }

            public override void ResetInactivityTimeout(Guid sessionId)
            {
            }
        }

        private readonly ServiceHost<AtlasServerService> _host;

        public AtlasServerService Server { get; }
        public AtlasServerServiceClient Client { get; }
        public AcceptingManagement Management { get; } = new AcceptingManagement();

        public AxServiceHost(string serviceName)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The stand-in reads this data file; LabelsLocation ("Labels") is taken from the working
            // folder, as when the service is started in its own folder.
            Environment.SetEnvironmentVariable("AxStandInData", Path.Combine(folder, "AxData.xml"));
            Directory.SetCurrentDirectory(folder);

            int port = FreePort();
            Server = new AtlasServerService(serviceName, port.ToString(), folder);
            Server.Container = new UnityContainer();
            Server.Container.RegisterInstance<IManagementService>(Management);

            var address = new Uri(string.Format("net.tcp://localhost:{0}/", port));
            _host = new ServiceHost<AtlasServerService>(Server, address);
            _host.AddServiceEndpoint(typeof(IAtlasServerService), Binding(), string.Empty);
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_host.Description);
            _host.AddErrrHandler(new ErrorHandler());
            _host.Open();

            Client = new AtlasServerServiceClient(Binding(), new EndpointAddress(address));
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(Client.ChannelFactory);
        }

        public static NetTcpBinding Binding()
        {
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 104857600, MaxBufferSize = 104857600 };
            binding.ReaderQuotas.MaxStringContentLength = 104857600;
            binding.ReaderQuotas.MaxArrayLength = 104857600;
            return binding;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public Session Logon(string user, string domain, string password)
        {
            return Client.Logon(new LogonCredential
            {
                UserName = user,
                Domain = domain,
                Password = password,
                MachineUserName = user,
                MachineUserDomainName = domain,
                ClientSessionId = Guid.NewGuid()
            });
        }

        public void Dispose()
        {
            try { Client.Close(); } catch (Exception) { Client.Abort(); }
            _host.Abort();
        }
    }
}
