/*
 * Runs the client service app's command line against the connection configs and settings in the
 * user's Atlas folder. The constructor and Dispose both delete the index file, so each test starts
 * from the default connection config and leaves none behind. A temporary folder holds the settings
 * file that is written. Each test checks Shutdown: true after clientsettingswrite, false after
 * cacheclear and after unknown options.
 */
using System;
using System.IO;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasClientServiceLibrary;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using Xunit;
using CommandLineProcess = CyriRen.Atlas40.AtlasClientServiceApp.CommandLineProcess;

namespace AtlasClient40.Tests
{
    /// <summary>
    /// The client service app's command line (015's CommandLineProcess, as App's start runs it)
    /// on the connection configs and settings in the user's Atlas 4 folder.
    /// </summary>
    public class CommandLineTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so runs do not share written files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "b23-cli-" + Guid.NewGuid().ToString("N"));

        public CommandLineTests()
        {
            // Each test starts from the default connection config ("Original Installation").
            ClientServiceIO.IndexFileDelete();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            ClientServiceIO.IndexFileDelete();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ClientSettingsWriteWritesTheSettingsFileAndServerSettingsChangeTheConnection()
        {
            string settingsFile = Path.Combine(_folder, "client.AtlasClientSettings");

            // The target path follows clientsettingswrite; the key=value settings then change the
            // connection.
            var process = new CommandLineProcess(new[] { "clientsettingswrite", settingsFile, "servername=atlas-srv", "portnumber=9107" });

            Assert.True(process.Shutdown);
            Assert.True(File.Exists(settingsFile));
            // The first connection of the first config is the one the server settings changed.
            DataConnection connection = ClientServiceIO.GetLocalConnectionSettings().AtlasUserConfigs[0].DataConnections[0];
            Assert.Equal("atlas-srv", connection.ServerName);
            Assert.Equal("9107", connection.PortNumber);
        }

        [Fact]
        public void CacheClearDeletesTheActiveConfigCacheFiles()
        {
            AtlasUserConfig active = ClientServiceIO.GetActiveConnection();
            // The active title and an "_en-us" suffix mark a file of the active config; the other
            // file uses another title and an empty suffix, so it belongs to no active config.
            string cacheFile = string.Format(AtlasClientService.CACHE_FILENAME, active.Title, active.DataConnections[0].ConnectionName, "_en-us");
            string otherFile = string.Format(AtlasClientService.CACHE_FILENAME, "Other config", active.DataConnections[0].ConnectionName, string.Empty);
            string folder = AtlasFile.GetPath(AtlasFile.AtlasIOLocation.AppData);
            // Creates the AppData folder, including any subfolder the file name contains, before
            // writing.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, cacheFile)));
            File.WriteAllText(Path.Combine(folder, cacheFile), "cache");
            File.WriteAllText(Path.Combine(folder, otherFile), "cache");

            var process = new CommandLineProcess(new[] { "cacheclear" });

            Assert.False(process.Shutdown);
            // Checked by relative name, which resolves in the same AppData folder the files were
            // written to.
            Assert.False(AtlasFile.FileExists(cacheFile));
            Assert.True(AtlasFile.FileExists(otherFile));
            // cacheclear leaves this file, so the test removes it itself.
            AtlasFile.Delete(otherFile);
        }

        [Fact]
        public void AnUnknownOptionIsIgnored()
        {
            var process = new CommandLineProcess(new[] { "nosuchcommand", "nosuchsetting=1" });

            Assert.False(process.Shutdown);
            // The default server name "localhost" is unchanged, so nosuchsetting=1 altered
            // nothing.
            Assert.Equal("localhost", ClientServiceIO.GetLocalConnectionSettings().AtlasUserConfigs[0].DataConnections[0].ServerName);
        }
    }
}
