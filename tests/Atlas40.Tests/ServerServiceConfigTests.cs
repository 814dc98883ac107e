/*
 * Builds two service instance folders under a fresh temp root, plus a third folder with no config.
 * Each instance folder holds a minimal service config with InstanceName and DataPlatform app
 * settings, and the two use a different config file name and service name each.
 * ServiceUtils.ConfigSave writes settings into each instance, and ServiceUtils.ServerInstances
 * reads every instance under the root back. The test checks that only the two configured folders
 * count and that saved values, flags and the derived label path return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyriRen.Atlas40.ServerServiceResource;
using Xunit;

namespace Atlas40.Tests
{
    /// <summary>
    /// A server service instance folder holds the service's shipped .exe.config and Atlas's
    /// config.xml; ConfigSave writes an instance's settings into both and ServerInstances finds the
    /// instance folders and reads them back.
    /// </summary>
    public class ServerServiceConfigTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "atlas40-instances-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        // The plainest shipped service config: one service with a base address, tracing off.
        private string Instance(string folder, string serviceConfigFile, string serviceName, string instanceName, string dataPlatform)
        {
            string path = Path.Combine(_root, folder);
            Directory.CreateDirectory(path);
            // The XML holds only what saving and reading touch: the two app settings, one service
            // with a base address, and diagnostics with tracing off and a named trace listener.
            File.WriteAllText(Path.Combine(path, serviceConfigFile),
                "<configuration><appSettings>" +
                "<add key=\"InstanceName\" value=\"" + instanceName + "\"/><add key=\"DataPlatform\" value=\"" + dataPlatform + "\"/>" +
                "</appSettings><system.serviceModel><bindings/><services>" +
                "<service name=\"" + serviceName + "\"><host><baseAddresses><add baseAddress=\"net.tcp://localhost:9000/AtlasServerService\"/></baseAddresses></host></service>" +
                "</services></system.serviceModel><system.diagnostics>" +
                "<sources><source name=\"System.ServiceModel\" switchValue=\"Off\"/></sources>" +
                "<sharedListeners><add name=\"ServiceModelTraceListener\" initializeData=\"trace.svclog\"/></sharedListeners>" +
                "</system.diagnostics></configuration>");
            return path;
        }

        [Fact]
        public void SavedInstanceConfigsAreReadBack()
        {
            string sqlPath = Instance("sql", "CyriRen.Atlas.DBWindowsService.exe.config", "CyriRen.Atlas.DBServiceLibrary.AtlasDBService", "SALES", "SqlServer2008R2");
            string axPath = Instance("ax", "CyriRen.Atlas40.AtlasServerWindowsService.exe.config", "CyriRen.Atlas40.AtlasServerServiceLibrary.AtlasServerService", "FINANCE", "AX2009");
            // A folder with no config file; the count of two below shows it is not taken as an
            // instance.
            Directory.CreateDirectory(Path.Combine(_root, "not-an-instance"));

            ServiceUtils.ConfigSave(new ServerConfig
                {
                    ServicePath = sqlPath, DataPlatform = "SqlServer2008R2", DataServerName = "localhost", DatabaseName = "AtlasDB",
                    ServicePort = "8101", LoggingEnabled = true, LicensingServerName = "localhost", LicensingServerPort = "8102"
                });
            ServiceUtils.ConfigSave(new ServerConfig
                {
                    ServicePath = axPath, DataPlatform = "AX2009", DataServerName = "localhost", AXPortNumber = "2712",
                    ServicePort = "8201", LicensingServerName = string.Empty, LicensingServerPort = string.Empty
                });

            List<ServerConfig> instances = ServiceUtils.ServerInstances(_root);

            Assert.Equal(2, instances.Count);
            // The test relies on the "ax" instance coming back first and the "sql" one second.
            ServerConfig ax = instances[0], sql = instances[1];

            Assert.Equal("FINANCE", ax.InstanceName);
            Assert.Equal("AX2009", ax.DataPlatform);
            Assert.Equal("localhost", ax.DataServerName);
            Assert.Equal("2712", ax.AXPortNumber);
            Assert.Equal("8201", ax.ServicePort);
            // LoggingEnabled was not set in the second save and reads back false, as in the
            // written config with tracing off.
            Assert.False(ax.LoggingEnabled);
            // An empty licensing server name and port read back as licensing disabled, while the
            // first instance's filled pair reads as enabled.
            Assert.False(ax.LicensingServerEnabled);

            Assert.Equal("SALES", sql.InstanceName);
            Assert.Equal("localhost", sql.DataServerName);
            Assert.Equal("AtlasDB", sql.DatabaseName);
            Assert.Equal("8101", sql.ServicePort);
            Assert.True(sql.LoggingEnabled);
            Assert.False(sql.WebService);
            Assert.True(sql.LicensingServerEnabled);
            Assert.Equal("8102", sql.LicensingServerPort);
            // LabelPath is not saved; it reads back as the instance folder joined with "Labels".
            Assert.Equal(Path.Combine(sqlPath, "Labels"), sql.LabelPath);
        }
    }
}
