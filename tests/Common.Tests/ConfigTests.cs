/*
 * Checks that ClientConfig keeps passwords out of clear text on disk yet restores them on load,
 * both for the logon password and for cloud storage credentials. It also checks that a database
 * service config built from install-style arguments survives a DataContractSerializer round trip
 * and still yields an MS SQL connection string. Each test first calls TestEnvironment.Init, which
 * points the per-user folders at a temporary folder, so the saved files are read from there and
 * not from the user's real profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.ConnectionString;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using Xunit;

namespace CyriRen.Atlas6.Common.Tests
{
    public class ConfigTests
    {
        public ConfigTests()
        {
            // Init has an empty body. Calling it forces TestEnvironment's static constructor to
            // run before AtlasFile reads any path.
            TestEnvironment.Init();
        }

        [Fact]
        public void ClientConfigSavesEncryptedPasswordAndLoadsItBack()
        {
            var config = new ClientConfig { RememberUserName = true, RememberPassword = true, UserLanguage = "de-de" };
            config.ServiceLogonDetails.UserName = "alice";
            config.ServiceLogonDetails.Password = "s3cret";

            config.Save();

            // On disk the password is not in clear.
            var file = Directory.GetFiles(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.AppData), "ClientConfig*")[0];
            // The test reads the first ClientConfig* file in AppData. Its raw text must not
            // contain the password, while Load below must return it, so the value is changed on
            // save and reversed on load.
            Assert.DoesNotContain("s3cret", File.ReadAllText(file));

            var loaded = ClientConfig.Load();
            Assert.Equal("de-de", loaded.UserLanguage);
            Assert.Equal("alice", loaded.ServiceLogonDetails.UserName);
            Assert.Equal("s3cret", loaded.ServiceLogonDetails.Password);
        }

        [Fact]
        public void ClientConfigSavesCloudStoragePasswordEncryptedAndLoadsItBack()
        {
            var config = new ClientConfig();
            var cloud = new LogonCredential { ServiceDataPlatform = DataPlatform.XOrgCloudServices, ServiceId = Guid.NewGuid(), Password = "cl0ud" };
            config.ServiceLogonDetails.CloudStorageCredentialsDictionary.Add(cloud.ServiceId, cloud);

            config.Save();

            var file = Directory.GetFiles(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.AppData), "ClientConfig*")[0];
            Assert.DoesNotContain("cl0ud", File.ReadAllText(file));
            // The credential object keeps its clear password after Save, so saving must not
            // overwrite the object it writes from.
            Assert.Equal("cl0ud", cloud.Password);
            Assert.Equal("cl0ud", ClientConfig.Load().ServiceLogonDetails.CloudStorageCredentialsDictionary[cloud.ServiceId].Password);
        }

        /// <summary>
        /// The first argument names the command and the rest are Name=Value pairs. The cast shows
        /// that Create gives the database-backed config for these settings.
        /// </summary>
        [Fact]
        public void DatabaseServiceConfigRoundTripsAndBuildsConnectionString()
        {
            // Settings as the service utility's "install" command line gives them.
            var config = (ServiceConfigDB)ServiceConfig.ServiceConfig.Create(new[]
            {
                "install", "DataPlatform=MsSql", "InstanceName=Finance", "ServerName=localhost", "ServicePort=9610",
                "DBServerName=localhost", "DatabaseName=AtlasDb", "AtlasProjectName=Ledger",
            });

            // Written and read back as the administrative service contract carries it.
            var serializer = new DataContractSerializer(typeof(ServiceConfigDB));
            ServiceConfigDB read;
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, config);
                // The position is reset to 0 after writing; otherwise ReadObject would start at
                // the end of the stream.
                stream.Position = 0;
                read = (ServiceConfigDB)serializer.ReadObject(stream);
            }
            Assert.Equal("MsSql", read.DataPlatform);
            Assert.Equal("Ledger", read.AtlasProjectName);
            // Comparing Id shows that the round trip keeps the config's identity as well as its
            // visible settings.
            Assert.Equal(config.Id, read.Id);

            // The first argument is null, so the platform and the read-back config alone decide
            // the result. The settings supply no user or password, and the expected string uses
            // integrated security.
            var connectionString = (ConnectionStringMsSql)ConnectionStringFactory.Create(null, DataPlatform.MsSql, read);
            Assert.Equal("localhost", connectionString.DBServerName);
            Assert.Equal("AtlasDb", connectionString.DatabaseName);
            Assert.Equal("data source=localhost;initial catalog=AtlasDb;integrated security=SSPI;persist security info=False;packet size=4096",
                connectionString.Value);
        }
    }
}
