using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Proxy;
using Xunit;

namespace AX.Tests
{
    /// <summary>
    /// The AX Windows service (083) as it is started here: mono-service on a copy of its output
    /// folder, on a free loopback port, its management (licensing) service at a loopback port where
    /// nothing listens. No licence exists, so a logon is refused as the code says.
    /// </summary>
    public class HostTests
    {
        private const string ServiceExe = "CyriRen.Atlas6.ServerWindowsService.AX.exe";

        [Fact]
        public void TheServiceStartsAndRefusesALogonTheManagementServiceDidNotValidate()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ax-service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Process process = null;
            try
            {
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                foreach (string file in Directory.GetFiles(bin).Where(f => !Path.GetFileName(f).StartsWith("AX.Tests")))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                Directory.CreateDirectory(Path.Combine(folder, "Labels"));
                foreach (string file in Directory.GetFiles(Path.Combine(bin, "Labels")))
                    File.Copy(file, Path.Combine(folder, "Labels", Path.GetFileName(file)));

                int port = AxServiceHost.FreePort();
                string configFile = Path.Combine(folder, ServiceExe + ".config");
                XDocument exeConfig = XDocument.Load(configFile);
                exeConfig.Descendants("baseAddresses").Elements("add").Single().SetAttributeValue("baseAddress", string.Format("net.tcp://localhost:{0}/", port));
                exeConfig.Save(configFile);
                foreach (string name in new[] { "Config.xml", "config.xml" })
                {
                    XDocument atlasConfig = XDocument.Load(Path.Combine(folder, name));
                    atlasConfig.Root.Element("LicensingServer").SetAttributeValue("port", AxServiceHost.FreePort().ToString());
                    atlasConfig.Save(Path.Combine(folder, name));
                }

                var startInfo = new ProcessStartInfo("mono-service", string.Format("--no-daemon -l:\"{0}\" \"{1}\"", Path.Combine(folder, "service.lock"), Path.Combine(folder, ServiceExe)))
                {
                    UseShellExecute = false,
                    WorkingDirectory = folder
                };
                startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
                process = Process.Start(startInfo);
                WaitForPort(process, port);

                var client = new AtlasServerServiceClient(AxServiceHost.Binding(), new EndpointAddress(string.Format("net.tcp://localhost:{0}/", port)));
                DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(client.ChannelFactory);
                try
                {
                    Assert.Equal(DataPlatform.NavSp1U2R2, client.GetDataPlatform());
                    Assert.ThrowsAny<FaultException>(() => client.Logon(new LogonCredential
                    {
                        UserName = "admin", Password = "axpass", MachineUserName = "admin", ClientSessionId = Guid.NewGuid()
                    }));
                }
                finally
                {
                    client.Abort();
                }
            }
            finally
            {
                // With --no-daemon the started process is the service itself.
                if (process != null && !process.HasExited) process.Kill();
                process?.WaitForExit(10000);
                try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        private static void WaitForPort(Process process, int port)
        {
            DateTime until = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < until && !process.HasExited)
            {
                try
                {
                    using (var client = new TcpClient()) { client.Connect(IPAddress.Loopback, port); return; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(250);
                }
            }
            throw new InvalidOperationException("The AX service did not start listening on port " + port);
        }
    }
}
