using System;
using System.ServiceModel;
using CyriRen.Atlas.CommonServer;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.Server;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasContracts.Proxy;

namespace Licensing40.Tests
{
    /// <summary>
    /// An Atlas 4.0 data server: 027's ServerServiceBase (the base of the AX data service 038) with
    /// its licensing relay, hosted on loopback net.tcp like 010 hosts 038. Logon is its only
    /// addition: it records a session the way 038's Logon does under server-based licensing.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class DataServer : ServerServiceBase, IDisposable
    {
        private readonly ServiceHost<DataServer> _host;

        public DataServer(int port) : base("Atlas TEST Service", port.ToString())
        {
            _host = new ServiceHost<DataServer>(this, new Uri(string.Format("net.tcp://localhost:{0}/AtlasServerService", port)));
            _host.AddServiceEndpoint(typeof(IAtlasServerService), new NetTcpBinding(SecurityMode.None), string.Empty);
            LicensingHost.PreserveReferences(_host.Description.Endpoints[0]);
            _host.AddErrrHandler(new ErrorHandler());
            _host.Open();
        }

        public string Port { get { return PortNumber; } }

        public ServerSession LogonUser(string machineUserName, Guid clientSessionId)
        {
            var session = new ServerSession(machineUserName, machineUserName, "", clientSessionId);
            lock (SessionsLock)
            {
                Sessions[session.Id] = session;
                SessionsByClientSessionId.Add(clientSessionId, session.GenerateLicenseSession());
            }
            return session;
        }

        /// <summary>
        /// The send timeout covers the relay's closing of its duplex licensing client, which under
        /// Mono waits out the close timeout before the answer is returned.
        /// </summary>
        public AtlasServerServiceClient Client()
        {
            var client = new AtlasServerServiceClient(new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromMinutes(5) }, new EndpointAddress(string.Format("net.tcp://localhost:{0}/AtlasServerService", PortNumber)));
            LicensingHost.PreserveReferences(client.Endpoint);
            return client;
        }

        public void Dispose()
        {
            _host.Abort();
        }
    }
}
