using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.HubSpot;
using Unity;

namespace HubSpot.Tests
{
    /// <summary>
    /// The HubSpot data service hosted in-process over net.tcp on a free loopback port, set up from
    /// the host's shipped App.config and config.xml, its HubSpot API the stand-in (stubs/HubSpotApi)
    /// run as a process on another free port. The licence check is the one thing replaced: a
    /// management service double that accepts every session sits in the service's Unity container.
    /// </summary>
    public sealed class HubSpotServiceHost : IDisposable
    {
        public const string ApiKey = "demo-hapikey-0000-1111-2222";
        private const string ExeConfig = "CyriRen.Atlas6.ServerWindowsService.HubSpot.exe.config";

        /// <summary>Management proxy that accepts every session and records removals.</summary>
        public class AcceptingManagementProxy : ManagementResilientProxy
        {
            public readonly List<Guid> Removed = new List<Guid>();

            public override void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null)
            {
            }

            public override void RemoveUsers(List<Guid> clientSessionIdList)
            {
                Removed.AddRange(clientSessionIdList);
            }
        }

        private readonly Process _api;
        private readonly ServiceHost<HubSpotServerService> _host;
        private readonly string _folder;

        public AcceptingManagementProxy Management { get; } = new AcceptingManagementProxy();
        public HubSpotServerService Service { get; }
        public int Port { get; }

        /// <param name="apiKey">The key config.xml gives the service.</param>
        /// <param name="startApi">False leaves the API port closed (API unreachable).</param>
        public HubSpotServiceHost(string apiKey = ApiKey, bool startApi = true)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            int apiPort = FreePort();
            if (startApi)
            {
                _api = Process.Start(new ProcessStartInfo("mono", string.Format("HubSpotApi.exe {0} hubspot-data.json", apiPort))
                {
                    UseShellExecute = false,
                    WorkingDirectory = bin,
                    RedirectStandardOutput = true,
                });
                _api.OutputDataReceived += (s, e) => { };
                _api.BeginOutputReadLine();
                WaitForPort(apiPort);
            }

            try
            {
                // The service folder: the host's .exe.config pointing at the stand-in, and its config.xml.
                _folder = Path.Combine(Path.GetTempPath(), "hubspot-service-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(_folder);
                var exeConfig = XDocument.Load(Path.Combine(bin, "HubSpotService", ExeConfig));
                exeConfig.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == "HubSpotApiBaseUrl")
                    .SetAttributeValue("value", "http://localhost:" + apiPort);
                exeConfig.Save(Path.Combine(_folder, ExeConfig));
                var config = XDocument.Load(Path.Combine(bin, "HubSpotService", "config.xml"));
                config.Root.Element("ApiKey").Value = apiKey;
                config.Save(Path.Combine(_folder, "config.xml"));

                Port = FreePort();
                Service = new HubSpotServerService("Atlas 6 HubSpot Test", Port.ToString(), _folder);
                Service.Container.RegisterInstance<IManagementService>(Management);

                _host = new ServiceHost<HubSpotServerService>(Service, new Uri(string.Format("net.tcp://localhost:{0}/", Port)));
                _host.AddServiceEndpoint(typeof(IAtlasServerService), Binding(), "AtlasServerService");
                CyriRen.Atlas6.Common.CustomWCFAttributes.DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_host.Description);
                _host.AddErrrHandler(new ErrorHandler());
                _host.Open();
            }
            catch
            {
                // The stand-in started above is not left running.
                Dispose();
                throw;
            }
        }

        private static NetTcpBinding Binding()
        {
            return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 104857600 };
        }

        /// <summary>A client through the project's proxy, as a data client builds it.</summary>
        public AtlasServerServiceClient Client()
        {
            var client = new AtlasServerServiceClient(Binding(), new EndpointAddress(string.Format("net.tcp://localhost:{0}/AtlasServerService", Port)));
            CyriRen.Atlas6.Common.CustomWCFAttributes.DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(client.ChannelFactory);
            return client;
        }

        public static LogonCredential Credential()
        {
            return new LogonCredential { MachineUserName = "ann", MachineUserDomainName = "corp", ClientSessionId = Guid.NewGuid() };
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void WaitForPort(int port)
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < until && !_api.HasExited)
            {
                try
                {
                    using (var client = new TcpClient()) { client.Connect(IPAddress.Loopback, port); return; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }

            Dispose();
            throw new InvalidOperationException("The HubSpot API stand-in did not start on port " + port);
        }

        public void Dispose()
        {
            try { _host?.Close(); } catch (CommunicationException) { _host.Abort(); } catch (TimeoutException) { _host.Abort(); }
            if (_api != null)
            {
                if (!_api.HasExited)
                {
                    _api.Kill();
                }

                _api.WaitForExit(10000);
            }

            try { if (_folder != null) Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
