using System;
using System.IO;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.AX;
using TestSupport;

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

            int port = Ports.Free();
            Server = new AtlasServerService(serviceName, port.ToString(), folder);
            _host = Atlas6Service.Open(Server, Management, port, string.Empty);
            Client = Atlas6Service.Client(port, string.Empty);
        }

        public Session Logon(string user, string domain, string password) => Client.Logon(user, domain, password);

        public void Dispose() => Atlas6Service.Close(Client, _host);
    }
}
