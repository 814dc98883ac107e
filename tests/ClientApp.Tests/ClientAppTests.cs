using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using CyriRen.Atlas6.Client.MVM;
using CyriRen.Atlas6.Client.MVM.ViewModel;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.ClientServiceLibrary;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using GalaSoft.MvvmLight.Messaging;
using Xunit;
using Constants = CyriRen.Atlas6.Client.MVM.Constants;

namespace ClientApp.Tests
{
    /// <summary>
    /// The log-on jobs of the client's view models that run under Mono: MainViewModel, LoginViewModel
    /// and SettingsViewModel can't be created here (their constructors use WPF's BindingOperations),
    /// so the service rows are made as LoginViewModel makes them after the log-on of all services.
    /// </summary>
    public class ClientAppTests : IClassFixture<ClientAppHost>
    {
        private const string Connection = "AX CLIENT APP TEST";
        private readonly ClientAppHost _host;

        public ClientAppTests(ClientAppHost host)
        {
            _host = host;
        }

        private AxService Service()
        {
            return new AxService
            {
                Id = Guid.NewGuid(),
                Name = "AX",
                InstanceName = Connection,
                DataPlatform = DataPlatform.Ax2012,
                Server = new Server { ServerName = "localhost" },
                Port = _host.AxPort,
                AuthenticationRequired = true,
                SaveCache = true
            };
        }

        /// <summary>The client configuration after the management service has listed the service and the user logged on.</summary>
        private static ClientConfig Config(Service service, string password)
        {
            var clientConfig = new ClientConfig();
            clientConfig.ServiceLogonDetails.Services = new List<Service> { service };
            clientConfig.ServiceLogonDetails.MachineUserName = Environment.UserName;
            clientConfig.ServiceLogonDetails.LogonCredentialsDictionary[service.Id] = new LogonCredential
            {
                ServiceId = service.Id,
                ServiceDataPlatform = service.DataPlatform,
                UserName = "hanna",
                Domain = "CONTOSO",
                Password = password,
                MachineUserName = Environment.UserName,
                RequireAuth = true
            };
            return clientConfig;
        }

        /// <summary>A service's row as LoginViewModel.ExecuteLoginLogoutCommand makes it for the hosted client service.</summary>
        private ServicesLogonStatusViewModel Row(ClientConfig clientConfig, Service service, string password)
        {
            return new ServicesLogonStatusViewModel(clientConfig, (int)UserExperience.RememberBoth, _host.ClientHost, service)
            {
                ServiceName = service.Name,
                InstanceName = service.InstanceName,
                ServiceId = service.Id,
                UserName = @"CONTOSO\hanna",
                Password = password,
                UserExperienceValue = 50
            };
        }

        /// <summary>
        /// The row's log on/off command runs ServiceLogonLogoff behind a WPF wait cursor
        /// (ServiceLogonLogoffAsync), which can't run under Mono: the method itself is called.
        /// </summary>
        private static void LogonLogoff(ServicesLogonStatusViewModel row)
        {
            typeof(ServicesLogonStatusViewModel).GetMethod("ServiceLogonLogoff", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(row, null);
        }

        [Fact]
        public void AServiceIsLoggedOnAndOffFromItsRowAndAWrongPasswordIsShown()
        {
            Service service = Service();
            ClientConfig clientConfig = Config(service, "wrong");
            var states = new List<ServiceConnectionState>();
            Messenger.Default.Register<ServiceConnectionState>(states, Constants.MessageToken.LogonStateChanged, states.Add);
            try
            {
                // The log-on of all allowed services (047's ClientService.Login without the machine's
                // domain, which Mono can't read) leaves the refused service logged off.
                Dictionary<Guid, LogonResult> all = ClientService.Client(false).Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), clientConfig);
                Assert.Equal(LogonState.LoggedOut, all[service.Id].LogonState);

                ServicesLogonStatusViewModel row = Row(clientConfig, service, "wrong");
                LogonLogoff(row);
                Assert.Equal(ServiceConnectionState.Error, row.ServiceConnectionState);
                Assert.True(row.LoginError);
                Assert.Contains(Connection.Replace(" CLIENT APP TEST", ""), row.LoginErrorMessage);

                row.Password = "axpass";
                LogonLogoff(row);
                Assert.Equal(ServiceConnectionState.Connected, row.ServiceConnectionState);
                Assert.False(row.LoginError);
                Assert.True(_host.Client.IsLoggedOn());
                Assert.Equal("Enum", _host.Client.EntityByName(Connection, "CustTable").Fields["Blocked"].Attributes["Type"]);

                LogonLogoff(row);
                Assert.Equal(ServiceConnectionState.Disconnected, row.ServiceConnectionState);
                // The client service holds no session for the service any more.
                Assert.False(_host.Client.LogoffServerServiceConnection(service.Id));
                Assert.Equal(new[] { ServiceConnectionState.Error, ServiceConnectionState.Connected, ServiceConnectionState.Disconnected }, states.ToArray());
            }
            finally
            {
                Messenger.Default.Unregister(states);
                _host.Client.Logoff();
                AtlasFile.Delete(string.Format(@"Cache\{0}.cache", service.Id));
            }
        }

        [Fact]
        public void ClearingAServicesCacheDeletesItsCacheFileAndMemoryCache()
        {
            Service service = Service();
            ClientConfig clientConfig = Config(service, "axpass");
            var messages = new List<string>();
            Messenger.Default.Register<Message>(messages, Constants.MessageToken.ShowMessages, m => messages.Add(m.Msg));
            try
            {
                Dictionary<Guid, LogonResult> all = ClientService.Client(false).Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), clientConfig);
                Assert.Equal(LogonState.LoggedIn, all[service.Id].LogonState);
                Assert.NotEmpty(_host.Client.EntityList(Connection));
                // The log-off saves the service's cache, and the next log-on loads it.
                _host.Client.Logoff();
                ClientService.Client(false).Logon(CultureInfo.GetCultureInfo("en-US"), new ApplicationConfig(), clientConfig);
                Assert.True(AtlasFile.FileExists(string.Format(@"Cache\{0}.cache", service.Id)));
                Assert.NotNull(ClientCache.Instance(Connection).EntityList);

                Row(clientConfig, service, "axpass").ClearCacheCommand.Execute(null);

                Assert.False(AtlasFile.FileExists(string.Format(@"Cache\{0}.cache", service.Id)));
                Assert.Null(ClientCache.Instance(Connection).EntityList);
                Assert.Contains(Connection + " cache cleared", messages);
            }
            finally
            {
                Messenger.Default.Unregister(messages);
                _host.Client.Logoff();
                AtlasFile.Delete(string.Format(@"Cache\{0}.cache", service.Id));
            }
        }
    }
}
