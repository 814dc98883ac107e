using System;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL.Client;
using TestSupport;

namespace ClientApp.Tests
{
    /// <summary>
    /// What the client's log-on sets up, as far as Mono lets it: the AX data service and 048's client
    /// service (TestSupport's AxClientHost), not logged on. Named-pipe client channels don't work under
    /// Mono, and its test host crashes at unload with a pipe host open, so the service is hosted on
    /// net.tcp, the channel of the proxy the view models reach through 047's ClientService (the pipe
    /// endpoint the client's settings give is checked in ServiceHostTests).
    /// </summary>
    public sealed class ClientAppHost : AxClientHost
    {
        public ClientAppHost()
            : base("AX CLIENT APP TEST")
        {
            Client = new AtlasClientService(new ConnectionSettings(), Guid.NewGuid(), (License)null);
            HostClient();
        }
    }
}
