using System;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL.Client;
using TestSupport;

namespace Client.Tests
{
    /// <summary>
    /// The AX data service (TestSupport's AxClientHost), at the address the client's server proxy
    /// calls (net.tcp://localhost:port/AtlasServerService), and the client service object created as
    /// the client (046's ServiceHostUtility.InitializeServiceHost) creates it, not logged on. Its pipe
    /// name ends in MachineInfo.GenerateHash, which reads WMI, and named-pipe client channels don't
    /// work under Mono (an open pipe host also crashed Mono's test host at unload), so the tests call
    /// the service object itself.
    /// </summary>
    public sealed class ClientServiceHost : AxClientHost
    {
        public ClientServiceHost()
            : base("AX CLIENT TEST")
        {
            Client = new AtlasClientService(new ConnectionSettings(), Guid.NewGuid(), (License)null);
        }
    }
}
