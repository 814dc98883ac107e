using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using TestSupport;
using Xunit;

namespace Management.Tests
{
    /// <summary>
    /// Runs the Atlas Management Service (067) as it is started here, under mono-service, from a copy of its
    /// output folder on a free loopback port, with the licensing web service stand-in (stubs/LicensingService)
    /// on another free port as its LicensingServiceHttpAddress. The service keeps its settings in the common
    /// folder (AtlasFile's CommonAppData\ServerManager); what is there is set aside for the run and put back after.
    /// </summary>
    public sealed class ManagementServiceHost : IDisposable
    {
        private const string ServiceExe = "CyriRen.Atlas6.ManagementWindowsService.exe";
        private static readonly string SettingsFolder = Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.CommonAppData), "ServerManager");
        private readonly string _savedSettings;
        private readonly Process _licensing;
        private readonly List<string> _licensingLog = new List<string>();
        private MonoProcess _service;

        public string Folder { get; private set; }
        public int Port { get; private set; }

        public ManagementServiceHost()
        {
            string binFolder = AppDomain.CurrentDomain.BaseDirectory;
            Folder = Path.Combine(Path.GetTempPath(), "atlas6-management-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(binFolder).Where(f => !Path.GetFileName(f).StartsWith("Management.Tests")))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }

            Port = Ports.Free();
            int licensingPort = Ports.Free();
            string configFile = Path.Combine(Folder, ServiceExe + ".config");
            XDocument serviceConfig = XDocument.Load(configFile);
            serviceConfig.Descendants("baseAddresses").Elements("add").Single().SetAttributeValue("baseAddress", string.Format("net.tcp://localhost:{0}/ManagementService", Port));
            serviceConfig.Descendants("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == "LicensingServiceHttpAddress")
                .SetAttributeValue("value", string.Format("http://localhost:{0}", licensingPort));
            serviceConfig.Save(configFile);

            if (Directory.Exists(SettingsFolder))
            {
                _savedSettings = SettingsFolder + ".saved-" + Guid.NewGuid().ToString("N");
                Directory.Move(SettingsFolder, _savedSettings);
            }

            var licensingStart = new ProcessStartInfo("mono", string.Format("\"{0}\" http://localhost:{1}", Path.Combine(Folder, "LicensingService.exe"), licensingPort))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            _licensing = Process.Start(licensingStart);
            _licensing.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (_licensingLog) _licensingLog.Add(e.Data); };
            _licensing.BeginOutputReadLine();
            WaitForPort(licensingPort, _licensing);

            StartService();
        }

        /// <summary>Lines the licensing stand-in wrote, one per request it refused.</summary>
        public string[] LicensingLog
        {
            get { lock (_licensingLog) return _licensingLog.ToArray(); }
        }

        private void StartService()
        {
            // A fresh lock file each start: mono-service refuses the lock of an instance that was killed.
            string lockFile = Path.Combine(Folder, "service-" + Guid.NewGuid().ToString("N") + ".lock");
            _service = new MonoProcess("mono-service", string.Format("--no-daemon -l:\"{0}\" \"{1}\"", lockFile, Path.Combine(Folder, ServiceExe)), Path.GetTempPath())
                .WaitForPort(Port);
        }

        private static void Stop(Process process)
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit(10000);
        }

        /// <summary>Stops the service and starts it again, so it reads its settings files afresh.</summary>
        public void Restart()
        {
            _service.Dispose();
            StartService();
        }

        /// <summary>The management client as the Management Studio and the data services build it.</summary>
        public ManagementResilientProxy Proxy(IManagementEvents events = null)
        {
            return new ManagementResilientProxy(events, "localhost", Port.ToString(), null, null, null);
        }

        private static void WaitForPort(int port, Process process)
        {
            DateTime until = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < until)
            {
                try
                {
                    using (var client = new TcpClient()) { client.Connect(IPAddress.Loopback, port); return; }
                }
                catch (SocketException)
                {
                    if (process.HasExited) break;
                    Thread.Sleep(250);
                }
            }
            throw new InvalidOperationException("Nothing started listening on port " + port);
        }

        public void Dispose()
        {
            _service.Dispose();
            Stop(_licensing);
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            if (Directory.Exists(SettingsFolder)) Directory.Delete(SettingsFolder, true);
            if (_savedSettings != null) Directory.Move(_savedSettings, SettingsFolder);
        }
    }

    [CollectionDefinition("Management service")]
    public class ManagementServiceCollection : ICollectionFixture<ManagementServiceHost>
    {
    }
}
