using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using Xunit;

namespace Atlas40.Tests
{
    /// <summary>
    /// Licence files are built the way LicUtil reads them and signed with a key made here, which
    /// is not the product's key, so none of them verifies.
    /// </summary>
    public class LicensingTests
    {
        private static XmlDocument SignedWithTestKey(string licenseType, DateTime expiry, string userName)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(string.Format(
                "<License><LicenseKey>TEST-0000</LicenseKey><HardwareId>test-hardware</HardwareId><ExpiryDate>{0}</ExpiryDate>" +
                "<LicenseType>{1}</LicenseType><FirstName>Test</FirstName><LastName>User</LastName><MachineUserName>{2}</MachineUserName></License>",
                expiry.Ticks, licenseType, userName));

            using (RSA testKey = new RSACryptoServiceProvider(1024))
            {
                SignedXml signedXml = new SignedXml(doc) { SigningKey = testKey };
                Reference reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                signedXml.ComputeSignature();
                doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));

                // The signature itself is sound: only the key is not the product's.
                Assert.True(LicUtil.VerifyXmlDocument(testKey, doc));
            }
            Assert.False(LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), doc));
            return doc;
        }

        [Fact]
        public void ExpiredLicencesAreRefused()
        {
            // A trial past its expiry date.
            XmlDocument trial = SignedWithTestKey("Trial", DateTime.Today.AddDays(-1), "user");
            Assert.Equal(LicUtil.LICENSE_EXPIRED_MSG, LicUtil.OfflineLicenseValidation(trial, AtlasFile.AtlasIOLocation.AppData));

            // A customer licence that expired before this build was made: maintenance has lapsed.
            XmlDocument customer = SignedWithTestKey("Customer", AtlasVersion.BUILD_DATE.AddDays(-1), "user");
            string error = LicUtil.OfflineLicenseValidation(customer, AtlasFile.AtlasIOLocation.AppData);
            Assert.StartsWith("Your Atlas maintenance agreement has lapsed", error);
        }
    }
}
