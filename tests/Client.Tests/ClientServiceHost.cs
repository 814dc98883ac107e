using System;
using System.IO;
using System.ServiceModel;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.ServerServiceLibrary.AX;
using TestSupport;

namespace Client.Tests
{
    /// <summary>
    /// The AX data service (071) in-process on its stand-in, at the address the client's server proxy
    /// calls (net.tcp://localhost:port/AtlasServerService), behind a management double that accepts the
    /// session; and the client service object created as the client (046's
    /// ServiceHostUtility.InitializeServiceHost) creates it. Its pipe name ends in MachineInfo.GenerateHash,
    /// which reads WMI, and named-pipe client channels don't work under Mono (an open pipe host also
    /// crashed Mono's test host at unload), so the tests call the service object itself.
    /// </summary>
    public sealed class ClientServiceHost : IDisposable
    {
        private readonly ServiceHost<AtlasServerService> _axHost;

        public int AxPort { get; }
        public AtlasClientService Client { get; }

        public ClientServiceHost()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("AxStandInData", Path.Combine(folder, "AxData.xml"));
            Directory.SetCurrentDirectory(folder);
            AxPort = Ports.Free();
            _axHost = Atlas6Service.Open(new AtlasServerService("Atlas AX CLIENT TEST Service", AxPort.ToString(), folder), new AcceptingManagement(), AxPort, "AtlasServerService");

            var connectionSettings = new ConnectionSettings();
            Client = new AtlasClientService(connectionSettings, Guid.NewGuid(), (License)null);
        }

        public void Dispose()
        {
            Atlas6Service.Close(_axHost);
        }
    }
}
