/*
 * Tests the licensing service end to end. Each test gets a newly opened host on its own port and
 * one duplex client whose callbacks land in a Receiver, and Dispose aborts both. The constructor
 * first deletes the settings files in the base directory, so every test starts with an empty pool,
 * no saved keys and no server list. Tests that need a data server start one on another free port
 * and point the service at it with SaveServerList before calling ConnectToAtlasServerServices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Server;
using CyriRen.Atlas40.AtlasContracts.Contract;
using CyriRen.Atlas40.AtlasContracts.Proxy;
using Xunit;

namespace Licensing40.Tests
{
    /// <summary>
    /// The jobs of the Atlas 4.0 licensing service (036), called over net.tcp through 035's
    /// ServerLicensingResilientProxy. Each test starts from empty settings beside the service.
    /// </summary>
    public class LicensingServiceTests : IDisposable
    {
        /// <summary>
        /// This is the upper bound for a callback to arrive; WaitOne returns as soon as the event
        /// is set.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly LicensingHost _host;
        private readonly Receiver _receiver = new Receiver();
        private readonly ServerLicensingResilientProxy _client;

        public LicensingServiceTests()
        {
            // The files are deleted before the host is built, and File.Delete does nothing for a
            // missing file, so the first run and every later run start the same way.
            foreach (string file in new[] { "config.xml", "LicensePool.xml" })
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            _host = new LicensingHost();
            _client = _host.Connect(_receiver);
        }

        public void Dispose()
        {
            // Aborted rather than closed: closing a duplex net.tcp channel waits out its close
            // timeout under Mono.
            _client.Instance.Abort();
            _host.Dispose();
        }

        [Fact]
        public void SubscriberReceivesTheLicensePoolCallback()
        {
            // The subscription is made first, so the refresh that follows has a subscriber to call
            // back.
            _client.Subscribe(EventType.All);
            _client.RefreshLicensePool();

            // WaitOne returns false once Wait elapses with no callback, so the test fails instead
            // of hanging; with empty settings the pool that arrives is empty.
            Assert.True(_receiver.PoolChanged.WaitOne(Wait));
            Assert.Empty(_receiver.LicensePool);
        }

        [Fact]
        public void ImportedKeysJoinThePool()
        {
            _client.ImportLicenses(new List<string> { "ATLAS-KEY-0001" });

            Dictionary<string, bool> pool = _client.GetLicenseKeysFromPool();
            Assert.Equal(new[] { "ATLAS-KEY-0001" }, pool.Keys.ToArray());
            Assert.False(pool["ATLAS-KEY-0001"]);
        }

        [Fact]
        public void ConcurrentKeysAreSavedWithNoSeatsUntilAValidLicenceCarriesThem()
        {
            _client.SaveConcurrentKey("DESIGNER-KEY", "RUNTIME-KEY");

            Assert.Equal("DESIGNER-KEY", _client.GetDesignerConcurrentKey());
            Assert.Equal("RUNTIME-KEY", _client.GetRuntimeConcurrentKey());
            // The keys come back as saved, but both limits stay 0 because no licence has been
            // applied.
            Assert.Equal(0, _client.GetDesignerMaxConcurrentUserLimit());
            Assert.Equal(0, _client.GetRuntimeConcurrentUserCount());
        }

        [Fact]
        public void ServerListAndSwitchesAreSavedAndLoaded()
        {
            _client.SaveServerList(new List<ServerDetails> { new ServerDetails("localhost", "9000") }, true, false, true);

            ServerDetails server = Assert.Single(_client.LoadServerList());
            Assert.Equal("localhost", server.Name);
            Assert.Equal("9000", server.Port);
            Assert.True(_client.ClientSideAuthenticationEnabled());
            Assert.False(_client.SecurityDisabled());
            Assert.True(_client.CloudBasedLicensing());
        }

        [Fact]
        public void ConnectingEndsTheSessionOfAnUnlicensedUserOnTheDataServer()
        {
            using (var dataServer = new DataServer(LicensingHost.FreePort()))
            {
                Guid clientSessionId = Guid.NewGuid();
                // The session id in N format (32 hex digits, no dashes) makes the user name unique
                // to this run.
                ServerSession session = dataServer.LogonUser("nolicence" + clientSessionId.ToString("N"), clientSessionId);
                _client.SaveServerList(new List<ServerDetails> { new ServerDetails("localhost", dataServer.Port) }, false, false, false);

                _client.ConnectToAtlasServerServices();

                Assert.True(session.Invalid);
                Assert.Empty(dataServer.GetValidUsers());
                Assert.Empty(_client.GetOnlineUsers());
            }
        }

        [Fact]
        public void DataServerAsksTheLicensingServiceAndGetsItsAnswer()
        {
            using (var dataServer = new DataServer(LicensingHost.FreePort()))
            {
                _client.SaveServerList(new List<ServerDetails> { new ServerDetails("localhost", dataServer.Port) }, false, false, false);
                _client.ConnectToAtlasServerServices();
                var serverClient = dataServer.Client();
                string user = "nolicence" + Guid.NewGuid().ToString("N");

                bool serverBased = serverClient.IsServerBasedLicensing();
                // Apart from the user name, the service gets nothing to go on, and with nothing
                // activated it answers with the activation message instead of throwing.
                License answer = serverClient.ValidateLicense(new License(), user, null, null, null, Guid.NewGuid());

                Assert.True(serverBased);
                Assert.Equal("Please activate your copy of Atlas.", answer.ErrorMsg);
                Assert.Empty(_client.GetOnlineUsers());
                // The data server's client is closed inside the using block, before the data
                // server itself is disposed.
                ResilientProxy.CloseProxy(serverClient);
            }
        }

        [Fact]
        public void ALicenceFileThatFailsTheSignatureCheckIsRefused()
        {
            string user = "forged" + Guid.NewGuid().ToString("N");
            // The file is placed in the configuration folder under the user's name, so validating
            // that user reads this forged file.
            string file = Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.Configuration), user + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, SignedWithAnotherKey("ATLAS-KEY-0003"));
            try
            {
                License answer = _client.ValidateLicense(new License(), user, null, null, null, "localhost", "9000", Guid.NewGuid());

                Assert.Equal(LicUtil.CORRUPTED_LICENSE_MSG, answer.ErrorMsg);
                Assert.Empty(_client.GetOnlineUsers());
            }
            finally
            {
                // The finally block removes the forged file even when an assertion fails, because
                // the constructor does not clean the configuration folder.
                File.Delete(file);
            }
        }

        /// <summary>
        /// A licence document signed with a key that is not the Atlas key: its signature check
        /// fails.
        /// </summary>
        private static string SignedWithAnotherKey(string licenseKey)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<License><LicenseKey>" + licenseKey + "</LicenseKey><LicenseType>Customer</LicenseType></License>");
            // RSA.Create makes a new random key pair, so this signature will not verify against
            // the service's key.
            using (var rsa = RSA.Create())
            {
                var signed = new SignedXml(doc) { SigningKey = rsa };
                // An empty reference URI signs the whole document, and the enveloped-signature
                // transform leaves the Signature element out of the digest, so it can be appended
                // afterwards.
                var reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signed.AddReference(reference);
                signed.ComputeSignature();
                // ImportNode with deep set to true copies the signature element into this document
                // so it can be appended under the root.
                doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            }
            return doc.OuterXml;
        }
    }
}
