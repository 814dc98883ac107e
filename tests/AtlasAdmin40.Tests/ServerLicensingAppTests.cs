/*
 * Hosts the licensing service in process over net.tcp without security, then drives the licensing
 * view model and command line against it. The constructor first deletes config.xml and
 * LicensePool.xml beside the program, so every test starts with no saved configuration or pool. It
 * then builds and opens the host and subscribes _errors to the exception messages the view model
 * sends. Dispose aborts the host, so each test opens and closes the port again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Server;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasServerLicensingApp;
using CyriRen.Atlas40.AtlasServerLicensingApp.ViewModel;
using CyriRen.Atlas40.AtlasServerLicensingServiceLibrary;
using GalaSoft.MvvmLight.Messaging;
using Xunit;
using CommandLineProcess = CyriRen.Atlas40.AtlasServerLicensingApp.CommandLineProcess;

namespace AtlasAdmin40.Tests
{
    /// <summary>
    /// The Atlas 4.0 licensing app (019): its view model against the licensing service 036 hosted
    /// as 037 hosts it, on the port of the app setting ServerLicensingServicePort, and its command
    /// line. Service and app share config.xml beside the program, as when installed together.
    /// </summary>
    public class ServerLicensingAppTests : IDisposable
    {
        private readonly ServiceHost<AtlasServerLicensingService> _host;
        private readonly List<Exception> _errors = new List<Exception>();

        public ServerLicensingAppTests()
        {
            // File.Delete does not throw when the file is missing, so a first run needs no special
            // case.
            foreach (string file in new[] { "config.xml", "LicensePool.xml" })
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            _host = new ServiceHost<AtlasServerLicensingService>(new Uri(string.Format("net.tcp://localhost:{0}/AtlasServerLicensingService", ConfigurationManager.AppSettings["ServerLicensingServicePort"])));
            // An empty relative address places the endpoint exactly at the base address.
            _host.AddServiceEndpoint(typeof(IAtlasServerLicensingService), new NetTcpBinding(SecurityMode.None), string.Empty);
            // Endpoints[0] is the only endpoint added; the default
            // DataContractSerializerOperationBehavior on each of its operations is replaced by
            // PreserveReferencesOperationBehavior.
            foreach (OperationDescription operation in _host.Description.Endpoints[0].Contract.Operations)
            {
                operation.Behaviors.Remove(operation.Behaviors.Find<DataContractSerializerOperationBehavior>());
                operation.Behaviors.Add(new PreserveReferencesOperationBehavior(operation));
            }
            _host.AddErrrHandler(new ErrorHandler());
            // The host is opened before any test constructs a view model.
            _host.Open();
            Messenger.Default.Register<Exception>(this, Constants.MessageToken.Exception, _errors.Add);
        }

        public void Dispose()
        {
            Messenger.Default.Unregister(this);
            // Abort tears the host down at once, without waiting for open sessions to close.
            _host.Abort();
        }

        [Fact]
        public void OnlineUsersAreListedAndAnEndedSessionLeavesTheList()
        {
            var viewModel = new ServerLicensingViewModel();
            // Checked straight after construction, so any report from reaching the host fails
            // here.
            Assert.Empty(_errors);
            Assert.Empty(viewModel.OnlineUsers);
            var user = new User("CONTOSO\\hanna", "localhost", "9000", DateTime.Now, "ATLAS-KEY-0001", false, Guid.NewGuid());
            // Called directly with two users, as the service's list-changed notification would
            // deliver them.
            viewModel.OnOnlineUserListChanged(new List<User> { user, new User("CONTOSO\\ben", "localhost", "9000", DateTime.Now, "ATLAS-KEY-0002", false, Guid.NewGuid()) });

            // Only the first user is selected, so EndSession must remove that one and keep the
            // other.
            viewModel.OnlineUsersSelectionChangedCommand.Execute(new List<User> { user });
            viewModel.EndSessionCommand.Execute(null);

            Assert.Equal(new[] { "CONTOSO\\ben" }, viewModel.OnlineUsers.Select(online => online.UserName));
        }

        /// <summary>
        /// The list reaches the service before the licensing service is restarted; Mono has no
        /// service control, so the restart is reported.
        /// </summary>
        [Fact]
        public void EditedServerListIsSavedInTheService()
        {
            var viewModel = new ServerLicensingViewModel();
            viewModel.Servers.Add(new ServerDetails("localhost", "9000"));

            viewModel.SaveConfigCommand.Execute(null);

            // A fresh service instance reads the list back, proving it was persisted rather than
            // held in memory; Single also proves no other server was stored.
            ServerDetails server = Assert.Single(new AtlasServerLicensingService().LoadServerList());
            Assert.Equal("9000", server.Port);
            Assert.IsType<NotImplementedException>(Assert.Single(_errors));
        }

        [Fact]
        public void CommandLineAddsTheServerToTheConfiguration()
        {
            // The constructor processes the arguments; "server=host:port" is split into name and
            // port.
            var commandLine = new CommandLineProcess(new[] { "server=localhost:9010" });

            XElement server = Assert.Single(ServerLicensingAppIO.LoadConfig().Root.Element("AtlasServers").Elements("Server"));
            // The name is stored as the machine name, not as the "localhost" passed in.
            Assert.Equal(Environment.MachineName, (string)server.Attribute("name"));
            Assert.Equal("9010", (string)server.Attribute("port"));
            // Shutdown is true because this command line completes its work without starting the
            // app.
            Assert.True(commandLine.Shutdown);
        }
    }
}
