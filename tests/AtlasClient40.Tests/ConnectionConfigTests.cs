/*
 * Drives the client app's connection configs end to end through its view models: each test starts
 * and ends with the config index file deleted, so the saved settings it reads back come from this
 * run. The stub view ignores plain notifications and throws on any notification that carries an
 * exception, so an error the view models report fails the test instead of passing silently. The
 * one test adds a config, copies it, exports the copy to a temp file, deletes it, imports it back
 * and then saves, checking that the server name and port come through each step.
 */
using System;
using System.IO;
using System.Linq;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasClientServiceApp.ViewModel;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using Xunit;

namespace AtlasClient40.Tests
{
    /// <summary>
    /// Connection configs of the client service app through its view models, as its main view
    /// builds them (015's AtlasClientViewModel over 034's ClientServiceIO).
    /// </summary>
    public class ConnectionConfigTests : IDisposable
    {
        private sealed class View : IAtlasClientView
        {
            public void NotifyMessage(string message) { }
            public void NotifyMessage(string message, NotificationType notificationType, NotificationMessageType messageType) { }
            /// <summary>
            /// Rethrowing with the reported exception as inner keeps its stack trace in the test
            /// failure.
            /// </summary>
            public void NotifyMessage(string message, NotificationType notificationType, NotificationMessageType messageType, Exception exception)
            {
                throw new Exception(message, exception);
            }
            public void PromptRestart() { }
        }

        /// <summary>
        /// A fresh name per test instance keeps parallel or repeated runs from reading one
        /// another's export; Dispose removes it.
        /// </summary>
        private readonly string _exportFile = Path.Combine(Path.GetTempPath(), "b23-export-" + Guid.NewGuid().ToString("N") + ".Atlas50Config");

        public ConnectionConfigTests()
        {
            // xUnit builds a new instance per test, so this delete runs before each test and
            // Dispose runs after it.
            ClientServiceIO.IndexFileDelete();
        }

        public void Dispose()
        {
            ClientServiceIO.IndexFileDelete();
            File.Delete(_exportFile);
        }

        [Fact]
        public void ConfigsAreAddedDuplicatedExportedDeletedImportedAndSaved()
        {
            var client = new AtlasClientViewModel(new View());
            ConnectionConfigViewModel configs = client.ConnectionConfigViewModel;

            AtlasConnectionViewModel added = configs.AddConnectionConfig("Test A");
            added.ServerName = "srv-a";
            added.PortNumber = "9100";
            // "test a" differs from "Test A" only in case, so the test expects titles to clash
            // regardless of case and the add to return null.
            Assert.Null(configs.AddConnectionConfig("test a"));

            AtlasConnectionViewModel copy = configs.DuplicateConnectionConfig("Test B", added);
            Assert.Equal("srv-a", copy.ServerName);
            Assert.Equal("9100", copy.PortNumber);

            configs.ExportConfig(_exportFile, copy);
            configs.DeleteConnectionConfig(copy);
            Assert.DoesNotContain(configs.ConnectionConfigurations, config => config.Title == "Test B");

            // The file read back holds only the exported copy, so after the import "Test B" exists
            // exactly once, which Single checks.
            configs.ImportConnectionConfigs(ClientServiceIO.ImportConfig(_exportFile));
            AtlasConnectionViewModel imported = configs.ConnectionConfigurations.Single(config => config.Title == "Test B");
            Assert.Equal("srv-a", imported.ServerName);

            client.SaveSettings();
            var saved = ClientServiceIO.GetLocalConnectionSettings().AtlasUserConfigs;
            // Sorting makes the check independent of save order; the test expects an "Original
            // Installation" config saved alongside the two added ones.
            Assert.Equal(new[] { "Original Installation", "Test A", "Test B" }, saved.Select(config => config.Title).OrderBy(title => title).ToArray());
            // The port set on the view model is saved on the config's first data connection.
            Assert.Equal("9100", saved.Single(config => config.Title == "Test B").DataConnections[0].PortNumber);
        }
    }
}
