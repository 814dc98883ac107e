using System;
using System.Data.SQLite;
using System.IO;
using System.Xml.Linq;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ServerServiceLibrary.DB;
using TestSupport;

namespace DB.Tests
{
    /// <summary>
    /// The Atlas 6 DB service (074's DbService) over net.tcp on a free loopback port, set up from a copy
    /// of the host's (004) settings and sample project with a fresh database (SampleDatabase). Logon passes the
    /// management service's session check only through the accepting test double registered in the
    /// service's Unity container.
    /// </summary>
    public sealed class DbServiceHost : IDisposable
    {
        private const string ServiceExeConfig = "CyriRen.Atlas6.ServerWindowsService.DB.exe.config";
        private readonly ServiceHost<DbService> _host;

        public string Folder { get; private set; }
        public int Port { get; private set; }
        public string ConnectionString { get; private set; }
        public AcceptingManagement Management { get; } = new AcceptingManagement();

        public DbServiceHost()
        {
            string binFolder = AppDomain.CurrentDomain.BaseDirectory;
            Folder = Path.Combine(Path.GetTempPath(), "atlas6-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.Copy(Path.Combine(binFolder, ServiceExeConfig), Path.Combine(Folder, ServiceExeConfig));
            ConnectionString = SampleDatabase.Create(Folder);

            XDocument config = XDocument.Load(Path.Combine(binFolder, "Config.xml"));
            config.Root.Element("ConnectionString").Value = ConnectionString;
            config.Save(Path.Combine(Folder, "Config.xml"));

            Port = Ports.Free();
            _host = Atlas6Service.Open(new DbService("Atlas 6 DB test", Port.ToString(), Folder), Management, Port, "AtlasServerService");
        }

        /// <summary>The project's client proxy, over net.tcp without security.</summary>
        public AtlasServerServiceClient Client() => Atlas6Service.Client(Port, "AtlasServerService");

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
            Atlas6Service.Close(_host);
            SQLiteConnection.ClearAllPools();
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
