/*
 * Builds a throwaway data service for studio tests. It copies the service's config into a temp
 * folder, writes a Config.xml whose connection string points at a newly created sample database,
 * and then hosts the service on a free port. A management service that accepts every request is
 * registered in the service's container before hosting. Dispose closes the host and then deletes
 * the folder, ignoring files still in use.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.ServerServiceLibrary.DB;
using TestSupport;
using Unity;

namespace ManagementStudio.Tests
{
    /// <summary>
    /// The Atlas 6 DB data service (074) hosted in-process on a free loopback port with both of its
    /// endpoints, AtlasServerService and the AdministrativeService the studio asks for its configuration
    /// (one binding instance, so the two share the port under Mono).
    /// </summary>
    public sealed class DbDataService : IDisposable
    {
        private readonly ServiceHost<DbService> _host;

        public string Folder { get; }
        public int Port { get; }

        public DbDataService()
        {
            string binFolder = AppDomain.CurrentDomain.BaseDirectory;
            Folder = Path.Combine(Path.GetTempPath(), "atlas6-studio-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.Copy(Path.Combine(binFolder, "DbData", "CyriRen.Atlas6.ServerWindowsService.DB.exe.config"), Path.Combine(Folder, "CyriRen.Atlas6.ServerWindowsService.DB.exe.config"));
            string connectionString = SampleDatabase.Create(Folder);
            XDocument config = XDocument.Load(Path.Combine(binFolder, "DbData", "Config.xml"));
            config.Root.Element("ConnectionString").Value = connectionString;
            config.Save(Path.Combine(Folder, "Config.xml"));

            Port = Ports.Free();
            var service = new DbService("Atlas 6 DB studio test", Port.ToString(), Folder);
            // This is registered before the host opens, so the service's management requests are
            // answered in-process.
            service.Container.RegisterInstance<CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract.IManagementService>(new AcceptingManagement());
            // The base address ends in a slash, so the two relative endpoint names are appended to
            // it.
            _host = new ServiceHost<DbService>(service, new Uri(string.Format("net.tcp://localhost:{0}/", Port)));
            var binding = Atlas6Service.Binding();
            _host.AddServiceEndpoint(typeof(IAtlasServerService), binding, "AtlasServerService");
            _host.AddServiceEndpoint(typeof(IAdministrativeService), binding, "AdministrativeService");
            _host.Open();
        }

        public void Dispose()
        {
            Atlas6Service.Close(_host);
            // A folder that cannot be removed is left behind instead of failing the test run.
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
