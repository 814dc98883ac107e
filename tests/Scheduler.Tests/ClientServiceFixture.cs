using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ServerServiceLibrary.AX;
using TestSupport;
using Xunit;

namespace Scheduler.Tests
{
    [CollectionDefinition("Client service")]
    public class ClientServiceCollection : ICollectionFixture<ClientServiceFixture>
    {
    }

    /// <summary>
    /// The AX data service (071) in-process on its stand-in behind a management double that accepts
    /// the session, and the client service object (048) logged on to it as admin: the scheduler
    /// takes the client service from a callback, and its net.pipe channel has no client under Mono,
    /// so the object itself is handed in.
    /// </summary>
    public sealed class ClientServiceFixture : IDisposable
    {
        public const string Connection = "AX SCHEDULER TEST";
        private readonly ServiceHost<AtlasServerService> _axHost;

        public AtlasClientService Client { get; }

        public ClientServiceFixture()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("AxStandInData", Path.Combine(folder, "AxData.xml"));
            Directory.SetCurrentDirectory(folder);
            int axPort = Ports.Free();
            _axHost = Atlas6Service.Open(new AtlasServerService("Atlas AX SCHEDULER TEST Service", axPort.ToString(), folder), new AcceptingManagement(), axPort, "AtlasServerService");

            Client = new AtlasClientService(new ConnectionSettings(), Guid.NewGuid(), (License)null);
            var service = new AxService
            {
                Id = Guid.NewGuid(),
                Name = "AX",
                InstanceName = Connection,
                DataPlatform = DataPlatform.Ax2012,
                Server = new Server { ServerName = "localhost" },
                Port = axPort
            };
            var clientConfig = new ClientConfig();
            clientConfig.ServiceLogonDetails.Services = new List<Service> { service };
            clientConfig.ServiceLogonDetails.LogonCredentialsDictionary[service.Id] = new LogonCredential
            {
                UserName = "admin",
                Password = "axpass",
                MachineUserName = "admin",
                ServiceId = service.Id,
                RequireAuth = true
            };
            Client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), clientConfig);
        }

        public void Dispose()
        {
            Atlas6Service.Close(_axHost);
        }
    }
}
