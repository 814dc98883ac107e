using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.OLAP;
using TestSupport;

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

        private readonly MonoProcess _ssas;
        private readonly List<string> _folders = new List<string>();
        private readonly ServiceHost<OLAPService> _host;

        public int SsasPort { get; }
        public OLAPService Server { get; }
        public AtlasServerServiceClient Client { get; }
        public AcceptingManagement Management { get; } = new AcceptingManagement();

        public OlapServiceHost()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            SsasPort = Ports.Free();
            _ssas = new MonoProcess("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(bin, "SsasXmla.exe"), SsasPort, Path.Combine(bin, "cube.xml")), bin).WaitForPort(SsasPort);

            int port = Ports.Free();
            Server = new OLAPService("Atlas OLAP TEST Service", port.ToString(), ServiceFolder("Sales"));
            _host = Atlas6Service.Open(Server, Management, port, string.Empty);
            Client = Atlas6Service.Client(port, string.Empty);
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

        public Session Logon(string user, string domain, string password) => Client.Logon(user, domain, password);

        public void Dispose()
        {
            Atlas6Service.Close(Client, _host);
            _ssas.Dispose();
            foreach (string folder in _folders)
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
