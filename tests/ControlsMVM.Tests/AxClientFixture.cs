using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.ServerServiceLibrary.AX;
using Moq;
using TestSupport;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// The AX data service (071) in-process on its stand-in data behind a management double that accepts
    /// the session, and the client service object (048) signed on to it as admin, as the add-in's
    /// controller holds it. Atlas() gives the view models a controller double that hands metadata
    /// requests to that client and keeps its files (AtlasIO) in a folder of its own.
    /// </summary>
    public sealed class AxClientFixture : IDisposable
    {
        public const string Connection = "AX MVM TEST";
        private readonly ServiceHost<AtlasServerService> _axHost;

        public AtlasClientService Client { get; }
        public AxService Service { get; }
        public string Folder { get; }

        public AxClientFixture()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("AxStandInData", Path.Combine(folder, "AxData.xml"));
            Directory.SetCurrentDirectory(folder);
            int port = Ports.Free();
            _axHost = Atlas6Service.Open(new AtlasServerService("Atlas AX MVM TEST Service", port.ToString(), folder), new AcceptingManagement(), port, "AtlasServerService");

            Folder = Path.Combine(Path.GetTempPath(), "atlas-mvm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Service = new AxService
            {
                Id = Guid.NewGuid(),
                Name = "AX",
                InstanceName = Connection,
                DataPlatform = DataPlatform.Ax2012,
                Server = new Server { ServerName = "localhost" },
                Port = port
            };
            Client = Logon(null);
        }

        /// <summary>
        /// A client service object signed on to the AX service with the licence the client app
        /// read for it (046 hands it to the service object it hosts).
        /// </summary>
        public AtlasClientService Logon(License license)
        {
            var clientConfig = new ClientConfig { PrivateSavedQueriesPath = Folder };
            clientConfig.ServiceLogonDetails.Services = new List<Service> { Service };
            clientConfig.ServiceLogonDetails.LogonCredentialsDictionary[Service.Id] = new LogonCredential
            {
                UserName = "admin",
                Password = "axpass",
                MachineUserName = "admin",
                ServiceId = Service.Id,
                RequireAuth = true
            };
            var client = new AtlasClientService(new ConnectionSettings(), Guid.NewGuid(), license);
            client.Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), clientConfig);
            return client;
        }

        public IAtlasController Atlas()
        {
            IAtlasIO io = new AtlasIO();
            io.Initialize(Client);
            var atlas = new Mock<IAtlasController>();
            atlas.Setup(a => a.Client).Returns(Client);
            atlas.Setup(a => a.IO).Returns(io);
            atlas.Setup(a => a.State).Returns(new ApplicationState());
            atlas.Setup(a => a.UserSettings).Returns(new AtlasUserSettings());
            atlas.Setup(a => a.EntityList(It.IsAny<string>())).Returns((string c) => Client.EntityList(c));
            atlas.Setup(a => a.EntityByName(It.IsAny<string>(), It.IsAny<string>())).Returns((string c, string t) => Client.EntityByName(c, t));
            return atlas.Object;
        }

        public void Dispose()
        {
            try { Client.Logoff(); } catch (Exception) { }
            Atlas6Service.Close(_axHost);
            Directory.Delete(Folder, true);
        }
    }
}
