/*
 * Runs each management service job through a client proxy against the single service process that
 * the whole collection shares. Because that process is shared, each test registers services with
 * fresh ids and removes them at the end instead of relying on a clean start. LocalServer builds
 * the server entries and Registered finds a service again by id across every listed server. The
 * configuration test restarts the shared host so the service reads the restored files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using TestSupport;
using Xunit;
using User = CyriRen.Atlas6.ManagementServiceLibrary.Shared.User;

namespace Management.Tests
{
    /// <summary>
    /// Each job of the management service, asked through ManagementResilientProxy (as the Management Studio
    /// and the data services ask it) of the service started by its Windows service host.
    /// </summary>
    [Collection("Management service")]
    public class ManagementServiceTests
    {
        /// <summary>
        /// xUnit builds this host once for the collection and passes it to every test class
        /// instance.
        /// </summary>
        private readonly ManagementServiceHost _host;

        public ManagementServiceTests(ManagementServiceHost host)
        {
            _host = host;
        }

        /// <summary>A server entry on this machine holding the given services; no data service listens there.</summary>
        private static Server LocalServer(params Service[] services)
        {
            // The loop below changes the same service objects the list holds, so their ids and
            // ports also show in the list.
            var server = new Server { ServerName = "localhost", Services = services.ToList() };
            foreach (var service in services)
            {
                service.Id = Guid.NewGuid();
                // Id and Port are set here, so callers read db.Id and db.Port after the call to
                // find and address the service.
                service.Port = Ports.Free();
                service.Server = server;
            }
            return server;
        }

        private static Service Registered(ManagementResilientProxy proxy, Guid id)
        {
            // SingleOrDefault returns null when the id is absent, which the removal checks rely
            // on, and throws if two services share the id.
            return proxy.GetServices().SelectMany(s => s.Services).SingleOrDefault(s => s.Id == id);
        }

        [Fact]
        public void ServersAndDataServicesAreRegisteredListedAndRemoved()
        {
            var proxy = _host.Proxy();
            var db = new DbService { Name = "Sales DB", DataPlatform = DataPlatform.MsSql, BackendServerName = "dbhost", BackendDatabaseName = "Sales" };
            var ax = new AxService { Name = "Finance AX", DataPlatform = DataPlatform.Ax2012R3, BackendServerName = "aos", BackendPort = 2712 };
            proxy.AddServices(new List<Server> { LocalServer(db, ax) });

            // The casts check that each service comes back as its own subtype with its
            // platform-specific field kept.
            Assert.Equal("Sales", ((DbService)Registered(proxy, db.Id)).BackendDatabaseName);
            Assert.Equal(2712, ((AxService)Registered(proxy, ax.Id)).BackendPort);

            proxy.RemoveService(db);

            Assert.Null(Registered(proxy, db.Id));
            Assert.NotNull(Registered(proxy, ax.Id));
            proxy.RemoveService(ax);
        }

        [Fact]
        public void UserGroupGrantsAccessToItsServicesUntilRemoved()
        {
            var proxy = _host.Proxy();
            var db = new DbService { Name = "Payroll DB", DataPlatform = DataPlatform.MsSql, BackendDatabaseName = "Payroll" };
            proxy.AddServices(new List<Server> { LocalServer(db) });
            var group = new UserGroup
            {
                Name = "Payroll readers",
                Excel = true,
                Users = new List<User> { new User { UserName = "ann", DomainName = "corp" }, new User { UserName = "bob" } }
            };
            proxy.AddUpdateUserGroup(new List<UserGroup> { group });
            proxy.AddUserGroupsToService(db, new List<Guid> { group.Id });

            // The user is given as ANN@corp in upper case, while the group stores name and domain
            // separately, so the match ignores case and joins the two parts.
            Assert.True(proxy.IsAllowedAccess("ANN@corp", db.Id));
            // bob has no domain, so the bare name is enough to find the service.
            Assert.Contains(db.Id, proxy.GetAllowedServices("bob").Select(s => s.Id));
            Assert.False(proxy.IsAllowedAccess("carol@corp", db.Id));
            Assert.Equal(new[] { group.Id }, proxy.GetUserGroupsForUser("ann@corp", db.Id.ToString()).Select(g => g.Id));

            proxy.RemoveUserGroup(group);

            Assert.False(proxy.IsAllowedAccess("ann@corp", db.Id));
            Assert.Empty(Registered(proxy, db.Id).UserGroups);
            proxy.RemoveService(db);
        }

        /// <summary>
        /// No licence exists (none may be made): the data service is not activated, so a logon is refused with
        /// the typed fault before any seat is taken, and nobody is counted online.
        /// </summary>
        [Fact]
        public void LogonToAServiceWithoutLicenceIsRefusedAndNotCounted()
        {
            var proxy = _host.Proxy();
            // The request says Activated is true, yet the stored service is not activated because
            // no licence exists.
            var db = new DbService { Name = "Unlicensed DB", DataPlatform = DataPlatform.MsSql, Activated = true };
            proxy.AddServices(new List<Server> { LocalServer(db) });
            var session = Guid.NewGuid();

            var fault = Assert.Throws<FaultException<ServiceNotActivatedFault>>(
                () => proxy.ValidateSession("ann", "corp", "localhost", db.Port.ToString(), session, db.Id));

            // The fault's reason text is the message of the matching exception type.
            Assert.Equal(new ServiceNotActivatedException().Message, fault.Reason.ToString());
            Service registered = Registered(proxy, db.Id);
            Assert.False(registered.Activated);
            Assert.Equal(string.Format("Please activate {0} - {1}.", db.Name, db.Id), registered.LicenseError);
            Assert.Empty(proxy.GetOnlineUsers());
            Assert.Equal(0, proxy.GetDesignerConcurrentUserCount());
            Assert.Equal(0, proxy.GetRuntimeConcurrentUserCount());
            // Removing a session that never logged on leaves the online list empty and does not
            // throw.
            proxy.RemoveUsers(new List<Guid> { session });
            Assert.Empty(proxy.GetOnlineUsers());
            proxy.RemoveService(db);
        }

        /// <summary>
        /// A data service asks through a proxy of its own for each call and closes it after (052's
        /// CloseMangementServiceProxy), so the close must not hold a logon up.
        /// </summary>
        [Fact]
        public void AProxyClosesWithoutWaiting()
        {
            var proxy = _host.Proxy();
            proxy.GetServiceName();
            // GetServiceName has already opened the channel, so the stopwatch times the close
            // alone.
            var watch = System.Diagnostics.Stopwatch.StartNew();

            proxy.CloseProxy();

            // Elapsed is passed as the message, so a failure reports how long the close took.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());
        }

        [Fact]
        public void ActivationIsRefusedByTheLicensingService()
        {
            var proxy = _host.Proxy();

            License answer = proxy.ActivateManagementService(new License { LicenseKey = "MGMT-TEST-0001", FirstName = "Ann", LastName = "Lee", Email = "ann@example.org" }, null, null, null);

            Assert.Equal("Incorrect activation key", answer.ErrorMsg);
            Assert.Null(answer.LicenseDoc);
            // This log line shows that the refusal came from the licensing web service, not from a
            // local check.
            Assert.Contains(_host.LicensingLog, line => line.Contains("ActivateLicense(MGMT-TEST-0001): refused"));
            // After the refused activation, the service still reports itself as unlicensed.
            Assert.Equal("Please activate your Atlas Management Service.", proxy.ValidateManagementServiceLicense(null, null, null).ErrorMsg);
        }

        private class EventListener : IManagementEvents
        {
            /// <summary>
            /// Info is written on the callback thread and read by the test, hence the lock around
            /// Add.
            /// </summary>
            public readonly List<string> Info = new List<string>();
            /// <summary>
            /// The event is set after the message is stored, so a test that sees it set also finds
            /// the message in Info.
            /// </summary>
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();

            public void OnInfoMsg(string infoMsg) { lock (Info) Info.Add(infoMsg); Received.Set(); }
            public void OnOnlineUserListChanged(List<CyriRen.Atlas6.Common.LicensingUtilities.User> onlineUsers) { }
            public void OnErrorMsg(string errorMsg) { }
            public void OnLicensePoolChange(List<LicensePoolLicense> licensePool) { }
            public void OnDesignerConcurrentUserCountChange(int count) { }
            public void OnDesignerMaxConcurrentUserLimitChange(int max) { }
            public void OnRuntimeConcurrentUserCountChange(int count) { }
            public void OnRuntimeMaxConcurrentUserLimitChange(int max) { }
            public void OnMobileConcurrentUserCountChange(int count) { }
            public void OnMobileMaxConcurrentUserLimitChange(int max) { }
            public void OnServicesLicenseUpdated(List<Server> services) { }
            public void OnForceDisconnectByOtherUser(string clientSessionId, string userName) { }
        }

        [Fact]
        public void EventRaisedByAServiceReachesTheSubscribedClient()
        {
            var listener = new EventListener();
            var studio = _host.Proxy(listener);
            studio.Subscribe(EventType.Info | EventType.Error);
            // A second proxy with no listener acts as the data service that raises the event.
            var dataService = _host.Proxy();

            dataService.RaiseEvent(EventType.Info, new List<object> { "Nightly refresh of Sales DB finished" });

            // Callbacks arrive asynchronously, so the test waits up to 20 seconds before checking
            // the text.
            Assert.True(listener.Received.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(new[] { "Nightly refresh of Sales DB finished" }, listener.Info);
            studio.Unsubscribe();
        }

        [Fact]
        public void ConfigurationIsChangedBackedUpAndRestored()
        {
            var proxy = _host.Proxy();
            ManagementServiceConfig config = proxy.GetConfig();
            // The host wrote this port into the service's config file, so it must come back here.
            Assert.Equal(_host.Port, config.Port);
            Assert.True(config.DisableSecurity);

            config.InactivityTimeout = 45;
            proxy.UpdateConfig(config);

            Assert.Equal(45, proxy.GetConfig().InactivityTimeout);
            // The value is checked in Config.xml in the service's folder as well as through the
            // service.
            Assert.Equal("45", XDocument.Load(Path.Combine(_host.Folder, "Config.xml")).Root.Element("InactivityTimeout").Value);

            var kept = new DbService { Name = "Kept DB", DataPlatform = DataPlatform.MsSql };
            proxy.AddServices(new List<Server> { LocalServer(kept) });
            // The archive holds only the servers list and the user groups, so restoring it leaves
            // InactivityTimeout at 45.
            var archive = new ArchiveFileSet("config-" + Guid.NewGuid().ToString("N") + ".zip") { ConfigFileNames = new[] { ConfigFileEnum.ServersList, ConfigFileEnum.UserGroups } };
            proxy.BackupFileSet(archive);
            Assert.Contains(proxy.GetArchiveFiles(), a => a.Filename == archive.Filename && a.ConfigFileNames.Contains(ConfigFileEnum.ServersList));

            var later = new DbService { Name = "Later DB", DataPlatform = DataPlatform.MsSql };
            proxy.AddServices(new List<Server> { LocalServer(later) });
            // Later DB was added after the backup, so the restore must drop it, while Kept DB,
            // which is in the archive, comes back.
            proxy.RestoreFileSet(archive);
            // The old proxy is bound to the stopped process, so a new one is made after the
            // restart.
            _host.Restart();
            proxy = _host.Proxy();

            Assert.NotNull(Registered(proxy, kept.Id));
            Assert.Null(Registered(proxy, later.Id));
            Assert.Equal(45, proxy.GetConfig().InactivityTimeout);
            // Only kept is removed; the restore has already dropped later.
            proxy.RemoveService(kept);
        }
    }
}
