using System;
using System.IO;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM;
using Moq;
using TestSupport;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// The AX data service and the client service object signed on to it as admin (TestSupport's
    /// AxClientHost), as the add-in's controller holds it. Atlas() gives the view models a controller
    /// double that hands metadata requests to that client and keeps its files (AtlasIO) in a folder
    /// of its own.
    /// </summary>
    public sealed class AxClientFixture : AxClientHost
    {
        public const string Connection = "AX MVM TEST";

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "atlas-mvm-" + Guid.NewGuid().ToString("N"));

        public AxClientFixture()
            : base(Connection)
        {
            Directory.CreateDirectory(Folder);
            Client = Logon(null);
        }

        protected override ClientConfig Config()
        {
            return new ClientConfig { PrivateSavedQueriesPath = Folder };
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

        public override void Dispose()
        {
            base.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
