using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.OLAP;
using Unity;

namespace OLAP.Tests
{
    /// <summary>
    /// The SSAS stand-in (stubs/SsasXmla, cube.xml) as a process on a free loopback port, and the OLAP
    /// data service (079) hosted in-process as its Windows service (008) hosts it: OLAPService built on
    /// the host's shipped settings (exe.config, Config.xml with the stand-in's port), net.tcp without
    /// security on a free loopback port, the Atlas error handler; the client is 053's
    /// AtlasServerServiceClient. The licence check of the management service is replaced by a test
    /// double registered in the service's Unity container (no licence exists here).
    /// </summary>
    public sealed class OlapServiceHost : IDisposable
    {
        public const string HostConfig = "CyriRen.Atlas6.ServerWindowsService.OLAP.exe.config";

        /// <summary>Management proxy that accepts every session and records removals.</summary>
        public sealed class AcceptingManagement : ManagementResilientProxy
        {
            public readonly List<Guid> Removed = new List<Guid>();

            public override void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId, string deviceName = null)
            {
            }

            public override void RemoveUsers(List<Guid> clientSessionIdList)
            {
                Removed.AddRange(clientSessionIdList);
            }

            public override void ResetInactivityTimeout(Guid sessionId)
            {
            }
        }

        private readonly Process _ssas;
        private readonly List<string> _folders = new List<string>();
        private readonly ServiceHost<OLAPService> _host;

        public int SsasPort { get; }
        public OLAPService Server { get; }
        public AtlasServerServiceClient Client { get; }
        public AcceptingManagement Management { get; } = new AcceptingManagement();

        public OlapServiceHost()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            SsasPort = FreePort();
            _ssas = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(bin, "SsasXmla.exe"), SsasPort, Path.Combine(bin, "cube.xml")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The stand-in prints one line once it listens.
            _ssas.StandardOutput.ReadLine();

            int port = FreePort();
            Server = new OLAPService("Atlas OLAP TEST Service", port.ToString(), ServiceFolder("Sales"));
            Server.Container = new UnityContainer();
            Server.Container.RegisterInstance<IManagementService>(Management);

            var address = new Uri(string.Format("net.tcp://localhost:{0}/", port));
            _host = new ServiceHost<OLAPService>(Server, address);
            _host.AddServiceEndpoint(typeof(IAtlasServerService), Binding(), string.Empty);
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_host.Description);
            _host.AddErrrHandler(new ErrorHandler());
            _host.Open();

            Client = new AtlasServerServiceClient(Binding(), new EndpointAddress(address));
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(Client.ChannelFactory);
        }

        /// <summary>A service folder with the host's exe.config and its Config.xml (under both names
        /// the code reads), pointed at the stand-in and at the given cube.</summary>
        public string ServiceFolder(string cubeName)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string folder = Path.Combine(Path.GetTempPath(), "atlas-olap-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            _folders.Add(folder);
            File.Copy(Path.Combine(bin, HostConfig), Path.Combine(folder, HostConfig));
            XDocument config = XDocument.Load(Path.Combine(bin, "OLAP.Config.xml"));
            XElement root = config.Root;
            root.Element("ConnectionString").Value = root.Element("ConnectionString").Value.Replace("localhost:9621", "localhost:" + SsasPort);
            root.Element("CubeName").Value = cubeName;
            config.Save(Path.Combine(folder, "Config.xml"));
            config.Save(Path.Combine(folder, "config.xml"));
            return folder;
        }

        public static NetTcpBinding Binding()
        {
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 104857600, MaxBufferSize = 104857600 };
            binding.ReaderQuotas.MaxStringContentLength = 104857600;
            binding.ReaderQuotas.MaxArrayLength = 104857600;
            return binding;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public Session Logon(string user, string domain, string password)
        {
            return Client.Logon(new LogonCredential
            {
                UserName = user,
                Domain = domain,
                Password = password,
                MachineUserName = user,
                MachineUserDomainName = domain,
                ClientSessionId = Guid.NewGuid()
            });
        }

        public void Dispose()
        {
            try { Client.Close(); } catch (Exception) { Client.Abort(); }
            _host.Abort();
            try { _ssas.Kill(); } catch (InvalidOperationException) { }
            _ssas.Dispose();
            foreach (string folder in _folders)
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
