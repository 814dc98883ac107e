/*
 * Starts the licensing service in the test process on a free loopback port and hands out duplex
 * clients for it. The constructor adds one unsecured net.tcp endpoint at the base address, swaps
 * each operation's serializer behaviour and adds the error handler, all before Open, because a
 * host's description can no longer be changed once it is open. Connect aims a client at the same
 * Port, and Dispose aborts the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using CyriRen.Atlas40.AtlasServerLicensingServiceLibrary;

namespace Licensing40.Tests
{
    /// <summary>
    /// The licensing service hosted in-process as its Windows service (037) builds its host:
    /// ServiceHost&lt;AtlasServerLicensingService&gt; on a net.tcp base address without security,
    /// preserve-references serializers and the Atlas error handler. Clients are 035's
    /// ServerLicensingResilientProxy with a receiver that records the callbacks.
    /// </summary>
    public sealed class LicensingHost : IDisposable
    {
        private readonly ServiceHost<AtlasServerLicensingService> _host;

        public string Port { get; }

        public LicensingHost()
        {
            // Port is kept as text because both the base address and the client proxy take it as a
            // string.
            Port = FreePort().ToString();
            _host = new ServiceHost<AtlasServerLicensingService>(new Uri(string.Format("net.tcp://localhost:{0}/AtlasServerLicensingService", Port)));
            _host.AddServiceEndpoint(typeof(IAtlasServerLicensingService), new NetTcpBinding(SecurityMode.None), string.Empty);
            foreach (ServiceEndpoint endpoint in _host.Description.Endpoints)
                PreserveReferences(endpoint);
            _host.AddErrrHandler(new ErrorHandler());
            _host.Open();
        }

        public ServerLicensingResilientProxy Connect(IAtlasServerLicensingEvents receiver)
        {
            return new ServerLicensingResilientProxy(receiver, "localhost", Port);
        }

        internal static void PreserveReferences(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                var dc = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                // The default data-contract behaviour is removed before the replacement is added,
                // so each operation keeps a single serializer behaviour; an operation without one
                // just gets the new one.
                if (dc != null) operation.Behaviors.Remove(dc);
                operation.Behaviors.Add(new PreserveReferencesOperationBehavior(operation));
            }
        }

        internal static int FreePort()
        {
            // Port 0 makes the operating system pick an unused port, which is read back from
            // LocalEndpoint; the listener is then stopped so the caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _host.Abort();
        }
    }
}
