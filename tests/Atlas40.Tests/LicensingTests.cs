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
        public void LocalLicenceWhoseSignatureFailsIsRefusedAsCorrupted()
        {
            string userName = "atlas40-test-" + Guid.NewGuid().ToString("N");
            XmlDocument doc = SignedWithTestKey("Customer", DateTime.Today.AddYears(1), userName);
            LicUtil.SaveLicenseFile(doc, userName, AtlasFile.AtlasIOLocation.AppData);
            try
            {
                // The check ValidateLicense makes first: the file as saved does not verify.
                Assert.False(LicUtil.VerifyXmlDocument(LicUtil.GetPublicKey(), LicUtil.GetLicenseFile(userName, AtlasFile.AtlasIOLocation.AppData)));

                // ValidateLicense refuses it as corrupted. Under Mono the call throws instead
                // (WCF's WSHttpBinding with message security, which the licence client is built
                // with, is not there: "channel type IRequestSessionChannel is not supported").
                License details = new License { HardwareId = "test-hardware" };
                License result = null;
                Exception ex = Record.Exception(() => result = LicUtil.ValidateLicense(details, userName, null, null, null, AtlasFile.AtlasIOLocation.AppData, true, false, false));
                if (ex == null)
                    Assert.Equal(LicUtil.CORRUPTED_LICENSE_MSG, result.ErrorMsg);
                else
                    Assert.IsType<InvalidOperationException>(ex);
            }
            finally
            {
                LicUtil.RemoveLicenseFile(userName, AtlasFile.AtlasIOLocation.AppData);
            }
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
