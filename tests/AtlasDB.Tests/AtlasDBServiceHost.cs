using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Xml.Linq;
using CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific;
using CyriRen.Atlas.DBGeneratedCode.EntityClasses;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasContracts.Proxy;

namespace AtlasDB.Tests
{
    /// <summary>
    /// Runs the Atlas DB Windows service (033) as it is started here, under mono-service, from a copy
    /// of its output folder: a fresh SQLite database made from 031's schema.sql holds the rows saved
    /// below through the generated DataAccessAdapter, the service listens on a free loopback port and
    /// its licensing server is a loopback port nothing listens on.
    /// </summary>
    public sealed class AtlasDBServiceHost : IDisposable
    {
        private const string ServiceExe = "CyriRen.Atlas.DBWindowsService.exe";
        private readonly Process _process;

        public string Folder { get; private set; }
        public int Port { get; private set; }

        public AtlasDBServiceHost()
        {
            string binFolder = AppDomain.CurrentDomain.BaseDirectory;
            Folder = Path.Combine(Path.GetTempPath(), "atlasdb-service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(binFolder).Where(f => !Path.GetFileName(f).StartsWith("AtlasDB.Tests")))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
            CopyFolder(Path.Combine(binFolder, "AtlasDB"), Path.Combine(Folder, "AtlasDB"));

            Port = FreePort();
            string configFile = Path.Combine(Folder, ServiceExe + ".config");
            XDocument serviceConfig = XDocument.Load(configFile);
            serviceConfig.Descendants("baseAddresses").Elements("add").Single().SetAttributeValue("baseAddress", string.Format("net.tcp://localhost:{0}/AtlasServerService", Port));
            serviceConfig.Save(configFile);

            XDocument atlasConfig = XDocument.Load(Path.Combine(Folder, "Config.xml"));
            atlasConfig.Root.Element("LicensingServer").SetAttributeValue("port", FreePort().ToString());
            atlasConfig.Save(Path.Combine(Folder, "Config.xml"));

            // The shipped sample database is replaced by a fresh one with the test rows.
            string database = Path.Combine(Folder, "AtlasDB", "AtlasDB.sqlite");
            File.Delete(database);
            CreateDatabase("Data Source=" + database + ";Version=3;");

            string lockFile = Path.Combine(Folder, "service.lock");
            var startInfo = new ProcessStartInfo("mono-service", string.Format("--no-daemon -l:\"{0}\" \"{1}\"", lockFile, Path.Combine(Folder, ServiceExe)))
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetTempPath()
            };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            _process = Process.Start(startInfo);
            WaitForPort();
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from)) CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Customers 4000 and 4001 in group 10, 4002 in group 20; five transactions.</summary>
        private static void CreateDatabase(string connectionString)
        {
            using (var connection = new SQLiteConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
                command.ExecuteNonQuery();
            }
            using (var adapter = new DataAccessAdapter(connectionString))
            {
                adapter.SaveEntity(new CustgroupEntity("10", "ceu") { Name = "Wholesale" });
                adapter.SaveEntity(new CustgroupEntity("20", "ceu") { Name = "Retail" });
                var customers = new[]
                {
                    new CusttableEntity("4000", "ceu") { Name = "Light and Design", Custgroup = "10", Blocked = 0 },
                    new CusttableEntity("4001", "ceu") { Name = "Forest Wholesales", Custgroup = "10", Blocked = 1 },
                    new CusttableEntity("4002", "ceu") { Name = "Sunset Retail", Custgroup = "20", Blocked = 0 }
                };
                customers[0].CusttransNav.Add(new CusttransEntity { Recid = 1, Voucher = "INV-1", Amountmst = 1200m, Settleamountmst = 200m });
                customers[0].CusttransNav.Add(new CusttransEntity { Recid = 2, Voucher = "INV-2", Amountmst = 800m, Settleamountmst = 800m });
                customers[1].CusttransNav.Add(new CusttransEntity { Recid = 3, Voucher = "INV-3", Amountmst = 450m, Settleamountmst = 0m });
                customers[2].CusttransNav.Add(new CusttransEntity { Recid = 4, Voucher = "INV-4", Amountmst = 300m, Settleamountmst = 100m });
                customers[2].CusttransNav.Add(new CusttransEntity { Recid = 5, Voucher = "INV-5", Amountmst = 50m, Settleamountmst = 0m });
                foreach (var customer in customers) adapter.SaveEntity(customer);
            }
            SQLiteConnection.ClearAllPools();
        }

        private void WaitForPort()
        {
            DateTime until = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < until)
            {
                try
                {
                    using (var client = new TcpClient()) { client.Connect(IPAddress.Loopback, Port); return; }
                }
                catch (SocketException)
                {
                    if (_process.HasExited) break;
                    Thread.Sleep(250);
                }
            }
            Dispose();
            throw new InvalidOperationException("The Atlas DB service did not start listening on port " + Port);
        }

        /// <summary>A client as the Atlas clients build it, over net.tcp without security.</summary>
        public AtlasServerServiceClient Client()
        {
            var client = new AtlasServerServiceClient(new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 104857600 },
                                                      new EndpointAddress(string.Format("net.tcp://localhost:{0}/AtlasServerService", Port)));
            foreach (OperationDescription operation in client.Endpoint.Contract.Operations)
            {
                var serializerBehavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (serializerBehavior != null) operation.Behaviors.Remove(serializerBehavior);
                operation.Behaviors.Add(new PreserveReferencesOperationBehavior(operation));
            }
            return client;
        }

        public void Dispose()
        {
            // With --no-daemon the started process is the service itself.
            if (!_process.HasExited)
            {
                _process.Kill();
            }
            _process.WaitForExit(10000);
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
