using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using CyriRen.Atlas6.Common.LicensingUtilities;
using Xunit;

namespace CyriRen.Atlas6.Common.Tests
{
    public class LicensingTests
    {
        public LicensingTests()
        {
            TestEnvironment.Init();
        }

        /// <summary>
        /// A licence file laid out as LicUtil reads it, signed (enveloped XML signature) with a key
        /// made here. It is not the vendor's key, so the code's public key must refuse it.
        /// </summary>
        private static XmlDocument BuildLicence(RSA signingKey, LicType type, DateTime expiry, string user)
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement(LicUtil.LICENSE_XML_ELEMENT);
            doc.AppendChild(root);
            Action<string, string> add = (name, value) =>
            {
                var element = doc.CreateElement(name);
                element.InnerText = value;
                root.AppendChild(element);
            };
            add(LicUtil.LICENSE_KEY_XML_ELEMENT, "TEST-0000");
            add(LicUtil.HARDWARE_ID_XML_ELEMENT, "HW-TEST");
            add(LicUtil.EXPIRY_DATE_XML_ELEMENT, expiry.Ticks.ToString());
            add(LicUtil.LICENSE_TYPE_XML_ELEMENT, type.ToString());
            add(LicUtil.MACHINE_USER_NAME, user);

            var signedXml = new SignedXml(doc) { SigningKey = signingKey };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            root.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
            return doc;
        }

        [Fact]
        public void LicenceSignedWithAnotherKeyIsRefused()
        {
            using (var testKey = new RSACryptoServiceProvider(1024))
            {
                var doc = BuildLicence(testKey, LicType.Customer, DateTime.Today.AddYears(5), "tester");
                // The file itself is well signed: it verifies against the key that signed it.
                Assert.True(LicUtil.VerifyXmlDocument(testKey, doc));

                LicUtil.SaveLicenseFile(doc, "tester", AtlasFile.AtlasIOLocation.AppData);
                var result = LicUtil.ValidateLicense(new License { HardwareId = "HW-TEST", BuildNum = "1" },
                    "tester", null, null, null, null, AtlasFile.AtlasIOLocation.AppData, false, true, null);

                Assert.Equal(LicUtil.CORRUPTED_LICENSE_MSG, result.ErrorMsg);
            }
        }

        [Fact]
        public void ExpiredTrialLicenceIsRefused()
        {
            using (var testKey = new RSACryptoServiceProvider(1024))
            {
                var doc = BuildLicence(testKey, LicType.Trial, DateTime.Today.AddDays(-1), "trialuser");
                // Today's date is on record (as after activation), the licence ran out yesterday.
                LicUtil.SaveDate(true, AtlasFile.AtlasIOLocation.Local);

                Assert.Equal(LicUtil.LICENSE_EXPIRED_MSG, LicUtil.OfflineLicenseValidation(doc, AtlasFile.AtlasIOLocation.Local));
            }
        }
    }
}
