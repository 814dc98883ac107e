/*
 * Hosts an AtlasServerService in the test process and exposes a client to it. The constructor
 * picks a free port and hosts the given service instance at a net.tcp address on that port. It
 * replaces each operation's serializer behavior on both the service and the client side and adds
 * the error handler. The host is opened before the client is created, so the client's first call
 * finds a listener. Dispose closes the client first and then aborts the host.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using CyriRen.Atlas40.AtlasServerServiceLibrary;
using TestSupport;

namespace AtlasServer40.Tests
{
    /// <summary>
    /// The AX data service hosted in-process as its Windows service (010) hosts it: one
    /// AtlasServerService instance told its port, preserve-references serializers on every
    /// operation, the Atlas error handler, net.tcp without security on localhost. The client is 035's
    /// AtlasServerServiceClient with the same serializer swap the Atlas client service makes.
    /// </summary>
    public sealed class AtlasServerHost : IDisposable
    {
        private readonly ServiceHost<AtlasServerService> _host;

        public AtlasServerServiceClient Client { get; }

        public AtlasServerHost(string serviceName)
        {
            int port = Ports.Free();
            var address = new Uri(string.Format("net.tcp://localhost:{0}/AtlasServerService", port));
            // The same port number is passed to the service as a string and also used in the
            // listening address.
            var server = new AtlasServerService(serviceName, port.ToString());

            _host = new ServiceHost<AtlasServerService>(server, address);
            // An empty relative address places the endpoint at the base address the client is
            // given.
            _host.AddServiceEndpoint(typeof(IAtlasServerService), Binding(), string.Empty);
            // This loop must run after AddServiceEndpoint, because it only touches endpoints
            // already in the description.
            foreach (ServiceEndpoint endpoint in _host.Description.Endpoints)
                PreserveReferences(endpoint);
            _host.AddErrrHandler(new ErrorHandler());
            _host.Open();

            Client = new AtlasServerServiceClient(Binding(), new EndpointAddress(address));
            PreserveReferences(Client.Endpoint);
        }

        /// <summary>
        /// A new binding is built for each side with equal settings; 104857600 bytes is 100 × 1024
        /// × 1024, the largest message either side accepts.
        /// </summary>
        private static NetTcpBinding Binding()
        {
            return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 104857600, MaxBufferSize = 104857600 };
        }

        /// <summary>
        /// The built-in DataContractSerializerOperationBehavior is removed, if present, and
        /// PreserveReferencesOperationBehavior is added. The same swap is applied to both ends so
        /// that they serialize messages alike.
        /// </summary>
        private static void PreserveReferences(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                var dc = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (dc != null) operation.Behaviors.Remove(dc);
                operation.Behaviors.Add(new PreserveReferencesOperationBehavior(operation));
            }
        }

        public Session Logon(string user, string domain, string password)
        {
            // The machine user comes from Environment.UserName, and every logon gets a new client
            // session Guid.
            return Client.Logon(Environment.UserName, user, domain, false, password, Guid.NewGuid());
        }

        public void Dispose()
        {
            ResilientProxy.CloseProxy(Client);
            // Abort does not wait for open channels to finish.
            _host.Abort();
        }
    }
}
