using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.HubSpot;
using TestSupport;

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

        private readonly MonoProcess _api;
        private readonly ServiceHost<HubSpotServerService> _host;
        private readonly string _folder;

        public AcceptingManagement Management { get; } = new AcceptingManagement();
        public HubSpotServerService Service { get; }
        public int Port { get; }

        /// <param name="apiKey">The key config.xml gives the service.</param>
        /// <param name="startApi">False leaves the API port closed (API unreachable).</param>
        public HubSpotServiceHost(string apiKey = ApiKey, bool startApi = true)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            int apiPort = Ports.Free();
            if (startApi)
            {
                _api = new MonoProcess("mono", string.Format("HubSpotApi.exe {0} hubspot-data.json", apiPort), bin).WaitForPort(apiPort);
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

                Port = Ports.Free();
                Service = new HubSpotServerService("Atlas 6 HubSpot Test", Port.ToString(), _folder);
                _host = Atlas6Service.Open(Service, Management, Port, "AtlasServerService");
            }
            catch
            {
                // The stand-in started above is not left running.
                Dispose();
                throw;
            }
        }

        /// <summary>A client through the project's proxy, as a data client builds it.</summary>
        public AtlasServerServiceClient Client() => Atlas6Service.Client(Port, "AtlasServerService");

        public static LogonCredential Credential()
        {
            return new LogonCredential { MachineUserName = "ann", MachineUserDomainName = "corp", ClientSessionId = Guid.NewGuid() };
        }

        public void Dispose()
        {
            Atlas6Service.Close(_host);
            _api?.Dispose();
            try { if (_folder != null) Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
