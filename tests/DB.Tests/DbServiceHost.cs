using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Linq;
using CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific;
using CyriRen.Atlas.DBGeneratedCode.EntityClasses;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.DB;
using Unity;

namespace DB.Tests
{
    /// <summary>
    /// The Atlas 6 DB service (074's DbService) over net.tcp on a free loopback port, set up from a copy
    /// of the host's (004) settings and sample project: a fresh SQLite database made from 031's
    /// schema.sql holds the rows saved below through the generated DataAccessAdapter. Logon passes the
    /// management service's session check only through the accepting test double registered in the
    /// service's Unity container.
    /// </summary>
    public sealed class DbServiceHost : IDisposable
    {
        private const string ServiceExeConfig = "CyriRen.Atlas6.ServerWindowsService.DB.exe.config";
        private readonly ServiceHost _host;

        /// <summary>Management proxy that accepts every session and records the removed ones.</summary>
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

        public string Folder { get; private set; }
        public int Port { get; private set; }
        public string ConnectionString { get; private set; }
        public AcceptingManagementProxy Management { get; private set; }

        public DbServiceHost()
        {
            string binFolder = AppDomain.CurrentDomain.BaseDirectory;
            Folder = Path.Combine(Path.GetTempPath(), "atlas6-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.Copy(Path.Combine(binFolder, ServiceExeConfig), Path.Combine(Folder, ServiceExeConfig));
            CopyFolder(Path.Combine(binFolder, "AtlasDB"), Path.Combine(Folder, "AtlasDB"));

            string database = Path.Combine(Folder, "AtlasDB", "AtlasDB.sqlite");
            File.Delete(database);
            ConnectionString = "Data Source=" + database + ";Version=3;";
            CreateDatabase(ConnectionString);

            XDocument config = XDocument.Load(Path.Combine(binFolder, "Config.xml"));
            config.Root.Element("ConnectionString").Value = ConnectionString;
            config.Save(Path.Combine(Folder, "Config.xml"));

            Port = FreePort();
            var service = new DbService("Atlas 6 DB test", Port.ToString(), Folder);
            Management = new AcceptingManagementProxy();
            service.Container.RegisterInstance<IManagementService>(Management);

            _host = new ServiceHost(service, new Uri(string.Format("net.tcp://localhost:{0}/", Port)));
            _host.AddServiceEndpoint(typeof(IAtlasServerService), Binding(), "AtlasServerService");
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(_host.Description);
            // as the host's App.config sets it (serviceDebug)
            _host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            _host.Open();
        }

        private static NetTcpBinding Binding()
        {
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 104857600, MaxBufferSize = 104857600 };
            binding.ReaderQuotas.MaxStringContentLength = 104857600;
            binding.ReaderQuotas.MaxArrayLength = 104857600;
            return binding;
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

        /// <summary>Groups 10 and 20; customers 4000 and 4001 in group 10, 4002 in group 20; five transactions.</summary>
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
                customers[0].CusttransNav.Add(new CusttransEntity { Recid = 1, Voucher = "INV-1", Amountmst = 1200m });
                customers[0].CusttransNav.Add(new CusttransEntity { Recid = 2, Voucher = "INV-2", Amountmst = 800m });
                customers[1].CusttransNav.Add(new CusttransEntity { Recid = 3, Voucher = "INV-3", Amountmst = 450m });
                customers[2].CusttransNav.Add(new CusttransEntity { Recid = 4, Voucher = "INV-4", Amountmst = 300m });
                customers[2].CusttransNav.Add(new CusttransEntity { Recid = 5, Voucher = "INV-5", Amountmst = 50m });
                foreach (var customer in customers) adapter.SaveEntity(customer);
            }
            SQLiteConnection.ClearAllPools();
        }

        /// <summary>The project's client proxy, over net.tcp without security.</summary>
        public AtlasServerServiceClient Client()
        {
            var client = new AtlasServerServiceClient(Binding(), new EndpointAddress(string.Format("net.tcp://localhost:{0}/AtlasServerService", Port)));
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(client.ChannelFactory);
            return client;
        }

        /// <summary>A value read straight from the database.</summary>
        public object Scalar(string sql, params object[] values)
        {
            // Mono's WCF leaves an ambient System.Transactions transaction on a thread that opens a
            // host or a client channel; a connection enlisted in it would stay open and keep the file locked.
            using (var connection = new SQLiteConnection(ConnectionString + "Enlist=False;"))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            try { _host.Close(); } catch (CommunicationException) { _host.Abort(); } catch (TimeoutException) { _host.Abort(); }
            SQLiteConnection.ClearAllPools();
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
