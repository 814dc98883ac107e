using System;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.CRM;
using TestSupport;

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
            int port = Ports.Free();
            Server = new Service("Atlas CRM test", port.ToString(), folder);
            _host = Atlas6Service.Open<CrmService>(Server, new AcceptingManagement(), port, string.Empty);
            Client = Atlas6Service.Client(port, string.Empty);
        }

        public void Dispose() => Atlas6Service.Close(Client, _host);
    }
}
