using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.CRM;
using Unity;

namespace CRM.Tests
{
    /// <summary>
    /// The CRM data service (072) hosted in-process as its Windows service (084) hosts it: CrmService
    /// built on the host's shipped exe.config and config.xml (OrganisationUri on loopback, where no
    /// CRM answers), net.tcp without security on a free loopback port, the Atlas error handler; the
    /// client is 053's AtlasServerServiceClient. The licence check of the management service is
    /// replaced by a test double in the service's Unity container (no licence exists here).
    /// </summary>
    public sealed class CrmServiceHost : IDisposable
    {
        /// <summary>Management proxy that accepts every session.</summary>
        public sealed class AcceptingManagement : ManagementResilientProxy
        {
            public override void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null)
            {
            }

            public override void RemoveUsers(List<Guid> clientSessionIdList)
            {
            }

            public override void ResetInactivityTimeout(Guid sessionId)
            {
            }
        }

        /// <summary>
        /// The service with a session registered as Logon registers it once the licence check
        /// passes, but without the CRM connection that the SDK can't make under Mono.
        /// </summary>
        public sealed class Service : CrmService
        {
            public Service(string serviceName, string portNumber, string serviceDir)
                : base(serviceName, portNumber, serviceDir)
            {
            }

            public Guid SessionWithoutConnection()
            {
                var session = new CRMServerSession(new LogonCredential { UserName = "ann", Domain = "corp", MachineUserName = "ann", ClientSessionId = Guid.NewGuid() },
                                                   OrganizationUri, CrmAuthType);
                ValidateSession(session);
                return session.Id;
            }
        }

        private readonly ServiceHost<CrmService> _host;

        public Service Server { get; }
        public AtlasServerServiceClient Client { get; }

        public CrmServiceHost()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            int port = FreePort();
            Server = new Service("Atlas CRM test", port.ToString(), folder);
            Server.Container = new UnityContainer();
            Server.Container.RegisterInstance<IManagementService>(new AcceptingManagement());

            var address = new Uri(string.Format("net.tcp://localhost:{0}/", port));
            _host = new ServiceHost<CrmService>(Server, address);
            _host.AddServiceEndpoint(typeof(IAtlasServerService), Binding(), string.Empty);
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_host.Description);
            _host.AddErrrHandler(new ErrorHandler());
            _host.Open();

            Client = new AtlasServerServiceClient(Binding(), new EndpointAddress(address));
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(Client.ChannelFactory);
        }

        private static NetTcpBinding Binding()
        {
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 104857600, MaxBufferSize = 104857600 };
            binding.ReaderQuotas.MaxStringContentLength = 104857600;
            binding.ReaderQuotas.MaxArrayLength = 104857600;
            return binding;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            try { Client.Close(); } catch (Exception) { Client.Abort(); }
            _host.Abort();
        }
    }
}
