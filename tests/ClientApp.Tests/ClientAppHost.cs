using System;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Contracts.Contract;
using TestSupport;

namespace ClientApp.Tests
{
    /// <summary>
    /// What the client's log-on sets up, as far as Mono lets it: the AX data service and 048's client
    /// service (TestSupport's AxClientHost), not logged on, hosted on its named pipe as
    /// ServiceHostUtility.InitializeServiceHost hosts it (on a pipe of its own: the client's pipe name
    /// ends in MachineInfo.GenerateHash, which reads WMI, not there under Mono). Named-pipe client
    /// channels don't work under Mono, so the host also serves net.tcp, the channel of the proxy the
    /// view models reach through 047's ClientService.
    /// </summary>
    public sealed class ClientAppHost : AxClientHost
    {
        public ClientAppHost()
            : base("AX CLIENT APP TEST")
        {
            var connectionSettings = new ConnectionSettings();
            Client = new AtlasClientService(connectionSettings, Guid.NewGuid(), (License)null);
            HostClient(host => host.AddServiceEndpoint(typeof(IAtlasClientService), ClientService.NamedPipeBinding(connectionSettings),
                "net.pipe://localhost/Global/Atlas6/ClientService/_" + Guid.NewGuid().ToString("N")));
        }
    }
}
