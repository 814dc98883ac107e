using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Linq;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using TestSupport;

namespace AtlasDB.Tests
{
    /// <summary>
    /// Runs the Atlas DB Windows service (033) as it is started here, under mono-service, from a copy
    /// of its output folder with a fresh sample database (SampleDatabase), the service listens on a free loopback port and
    /// its licensing server is a loopback port nothing listens on.
    /// </summary>
    public sealed class AtlasDBServiceHost : IDisposable
    {
        private const string ServiceExe = "CyriRen.Atlas.DBWindowsService.exe";
        private readonly MonoProcess _process;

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

            Port = Ports.Free();
            string configFile = Path.Combine(Folder, ServiceExe + ".config");
            XDocument serviceConfig = XDocument.Load(configFile);
            serviceConfig.Descendants("baseAddresses").Elements("add").Single().SetAttributeValue("baseAddress", string.Format("net.tcp://localhost:{0}/AtlasServerService", Port));
            serviceConfig.Save(configFile);

            XDocument atlasConfig = XDocument.Load(Path.Combine(Folder, "Config.xml"));
            atlasConfig.Root.Element("LicensingServer").SetAttributeValue("port", Ports.Free().ToString());
            atlasConfig.Save(Path.Combine(Folder, "Config.xml"));

            // The shipped sample database is replaced by a fresh one with the test rows.
            SampleDatabase.Create(Folder);

            _process = MonoProcess.Service(Path.Combine(Folder, ServiceExe), Path.GetTempPath()).WaitForPort(Port);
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
            _process.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
