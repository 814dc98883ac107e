/*
 * Drives the studio's view models against the management service that the shared "Management
 * service" collection fixture runs, and tests some view models with no connection at all. Tests
 * that need a connection call ConnectActivated first. It swaps the client in the studio's Unity
 * container through Studio, connects to the fixture's port and waits until the main view model has
 * a proxy. Studio keeps one static list of studio messages that only grows, so assertions look for
 * a matching message rather than the latest one. Messenger handlers registered under this test are
 * removed in finally blocks, so later tests' dialogs are not answered by them.
 */
using System;
using System.IO;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementStudio.MVM;
using CyriRen.Atlas6.ManagementStudio.MVM.Model.LicenseManagement;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.Shared;
using GalaSoft.MvvmLight.Messaging;
using Management.Tests;
using Xunit;

namespace ManagementStudio.Tests
{
    /// <summary>Management Studio's jobs against the running management service, through the view models its windows create.</summary>
    [Collection("Management service")]
    public class StudioJobTests
    {
        /// <summary>
        /// The collection fixture that xUnit injects, shared by every test in the collection, so
        /// services these tests add stay on the running service unless a test removes them.
        /// </summary>
        private readonly ManagementServiceHost _host;

        public StudioJobTests(ManagementServiceHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Connects the studio as an activated client and returns the connection, failing the test
        /// with every recorded studio message if the connection does not come up.
        /// </summary>
        private ConnectionDetailsViewModel ConnectActivated()
        {
            // Registered before connecting, so the client the studio resolves answers the licence
            // checks as activated.
            Studio.UseActivatedManagement(true);
            var connection = new ConnectionDetailsViewModel(new ConnectionDetails { ServerName = "localhost", Port = _host.Port });
            connection.Connect(connection.ConnectionDetails, true, Studio.Main);
            // Joining the recorded messages into the assertion text shows what the studio reported
            // when connecting fails.
            Assert.True(connection.IsConnected, string.Join("\n", Studio.Recorded()));
            // The main view model's proxy is set separately from IsConnected, so this polls every
            // 200 ms for up to 60 seconds rather than reading it once.
            Assert.True(Studio.WaitFor(() => Studio.Main.Proxy != null));
            return connection;
        }

        /// <summary>
        /// Fills one settings view model per data platform with values its checks accept, then
        /// breaks two of them.
        /// </summary>
        [Fact]
        public void EachDataPlatformsSettingsAreCheckedAndBecomeItsService()
        {
            string atlasProject = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AtlasDB", "AtlasDB.atlasproj");
            var ax = (ServiceConfigAXViewModel)ServiceConfigFactory.Create(DataPlatform.Ax2012R3);
            ax.AXServerName = "aos";
            ax.AXPortNumber = "2712";
            var crm = (ServiceConfigCRMViewModel)ServiceConfigFactory.Create(DataPlatform.CRM365);
            crm.OrganisationUri = "http://localhost:5555/org/XRMServices/2011/Organization.svc";
            crm.DiscoveryUri = "http://localhost:5555/XRMServices/2011/Discovery.svc";
            var db = (ServiceConfigDBViewModel)ServiceConfigFactory.Create(DataPlatform.MsSql);
            db.DBServerName = "localhost";
            db.DatabaseName = "AtlasDB";
            db.AtlasProjectName = atlasProject;
            var hubSpot = (ServiceConfigHubSpotViewModel)ServiceConfigFactory.Create(DataPlatform.HubSpot);
            hubSpot.ApiKey = "demo-hapikey-0000-1111-2222";
            hubSpot.PortalId = "62515";
            var odata = (ServiceConfigODataViewModel)ServiceConfigFactory.Create(DataPlatform.OData);
            odata.Url = "http://localhost:5078/data/";
            odata.ClientId = "client";
            odata.Authority = "https://login.example/tenant";
            odata.Resource = "http://localhost:5078/";
            var olap = (ServiceConfigOLAPViewModel)ServiceConfigFactory.Create(DataPlatform.OLAP2016);
            olap.DBServerName = "http://localhost:9621/olap/msmdpump.dll";
            olap.DatabaseName = "AtlasSales";
            olap.CubeName = "Sales";

            foreach (ServiceConfigViewModel vm in new ServiceConfigViewModel[] { ax, crm, db, hubSpot, odata, olap })
            {
                Assert.True(vm.IsServiceDetailsValid, vm.DataPlatform.ToString());
            }
            // The port typed as the string "2712" reaches the built service as the integer 2712.
            Assert.Equal(2712, ((CyriRen.Atlas6.Common.PCL.ServiceType.AxService)ax.Service).BackendPort);
            Assert.Equal("AtlasSales", ((CyriRen.Atlas6.Common.PCL.ServiceType.OlapService)olap.Service).BackendDatabaseName);

            // A port outside the range the code allows, and an Atlas project that is not there.
            ax.AXPortNumber = "80";
            // Appending ".missing" to the project path points at a file that does not exist.
            db.AtlasProjectName = atlasProject + ".missing";
            // Both checks are read again after the edits, so the validity is recomputed from the
            // new values.
            Assert.False(ax.IsServiceDetailsValid);
            Assert.False(db.IsServiceDetailsValid);
        }

        [Fact]
        public void OlapSettingsAreSavedOnlyWithADatabaseName()
        {
            var olap = new CyriRen.Atlas6.Common.PCL.ServiceType.OlapService { Id = Guid.NewGuid(), Name = "OLAP", DataPlatform = DataPlatform.OLAP2016, Port = 9611,
                BackendServerName = "http://localhost:9621/olap/msmdpump.dll", BackendDatabaseName = "AtlasSales", BackendCubeName = "Sales" };
            // The edit view model wraps the OLAP service so its OK command follows the settings'
            // validity.
            var edit = new EditServiceSettingsViewModel(new ServiceViewModel(olap), 1);

            Assert.True(edit.OkCommand.CanExecute(null));
            ((ServiceConfigOLAPViewModel)edit.ServiceSettings.ServiceConfig).DatabaseName = "";
            // Clearing only the database name is enough to disable OK, while every other setting
            // stays valid.
            Assert.False(edit.OkCommand.CanExecute(null));
        }

        [Fact]
        public void ManagementConnectionIsTestedAgainstTheRunningService()
        {
            // Registers the plain proxy, so the licence details come from the running service
            // itself and are reported as not activated.
            Studio.UseActivatedManagement(false);
            var connection = new ConnectionDetailsViewModel();
            LicenseDetails licence;
            CyriRen.Atlas6.ManagementServiceLibrary.Shared.ManagementServiceConfig config;

            Assert.True(connection.TestConnect(new ConnectionDetails { ServerName = "localhost", Port = _host.Port }, out licence, out config));
            Assert.False(licence.IsActivated);
            // A freshly chosen free port has no management service listening on it, so the test
            // connection throws instead of returning false.
            Assert.ThrowsAny<Exception>(() =>
                connection.TestConnect(new ConnectionDetails { ServerName = "localhost", Port = TestSupport.Ports.Free() }, out licence, out config));
        }

        [Fact]
        public void ActivatingTheManagementServiceIsRefusedByTheLicensingServer()
        {
            var connection = ConnectActivated();
            // The fixture is shared, so only log entries added after this point count as this
            // test's activation attempt.
            int refusals = _host.LicensingLog.Length;

            bool activated = connection.ActivateManagementService(new LicenseDetails { LicenseKey = "AAAA-BBBB-CCCC-DDDD", FirstName = "Ann", LastName = "Lee", Email = "ann@example.com" }, Studio.Main, false);

            Assert.False(activated);
            Assert.False(connection.IsLicenseActivated);
            // The refusal reaches the user as a studio message, which Studio has recorded.
            Assert.Contains(Studio.Recorded(), m => m.StartsWith("Failed to activate service"));
            // A longer licensing log proves that the request really reached the licensing server.
            Assert.True(_host.LicensingLog.Length > refusals, string.Join("\n", Studio.Recorded()));
        }

        /// <summary>
        /// A service registered before the backup survives the restore, and one registered after it
        /// disappears.
        /// </summary>
        [Fact]
        public void ServerConfigurationIsBackedUpAndRestored()
        {
            ConnectActivated();
            var kept = new DbService { Id = Guid.NewGuid(), Name = "Kept DB", DataPlatform = DataPlatform.MsSql, Port = TestSupport.Ports.Free() };
            var later = new DbService { Id = Guid.NewGuid(), Name = "Later DB", DataPlatform = DataPlatform.MsSql, Port = TestSupport.Ports.Free() };
            Register(kept);
            // A GUID in the archive name keeps this run's backup apart from archives left on the
            // shared service by earlier runs.
            var backup = new ServerConfigArchiverViewModel(false) { SelectedFileSet = new ArchiveFileSet("studio-" + Guid.NewGuid().ToString("N") + ".zip") };
            backup.OkCommand.Execute(null);
            // Single fails if the server lists no archive of this name or more than one.
            var archive = Studio.Main.Proxy.GetArchiveFiles().Single(f => f.Filename == backup.SelectedFileSet.Filename);
            Register(later);

            // Restoring asks whether to restart the management service now; this run answers no and restarts it itself.
            Action<ShowDialogWindowMsg<AtlasDialogMessage>> answerNo = m => m.DialogResult = MessageBoxResultEnum.No;
            // The restore prompt arrives as a dialog message, and this handler answers it with No.
            Messenger.Default.Register(this, answerNo);
            try
            {
                var restore = new ServerConfigArchiverViewModel(true) { SelectedFileSet = archive };
                restore.OkCommand.Execute(null);
            }
            finally
            {
                // Unregistering in finally keeps this No answer from reaching dialogs in later
                // tests even when the restore throws.
                Messenger.Default.Unregister(this);
            }
            // The restored configuration is only read once the fixture restarts the service.
            _host.Restart();

            // Services are grouped per server, so they are flattened before searching by id.
            var services = _host.Proxy().GetServices().SelectMany(s => s.Services).ToList();
            Assert.Contains(services, s => s.Id == kept.Id);
            Assert.DoesNotContain(services, s => s.Id == later.Id);
            // Removing the kept service undoes this test's change to the shared service.
            _host.Proxy().RemoveService(services.Single(s => s.Id == kept.Id));
        }

        [Fact]
        public void ABackupNameTypedWithoutItsExtensionAsksBeforeOverwritingTheBackupOfThatName()
        {
            var weekly = new ArchiveFileSet("weekly.zip");
            // The typed name "weekly" has no extension, yet it must be matched to the existing
            // "weekly.zip".
            var select = new SelectBackupFileViewModel(new System.Collections.Generic.List<ArchiveFileSet> { weekly }, false) { SelectedFilename = "weekly" };
            var asked = new System.Collections.Generic.List<string>();
            bool closed = false;
            // Records each prompt's text and answers No, so the overwrite is declined.
            Action<ShowDialogWindowMsg<AtlasDialogMessage>> answerNo = m => { asked.Add(m.ParamObject.Content); m.DialogResult = MessageBoxResultEnum.No; };
            Messenger.Default.Register(this, answerNo);
            // Any CloseModalWindow message marks the window as closed, and declining must not send
            // one.
            Messenger.Default.Register<bool>(this, CyriRen.Atlas6.ManagementStudio.MVM.Constants.MessageToken.CloseModalWindow, b => closed = true);
            try
            {
                select.OkCommand.Execute(null);
            }
            finally
            {
                Messenger.Default.Unregister(this);
            }

            Assert.Contains(asked, m => m.StartsWith("The existing backup file will be overwritten"));
            Assert.False(closed);
            // Matching kept the existing archive object selected instead of creating a new file
            // set.
            Assert.Same(weekly, select.SelectedFile);
        }

        [Fact]
        public void ANewDailyRefreshTimeShowsItsOwnHourAndMinute()
        {
            var hubSpot = (ServiceConfigHubSpotViewModel)ServiceConfigFactory.Create(DataPlatform.HubSpot);
            // Setting "07:30" splits into the hour "07" and the minute "30".
            hubSpot.DailyRefreshTime = "07:30";
            Assert.Equal("07", hubSpot.DailyRefreshHour);
            Assert.Equal("30", hubSpot.DailyRefreshMinute);

            var edited = (ServiceConfigHubSpotViewModel)ServiceConfigFactory.Create(DataPlatform.HubSpot);
            edited.DailyRefreshTime = "18:45";
            // AssignFrom copies the edited time, and the hour and minute must follow it to "18"
            // and "45" instead of keeping "07" and "30".
            hubSpot.AssignFrom(edited);

            Assert.Equal("18", hubSpot.DailyRefreshHour);
            Assert.Equal("45", hubSpot.DailyRefreshMinute);
        }

        [Fact]
        public void AssignedCrmAndODataAddressesAreAnnouncedToTheSettingsPage()
        {
            var crm = (ServiceConfigCRMViewModel)ServiceConfigFactory.Create(DataPlatform.CRM365);
            var editedCrm = (ServiceConfigCRMViewModel)ServiceConfigFactory.Create(DataPlatform.CRM365);
            editedCrm.OrganisationUri = "http://localhost:5555/org/XRMServices/2011/Organization.svc";
            editedCrm.DiscoveryUri = "http://localhost:5555/XRMServices/2011/Discovery.svc";
            var odata = (ServiceConfigODataViewModel)ServiceConfigFactory.Create(DataPlatform.OData);
            var editedOData = (ServiceConfigODataViewModel)ServiceConfigFactory.Create(DataPlatform.OData);
            editedOData.Url = "http://localhost:5078/data/";
            var changed = new System.Collections.Generic.List<string>();
            // Both handlers add to one list, so the assertions only check that each name was
            // raised, not its order or its source.
            crm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            odata.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            crm.AssignFrom(editedCrm);
            odata.AssignFrom(editedOData);

            Assert.Contains("OrganisationUri", changed);
            Assert.Contains("DiscoveryUri", changed);
            Assert.Contains("Url", changed);
        }

        /// <summary>
        /// Adds a service to the running management service under a server named "archive-host",
        /// setting the service's back-reference to that server first.
        /// </summary>
        private void Register(Service service)
        {
            var server = new Server { ServerName = "archive-host", Services = new System.Collections.Generic.List<Service> { service } };
            service.Server = server;
            _host.Proxy().AddServices(new System.Collections.Generic.List<Server> { server });
        }

        [Fact]
        public void StartingAServiceReportsThatTheServiceControllerFailed()
        {
            // StartService returns false for this service name on localhost and reports the
            // failure through the studio's messenger.
            Assert.False(ServiceUtil.StartService("AtlasStudioTestService", "localhost"));
            Assert.Contains(Studio.Recorded(), m => m.StartsWith(Strings.FailedToStartServiceMessage));
        }
    }
}
