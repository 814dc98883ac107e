using System;
using System.IO;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using TestSupport;
using Xunit;

namespace DesktopClient.Tests
{
    /// <summary>
    /// What the desktop client finds running when it starts: the AX data service and the client
    /// service object signed on to it as a designer, hosted on net.tcp for 047's ClientService
    /// (TestSupport's AxClientHost). The client keeps its files in a folder of its own.
    /// </summary>
    public sealed class DesktopHost : AxClientHost
    {
        /// <summary>047's ClientService keeps the first proxy it is handed, so the test classes share one host.</summary>
        public const string Collection = "Desktop client";
        public const string Connection = "AX DESKTOP TEST";

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "atlas-desktop-" + Guid.NewGuid().ToString("N"));

        public DesktopHost()
            : base(Connection)
        {
            Directory.CreateDirectory(Folder);
            Client = Logon(new License { LicenseCapabilities = LicenseCapabilities.Designer });
            HostClient();
        }

        protected override ClientConfig Config()
        {
            var clientConfig = new ClientConfig { PrivateSavedQueriesPath = Folder };
            clientConfig.ServiceLogonDetails.UserName = @"ATLAS\designer";
            clientConfig.ServiceLogonDetails.Password = "designerpass";
            return clientConfig;
        }

        public override void Dispose()
        {
            base.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition(DesktopHost.Collection)]
    public sealed class DesktopHostCollection : ICollectionFixture<DesktopHost>
    {
    }
}
