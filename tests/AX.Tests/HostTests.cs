/*
 * Copies the test output folder into a new temporary folder, leaving out the test assembly's own
 * files but adding the Labels subfolder. It then edits the copied configuration so the service
 * listens on one free port and looks for its licensing server on other free ports, and starts the
 * service under Mono. Once the port answers, it checks the data platform and the administration
 * endpoint, and expects the logon to fault. The finally block disposes the process before it
 * deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts.Proxy;
using TestSupport;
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
        public void TheServiceStartsServesItsAdministrationAndRefusesALogonTheManagementServiceDidNotValidate()
        {
            // A new GUID in the name gives each run its own folder, so repeated or parallel runs
            // never share files.
            string folder = Path.Combine(Path.GetTempPath(), "ax-service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            MonoProcess process = null;
            try
            {
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                // Files whose names start with AX.Tests are left out; everything else at the top
                // of the output folder, including the service exe and its config, is copied.
                foreach (string file in Directory.GetFiles(bin).Where(f => !Path.GetFileName(f).StartsWith("AX.Tests")))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                // Directory.GetFiles does not look into subfolders, so Labels is copied on its
                // own.
                Directory.CreateDirectory(Path.Combine(folder, "Labels"));
                foreach (string file in Directory.GetFiles(Path.Combine(bin, "Labels")))
                    File.Copy(file, Path.Combine(folder, "Labels", Path.GetFileName(file)));

                int port = Ports.Free();
                string configFile = Path.Combine(folder, ServiceExe + ".config");
                XDocument exeConfig = XDocument.Load(configFile);
                exeConfig.Descendants("baseAddresses").Elements("add").Single().SetAttributeValue("baseAddress", string.Format("net.tcp://localhost:{0}/", port));
                exeConfig.Save(configFile);
                // Both spellings are rewritten because on a case-sensitive file system they are
                // two files; each gets its own free port for the licensing server.
                foreach (string name in new[] { "Config.xml", "config.xml" })
                {
                    XDocument atlasConfig = XDocument.Load(Path.Combine(folder, name));
                    atlasConfig.Root.Element("LicensingServer").SetAttributeValue("port", Ports.Free().ToString());
                    atlasConfig.Save(Path.Combine(folder, name));
                }

                process = MonoProcess.Service(Path.Combine(folder, ServiceExe), folder).WaitForPort(port);

                var client = Atlas6Service.Client(port, "AtlasServerService");
                try
                {
                    Assert.Equal(DataPlatform.NavSp1U2R2, client.GetDataPlatform());
                    // The management service and Management Studio call AdministrativeService on the same port.
                    var admin = new AdministrativeServiceClient(Atlas6Service.Binding(), new EndpointAddress(string.Format("net.tcp://localhost:{0}/AdministrativeService", port)));
                    Assert.Contains("AX2009", admin.GetServiceName());
                    // Abort drops the channel without WCF's closing handshake, which could itself
                    // throw.
                    admin.Abort();
                    // ThrowsAny also passes for a derived FaultException<T>.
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
                process?.Dispose();
                // A folder that can't be deleted is left in the temp folder rather than failing a
                // test that has already passed.
                try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
