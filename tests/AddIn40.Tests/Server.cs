using System;
using System.Collections.Generic;
using System.Globalization;
using AtlasServer40.Tests;
using CyriRen.Atlas40.AtlasClientServiceLibrary;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommonClient;

namespace AddIn40.Tests
{
    /// <summary>
    /// The client service object (016) logged on through net.tcp to the AX data service (038) and
    /// its AX stand-in's data, as AtlasClient40.Tests runs it (Mono's named-pipe client can't reach
    /// the client service's host, and 034's pipe address needs WMI).
    /// </summary>
    public sealed class Server : IDisposable
    {
        public readonly AtlasServerHost Host = new AtlasServerHost("Atlas AX2009 TEST Service");
        public readonly AtlasClientService Client;

        public Server()
        {
            var settings = new AtlasConnectionSettings();
            settings.Servers = new Dictionary<string, ConnectionSettingsServer>(StringComparer.OrdinalIgnoreCase)
            {
                { "AX", new ConnectionSettingsServer { Name = "AX", ServerName = "localhost", Port = Host.Client.Endpoint.Address.Uri.Port.ToString() } }
            };
            Client = new AtlasClientService(settings);
            var config = new AtlasUserConfig { Title = "Add-in tests " + Guid.NewGuid().ToString("N") };
            config.DataConnections.Add(new DataConnection { ConnectionName = "AX", ServerName = "localhost" });
            Client.Logon(Environment.UserName, "admin", "", false, CultureInfo.InvariantCulture, "axpass", config);
        }

        public void Dispose()
        {
            Client.Logoff();
            Host.Dispose();
        }
    }
}
