/*
 * Exercises the server service app's command line on a throwaway instance folder beside the
 * program. The constructor writes a minimal config.xml (server oldhost, port 1) and the service's
 * .exe.config (instance name, platform Ax2009, trace file trace.svclog, base address on port
 * 9000). Dispose deletes the folder. Each test runs CommandLineProcess and then reads the instance
 * back from disk through ServerServiceIO.ServerInstances, usually via Instance.
 */
using System;
using System.IO;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasServerServiceApp;
using CyriRen.Atlas40.ServerServiceResource;
using Xunit;
using CommandLineProcess = CyriRen.Atlas40.AtlasServerServiceApp.CommandLineProcess;

namespace AtlasAdmin40.Tests
{
    /// <summary>
    /// The Atlas 4.0 server service app (020) through its command line: an instance is a folder
    /// beside the program holding config.xml and the AX service's .exe.config.
    /// </summary>
    public class ServerServiceAppTests : IDisposable
    {
        /// <summary>
        /// For example "T" followed by eight upper-case hex digits; it is unique, so the instance
        /// lookup matches only this folder.
        /// </summary>
        private readonly string _instance = "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        private readonly string _servicePath;

        public ServerServiceAppTests()
        {
            // Placed beside the program because ServerInstances scans CurrentPath() for instance
            // folders.
            _servicePath = Path.Combine(ServerServiceIO.CurrentPath(), _instance);
            Directory.CreateDirectory(_servicePath);
            // oldhost is the value the refused-platform test expects to find unchanged.
            File.WriteAllText(Path.Combine(_servicePath, "config.xml"),
                "<AtlasConfiguration><ServerName>oldhost</ServerName><Port>1</Port><LabelsLocation>Labels</LabelsLocation></AtlasConfiguration>");
            // InstanceName must equal _instance for Instance() to find it; trace.svclog is the
            // path the trace-log test expects to be kept.
            File.WriteAllText(Path.Combine(_servicePath, "CyriRen.Atlas40.AtlasServerWindowsService.exe.config"),
                "<configuration><appSettings><add key=\"InstanceName\" value=\"" + _instance + "\" /><add key=\"DataPlatform\" value=\"Ax2009\" /></appSettings>" +
                "<system.diagnostics><sources><source name=\"System.ServiceModel\" switchValue=\"Off\" /></sources>" +
                "<sharedListeners><add name=\"ServiceModelTraceListener\" initializeData=\"trace.svclog\" /></sharedListeners></system.diagnostics>" +
                "<system.serviceModel><services><service name=\"CyriRen.Atlas40.AtlasServerServiceLibrary.AtlasServerService\"><host><baseAddresses>" +
                "<add baseAddress=\"net.tcp://localhost:9000/AtlasServerService\" /></baseAddresses></host></service></services><bindings /></system.serviceModel></configuration>");
        }

        public void Dispose()
        {
            Directory.Delete(_servicePath, true);
        }

        /// <summary>
        /// Reads from disk on every call; Single throws if a write lost or duplicated the instance
        /// name.
        /// </summary>
        private ServerConfig Instance()
        {
            return ServerServiceIO.ServerInstances(ServerServiceIO.CurrentPath()).Single(config => config.InstanceName == _instance);
        }

        [Fact]
        public void CommandLineWritesTheInstanceConfigurationThatIsReadBack()
        {
            // dataplatform=ax2012 is read back as "Ax2012", and naming a licensing server makes
            // LicensingServerEnabled true.
            new CommandLineProcess(new[] { "servicepath=" + _servicePath, "serverserviceinstance=" + _instance, "axservername=axhost", "axportnumber=2712",
                "dataplatform=ax2012", "licensingservername=localhost", "licensingserverport=9010", "serviceport=9100" });

            ServerConfig config = Instance();
            Assert.Equal("axhost", config.DataServerName);
            Assert.Equal("2712", config.AXPortNumber);
            Assert.Equal("9100", config.ServicePort);
            Assert.True(config.LicensingServerEnabled);
            Assert.Equal("localhost", config.LicensingServerName);
            Assert.Equal("9010", config.LicensingServerPort);
            Assert.Equal("Ax2012", config.DataPlatform);
        }

        [Fact]
        public void ACommandLineChangeKeepsTheInstanceTraceLogPath()
        {
            new CommandLineProcess(new[] { "servicepath=" + _servicePath, "axservername=axhost" });

            // Changing only the server name rewrites the config, which must keep the listener's
            // initializeData.
            Assert.Equal("axhost", Instance().DataServerName);
            Assert.Equal("trace.svclog", Instance().LogPath);
        }

        [Fact]
        public void AnInstanceLaidOutFromTheAxServiceOutputIsListed()
        {
            // 010's settings files; 020 reads config.xml, 010 ships Config.xml (one file on Windows).
            string host = Path.Combine(ServerServiceIO.CurrentPath(), "Hosts", "010");
            // Overwrite is true to replace the files the constructor wrote; the copied config
            // names the instance "main", so the lookup below goes by ServicePath, not by
            // Instance().
            File.Copy(Path.Combine(host, "CyriRen.Atlas40.AtlasServerWindowsService.exe.config"), Path.Combine(_servicePath, "CyriRen.Atlas40.AtlasServerWindowsService.exe.config"), true);
            File.Copy(Path.Combine(host, "Config.xml"), Path.Combine(_servicePath, "config.xml"), true);

            ServerConfig config = ServerServiceIO.ServerInstances(ServerServiceIO.CurrentPath()).Single(c => c.ServicePath == _servicePath);
            Assert.Equal("main", config.InstanceName);
            Assert.Equal("9000", config.ServicePort);
        }

        [Fact]
        public void UnknownDataPlatformIsRefusedAndNothingIsSaved()
        {
            // axservername comes before the bad platform, yet oldhost remains, so the arguments
            // are validated before anything is saved.
            Assert.Throws<ArgumentException>(() => new CommandLineProcess(new[] { "servicepath=" + _servicePath, "axservername=axhost", "dataplatform=oracle" }));

            Assert.Equal("oldhost", Instance().DataServerName);
        }

        [Fact]
        public void CacheClearDeletesTheInstanceCache()
        {
            // The name is built from the version, the constructor's Ax2009 platform and the
            // instance, e.g. "Atlas <version> Ax2009 T1A2B3C4D Service.cache".
            string cache = Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.Common), string.Format("Atlas {0} Ax2009 {1} Service.cache", AtlasVersion.VersionNumber(), _instance));
            Directory.CreateDirectory(Path.GetDirectoryName(cache));
            File.WriteAllText(cache, "cache");

            // cacheclear is a bare flag, without a value.
            new CommandLineProcess(new[] { "servicepath=" + _servicePath, "cacheclear" });

            Assert.False(File.Exists(cache));
        }
    }
}
