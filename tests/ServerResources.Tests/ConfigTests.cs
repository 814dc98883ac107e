using System;
using System.IO;
using System.Text;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using Xunit;

namespace ServerResources.Tests
{
    /// <summary>
    /// Config.Save and Config.Load on an instance folder that already holds the service's
    /// .exe.config, as an installer leaves it.
    /// </summary>
    public class ConfigTests
    {
        // The OData service's .exe.config in its plainest form, as an installer carries it.
        private const string ServiceExeConfig = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""InstanceName"" value=""{INSTANCENAME}"" />
    <add key=""DataPlatform"" value=""{DATAPLATFORM}"" />
  </appSettings>
  <system.diagnostics>
    <sources>
      <source name=""System.ServiceModel"" switchValue=""Off"">
        <listeners><add name=""ServiceModelTraceListener"" /></listeners>
      </source>
    </sources>
    <sharedListeners>
      <add name=""ServiceModelTraceListener"" type=""System.Diagnostics.XmlWriterTraceListener"" initializeData="""" />
    </sharedListeners>
  </system.diagnostics>
  <system.serviceModel>
    <bindings>
      <netTcpBinding>
        <binding name=""NetTcpBinding_IAtlasServerService"" closeTimeout=""00:05:00"" openTimeout=""00:05:00"" receiveTimeout=""23:59:00"" sendTimeout=""00:05:00"" maxBufferPoolSize=""524288"" maxBufferSize=""65536"" maxReceivedMessageSize=""65536"">
          <readerQuotas maxDepth=""32"" maxStringContentLength=""8192"" maxArrayLength=""16384"" maxBytesPerRead=""4096"" maxNameTableCharCount=""16384"" />
          <security mode=""None"" />
        </binding>
      </netTcpBinding>
    </bindings>
    <services>
      <service name=""CyriRen.Atlas6.ServerServiceLibrary.OData.ODataService"">
        <endpoint address="""" binding=""netTcpBinding"" bindingConfiguration=""NetTcpBinding_IAtlasServerService"" contract=""CyriRen.Atlas6.Contracts.IAtlasServerService"" />
        <host><baseAddresses><add baseAddress=""net.tcp://localhost:9600/"" /></baseAddresses></host>
      </service>
    </services>
  </system.serviceModel>
</configuration>";

        [Fact]
        public void DataServiceConfigIsWrittenAndReadBack()
        {
            // The instance folder sits under a fresh GUID folder, so the cleanup can delete that
            // parent whole.
            var servicePath = Path.Combine(Path.GetTempPath(), "ServerResourcesTests", Guid.NewGuid().ToString("N"), "Sales");
            try
            {
                var config = (ServiceConfigOData)ServiceConfig.Create(DataPlatform.Ax7);
                config.InstanceName = "Sales";
                config.ServicePath = servicePath;

                // lay out the service .exe.config as an installer does (compressed payload)
                var template = ServiceExeConfig.Replace("{INSTANCENAME}", "Sales").Replace("{DATAPLATFORM}", "Ax7");
                // The file name comes from the data platform's config, so the template is written
                // under the name the code for this platform uses.
                var configFilename = Install.DataPlatformConfig(Install.ConfigDataPlatform(config)).ConfigFilename;
                Install.InstallFileWrite(servicePath, new InstallFile(configFilename,
                    new InstallFileContent(CyriRen.Atlas6.ServerServiceLibrary.Resources.Compress.Process.CompressByteArray(Encoding.ASCII.GetBytes(template)), true)));

                // These values differ from the template (port 9600, receive timeout 23:59:00,
                // message size 65536). The assertions therefore show they come from Save, not from
                // the laid-out file.
                config.ServicePort = "9610";
                config.LoggingEnabled = true;
                config.ConnectionSettings.ReceiveTimeout = TimeSpan.FromMinutes(30);
                // 2 × 1024 × 1024 = 2,097,152 bytes.
                config.ConnectionSettings.MaxReceivedMessageSize = 2 * 1024 * 1024;
                config.LicensingServerName = "localhost";
                config.LicensingServerPort = "9605";
                config.Url = "http://localhost:8080/data";
                config.ClientId = "client";
                config.Authority = "http://localhost:8080/authority";
                config.Resource = "http://localhost:8080/";
                config.UploadBatchSize = 50;

                Config.Save(config);
                var loaded = Config.Load(servicePath);

                var odata = Assert.IsType<ServiceConfigOData>(loaded);
                Assert.Equal("Sales", odata.InstanceName);
                // The platform comes back as the enum's name text.
                Assert.Equal("Ax7", odata.DataPlatform);
                Assert.Equal("9610", odata.ServicePort);
                Assert.True(odata.LoggingEnabled);
                Assert.Equal(TimeSpan.FromMinutes(30), odata.ConnectionSettings.ReceiveTimeout);
                Assert.Equal(2 * 1024 * 1024, odata.ConnectionSettings.MaxReceivedMessageSize);
                Assert.Equal("localhost", odata.LicensingServerName);
                Assert.Equal("9605", odata.LicensingServerPort);
                Assert.Equal("http://localhost:8080/data", odata.Url);
                Assert.Equal("client", odata.ClientId);
                Assert.Equal(50, odata.UploadBatchSize);
            }
            finally
            {
                // Deletes the GUID folder, the parent of the instance folder, so no empty folders
                // build up across runs.
                var root = Path.GetDirectoryName(servicePath);
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ADbServiceConfigSavedForTheFirstTimeKeepsItsProjectName()
        {
            var servicePath = Path.Combine(Path.GetTempPath(), "ServerResourcesTests", Guid.NewGuid().ToString("N"), "Shop");
            try
            {
                var config = (ServiceConfigDB)ServiceConfig.Create(DataPlatform.MsSql);
                config.InstanceName = "Shop";
                config.ServicePath = servicePath;

                // The same template with the service name switched to the DB service.
                var template = ServiceExeConfig.Replace("{INSTANCENAME}", "Shop").Replace("{DATAPLATFORM}", "MsSql").Replace("OData.ODataService", "DB.DbService");
                var configFilename = Install.DataPlatformConfig(Install.ConfigDataPlatform(config)).ConfigFilename;
                Install.InstallFileWrite(servicePath, new InstallFile(configFilename,
                    new InstallFileContent(CyriRen.Atlas6.ServerServiceLibrary.Resources.Compress.Process.CompressByteArray(Encoding.ASCII.GetBytes(template)), true)));

                config.ServicePort = "9615";
                // Set before the first Save. The test checks the project name survives a save with
                // no earlier config.xml.
                config.AtlasProjectName = "Shop.atlasproj";

                Config.Save(config);
                var loaded = Config.Load(servicePath);

                Assert.Equal("Shop.atlasproj", Assert.IsType<ServiceConfigDB>(loaded).AtlasProjectName);
            }
            finally
            {
                var root = Path.GetDirectoryName(servicePath);
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}
