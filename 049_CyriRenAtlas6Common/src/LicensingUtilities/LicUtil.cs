/*
 * Reads, writes and checks signed XML licence documents kept on disk, and calls a remote licensing
 * web service over WCF to activate a licence, refresh it and list related licences.
 * ActivateLicense sends the key and hardware id to the service, checks the returned document's XML
 * signature against the embedded RSA public key, and saves it under a file named after the user,
 * or user@domain. ValidateLicense reloads that file, checks its signature, hardware id and machine
 * user, asks the service for an updated copy, and falls back to OfflineLicenseValidation when the
 * service cannot be reached. A separate date file holds a tick count that SaveDate only moves
 * forward and GetDate reads back; the offline check uses it to judge expiry for licence types
 * other than Customer. Each service call takes its endpoint and binding from
 * ResolveAddressAndSetBinding and closes the client through CloseProxy in a finally block.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.LicensingProxy;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Xml;
using System.Xml.Linq;

namespace CyriRen.Atlas6.Common.LicensingUtilities {
	/// <summary>
	/// LicUtil.cs - A utility that handles license validation and license activation.
	/// </summary>
	public static class LicUtil {
		public const bool LIVE_ENVIRONMENT = true;

		#region Constants

		/// <summary>
		/// Element names are looked up with GetElementsByTagName, which matches at any depth in the
		/// document; every reader below uses only the first match.
		/// </summary>
		public const string LICENSE_XML_ELEMENT = "License";
		public const string LICENSE_COMPANY_XML_ELEMENT = "LicenseCompany";
		public const string LICENSE_KEY_XML_ELEMENT = "LicenseKey";
		public const string HARDWARE_ID_XML_ELEMENT = "HardwareId";
		public const string EXPIRY_DATE_XML_ELEMENT = "ExpiryDate";
		public const string LICENSE_TYPE_XML_ELEMENT = "LicenseType";
		public const string ERROR_MSG_XML_ELEMENT = "ErrorMsg";
		public const string FIRST_NAME_XML_ELEMENT = "FirstName";
		public const string LAST_NAME_XML_ELEMNET = "LastName";
		public const string EMAIL_XML_ELEMENT = "Email";
		public const string BUILD_NO_XML_ELEMENT = "BuildNumber";
		public const string DISABLE_UPLOAD_XML_ELEMENT = "DisableUpload";
		public const string DISABLE_AUTOMATION_XML_ELEMENT = "DisableAutomation";
		public const string LICENSE_CAPABILITIES = "LicenseCapabilities";
		public const string MACHINE_USER_NAME = "MachineUserName";
		public const string MACHINE_USER_DOMAIN_NAME = "MachineUserDomainName";
		public const string CONCURRENT_USER_LIMIT = "ConcurrentUserLimit";


		#endregion

		#region Error Messages

		public const string DEFAULT_ERROR_MSG = "Error activating license. Please contact support.";
		public const string LICENSE_EXPIRED_MSG = "Your license has expired. Please enter a new license key.";
		/// <summary>
		/// The placeholders are build number, major version and release number, in that order, and
		/// ErrorMsgMaintenanceLapsed fills them.
		/// </summary>
		public const string MAINTENANCE_LAPSED_MSG = "Your Atlas maintenance agreement has lapsed and you are not licensed to run build {0} of Atlas {1}.{2}. Please roll back to your previously installed version.";
		public const string LICENSE_DISABLED_MSG = "Your license have been disabled. Please contact support.";
		public const string NUMBER_OF_ACTIVATIONS_EXCEEDED_MSG = "The number of activations exceeded the allowed limit. Please contact support.";
		public const string INVALID_LICENSE_MSG = "Invalid license. Please contact support.";
		public const string CORRUPTED_LICENSE_MSG = "License corrupted. Please contact support.";

		#endregion

		/// <summary>
		/// Every load, save and delete appends the extension constant to the name it is given, so
		/// names passed to those methods must not already include it.
		/// </summary>
		public const string DEFAULT_LICENSE_FILENAME = "lic";
		public const string DEFAULT_LICENSE_FILE_EXTENSION = ".atlaslic";
		public const string DATE_FILENAME = "settings.atlas";
		/// <summary>
		/// Holds only a modulus and an exponent, with no private parameters, so a key loaded from
		/// it can verify signatures but cannot create them.
		/// </summary>
		private const string PUB_KEY = "<RSAKeyValue><Modulus>kySKKClCSHutr1P4hsGq2mzHxFQTNBUxCgn5n2N7Ler+n4FUcIGCosHlcQ38PP+9wOV2+vako3EZKrPbEHTFOeoj97thV3UCuRntTlcv32lj12Kbh0NHPDwzKlbAsYoQK8sukGcRQ5PQGeSpmMyFC3lh/7qo/ZPslbrFvbE4Ock=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Any failure, whether a missing Signature element, a malformed signature or a bad
        /// reference, is caught and reported as false rather than thrown. Callers therefore treat
        /// false as a corrupted or unverifiable licence.
        /// </summary>
        public static bool VerifyXmlDocument(RSA key, XmlDocument doc) {
            SignedXml signedXml = new SignedXml(doc);

            try {
                // When no element matches, the list indexer returns null, and LoadXml then throws
                // inside the try, which yields false.
                XmlNode signatureNode = doc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
                signedXml.LoadXml((XmlElement)signatureNode);
                return signedXml.CheckSignature((AsymmetricAlgorithm)key);
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Passes an empty domain name rather than null, so the overload below takes its
        /// domain-qualified branch and tries the name built as "lic@" first.
        /// </summary>
        public static XmlDocument GetLicenseFile() {
            return GetLicenseFile(DEFAULT_LICENSE_FILENAME, string.Empty, AtlasFile.AtlasIOLocation.AppData);
        }

        /// <summary>
        /// With a null domain only the plain name is tried. Otherwise the name@domain file is tried
        /// first; if it is missing, the plain file is loaded and renamed to the qualified name so
        /// that the next call finds it directly. For example, user1 and DOMAIN try user1@DOMAIN and
        /// then user1. A null from the load helper is treated as no file, and the method returns
        /// null when neither file exists.
        /// </summary>
        public static XmlDocument GetLicenseFile(string licenseFileName, string licenseFileDomainName, AtlasFile.AtlasIOLocation location) {
            if (licenseFileDomainName == null) {
                return AtlasFile.Load(licenseFileName + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION, location);
            } else { 
                XmlDocument doc = AtlasFile.Load(string.Format("{0}@{1}", licenseFileName, licenseFileDomainName) + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION, location);
                if (doc == null) {
                    doc = AtlasFile.Load(licenseFileName + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION, location);
                    if (doc != null) { 
                        string oldFileName = licenseFileName + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION;
                        string newFileName = string.Format("{0}@{1}", licenseFileName, licenseFileDomainName) + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION;
                        // The document returned is the one already read from the old file; the
                        // rename only affects later lookups.
                        AtlasFile.RenameOldLicenseFile(oldFileName, newFileName, location);
                    }
                }
                return doc;
            }
        }

        // Used by CyriRen.Atlas6.ManagementServiceLibrary (063): its licence files sit in the management service's folder.
        public static XmlDocument GetLicenseFile(string licenseFileName, string licenseFileDomainName = null) {
            // With the default null domain, only the plain file name is looked up and no rename
            // happens.
            return GetLicenseFile(licenseFileName, licenseFileDomainName, AtlasFile.AtlasIOLocation.ManagementService);
        }

        public static void SaveLicenseFile(XmlDocument doc) {
            SaveLicenseFile(doc, DEFAULT_LICENSE_FILENAME, AtlasFile.AtlasIOLocation.AppData);
        }

        public static void SaveLicenseFile(XmlDocument doc, string licenseFileName, AtlasFile.AtlasIOLocation location) {
            AtlasFile.SaveWithBak(doc, licenseFileName + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION, location);
        }

        public static void RemoveLicenseFile() {
            RemoveLicenseFile(DEFAULT_LICENSE_FILENAME, AtlasFile.AtlasIOLocation.AppData);
        }

        public static void RemoveLicenseFile(string licenseFileName, AtlasFile.AtlasIOLocation location) {
            AtlasFile.Delete(licenseFileName + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION, location);
        }

        /// <summary>
        /// A new provider is created on every call, so each caller gets its own instance.
        /// </summary>
        public static RSACryptoServiceProvider GetPublicKey() {
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(PUB_KEY);
            return key;
        }

        /// <summary>
        /// Saves the current company date. Every time this method is called and the current 
        /// date is greater than the previously saved date, the most recent date will be
        /// written to the DateFile. Used for demo keys only.
        /// </summary>
        /// <param name="firstTime">Is this the first time the license is being activated?</param>
        public static void SaveDate(bool firstTime) {
            SaveDate(firstTime, AtlasFile.AtlasIOLocation.AppData);
        }

        /// <summary>
        /// Rewrites the file when firstTime is set, or when today is on or after the stored date.
        /// GetDate already raises a past stored date to today, so the second test holds only when
        /// the stored date is not in the future. Example: stored day 10 and today day 8 gives
        /// nothing written, so the mark never moves back; today day 12 makes GetDate return day 12,
        /// the comparison is 0, and day 12 is written. With no file and firstTime false, nothing is
        /// written.
        /// </summary>
        public static void SaveDate(bool firstTime, AtlasFile.AtlasIOLocation location) {
            DateTime? expiryDate = GetDate(location);

            if (firstTime || ((expiryDate != null) && (DateTime.Today.CompareTo(expiryDate.Value) >= 0))) {
                // The stream is opened with OpenOrCreate, which does not truncate, so deleting
                // first keeps old bytes from trailing after a shorter new payload.
                DeleteDateFile(location);
                using (AtlasFileStream stream = AtlasFile.OpenStream(DATE_FILENAME, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, location)) {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // DateTime.Today is midnight, so only whole days are stored. GetDate's binder
                    // accepts only System.String, so the object written here must deserialize as a
                    // string for reads to succeed.
                    formatter.Serialize(stream, DPAPI.Encrypt(DateTime.Today.Ticks.ToString()));
                    stream.Close();
                }
            }
        }

        public static void DeleteDateFile(AtlasFile.AtlasIOLocation location) {
            AtlasFile.Delete(DATE_FILENAME, location);
        }

        public static DateTime? GetDate() {
            return GetDate(AtlasFile.AtlasIOLocation.AppData);
        }

        /// <summary>
        /// Returns null when there is no file, or when opening, deserializing, decrypting or
        /// parsing fails; failures are logged, not thrown. Otherwise it returns the later of the
        /// stored day and today, so a stored day in the past reads as today.
        /// </summary>
        public static DateTime? GetDate(AtlasFile.AtlasIOLocation location) {
            DateTime? date = null;

            try {
                if (AtlasFile.FileExists(DATE_FILENAME, location)) {
                    using (AtlasFileStream fileStream = AtlasFile.OpenStream(DATE_FILENAME, System.IO.FileMode.Open, System.IO.FileAccess.Read, location)) {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        // The binder limits deserialization to strings; any other type in the
                        // stream throws SerializationException, which the catch below turns into a
                        // null result.
                        formatter.Binder = new DateFileBinder();
                        date = new DateTime(Int64.Parse(DPAPI.Decrypt(formatter.Deserialize(fileStream).ToString())));
                        fileStream.Close();
                    }

                    if (date.Value.CompareTo(DateTime.Today) < 0) {
                        date = DateTime.Today;
                    }
                }
            } catch (Exception ex) {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Atlas6);
            }

            return date;
        }

        /// <summary>
        /// Resolves only the type whose full name is System.String and ignores the assembly name;
        /// every other type name throws.
        /// </summary>
        private sealed class DateFileBinder : System.Runtime.Serialization.SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                if (typeName == typeof(string).FullName) {
                    return typeof(string);
                }
                throw new System.Runtime.Serialization.SerializationException("Unexpected type in date file: " + typeName);
            }
        }

        /// <summary>
        /// Loads the default AppData licence file on every call, and returns an empty string when
        /// there is no file or no such element; the two readers below work the same way.
        /// </summary>
        public static string GetFirstName() {
            XmlDocument doc = LicUtil.GetLicenseFile();
            string firstName = string.Empty;

            if (doc != null && doc.GetElementsByTagName(FIRST_NAME_XML_ELEMENT)[0] != null) {
                firstName = doc.GetElementsByTagName(FIRST_NAME_XML_ELEMENT)[0].InnerText;
            }
            return firstName;
        }

        public static string GetLastName() {
            XmlDocument doc = LicUtil.GetLicenseFile();
            string lastName = string.Empty;
            if (doc != null && doc.GetElementsByTagName(LAST_NAME_XML_ELEMNET)[0] != null) {
                lastName = doc.GetElementsByTagName(LAST_NAME_XML_ELEMNET)[0].InnerText;
            }
            return lastName;
        }

        public static string GetLicenseKey() {
            XmlDocument doc = LicUtil.GetLicenseFile();
            string licKey = string.Empty;
            if (doc != null && doc.GetElementsByTagName(LICENSE_KEY_XML_ELEMENT)[0] != null) {
                licKey = doc.GetElementsByTagName(LICENSE_KEY_XML_ELEMENT)[0].InnerText;
            }
            return licKey;
        }

        /// <summary>
        /// Client licence kinds, the values GetLicCapabilities reads from the licence file (shown by
        /// 047's licence information view).
        /// </summary>
        public enum LicenseCapabilities
        {
            Full,
            Runtime,
            ExcelClient
        }

        /// <summary>
        /// Returns -1 when there is no file, no element or empty text. Otherwise Convert.ToInt16
        /// parses the text, so "1" gives 1, non-numeric text throws FormatException, and values
        /// above 32767 throw OverflowException. The short is widened to int on return.
        /// </summary>
        public static int GetLicCapabilities() {
            XmlDocument doc = LicUtil.GetLicenseFile();
            string licKey = string.Empty;
            if (doc != null && doc.GetElementsByTagName(LICENSE_CAPABILITIES)[0] != null) {
                licKey = doc.GetElementsByTagName(LICENSE_CAPABILITIES)[0].InnerText;
            }

            if (licKey.Length.Equals(0)) {
                return -1;
            } else {
                return Convert.ToInt16(licKey);
            }
            
        }

        /// <summary>
        /// The element holds a DateTime tick count, not a formatted date. Non-numeric text makes
        /// Int64.Parse throw here without being caught, and the method returns null when there is
        /// no file or no element.
        /// </summary>
        public static DateTime? GetExpiryDate() {
            XmlDocument doc = LicUtil.GetLicenseFile();
            DateTime? expiryDate = null;
            if (doc != null && doc.GetElementsByTagName(EXPIRY_DATE_XML_ELEMENT)[0] != null) {
                expiryDate = new DateTime(Int64.Parse(doc.GetElementsByTagName(EXPIRY_DATE_XML_ELEMENT)[0].InnerText));
            }
            return expiryDate;
        }

        /// <summary>
        /// The text may be a member name or a numeric value, and the name match is case-sensitive.
        /// A missing element fails on the null from the indexer, and an unknown name throws
        /// ArgumentException.
        /// </summary>
        public static LicType GetLicType(XmlDocument licenseDoc) {
            return (LicType)Enum.Parse(typeof(LicType), licenseDoc.GetElementsByTagName(LICENSE_TYPE_XML_ELEMENT)[0].InnerText);
        }

        /// <summary>
        /// Exceptions raised inside the try, including the empty user name check, are logged and
        /// turned into the error message, so only the returned License reports failure. licenseDoc
        /// is assigned before verification, so a License with XML may still carry an error message
        /// when the signature fails or the service returned ErrorMsg. Callers must check the
        /// message, not only whether XML is present.
        /// </summary>
        public static License ActivateLicense(License licenseDetails, string userName, string userDomainName, 
            string proxyUserName, string proxyDomain, string proxyPassword, 
            AtlasFile.AtlasIOLocation location, bool enableClientSideAuthentication, bool disableSecurity, 
            string serviceConfig = null, string dataPlatform = null) {

            LicensingClient licensingClient = null;
            string errorMsg = null;
            XmlDocument licenseDoc = null;

            try {
                // An empty key stops here before any binding or client is created, so the service
                // is not contacted.
                if (string.IsNullOrEmpty(licenseDetails.LicenseKey)) {
                    errorMsg = "A license key is required for activation. If obtaining a key from a license pool, all keys might have been allocated.";
                } else {
                    WSHttpBinding binding = new WSHttpBinding();
                    if (string.IsNullOrEmpty(userName)) {
                        // This throw sits inside the try, so the general catch below turns it into
                        // an error message holding ex.ToString(). ValidateLicense, by contrast,
                        // throws the same check to its caller.
                        throw new Exception("Machine user name cannot be null or empty");
                    }

                    // The array is positional. ValidateLicense sends six elements in the same
                    // order, with nulls in the slots it does not fill.
                    object[] info = {licenseDetails.FirstName, licenseDetails.LastName, licenseDetails.Email, userName, userDomainName, serviceConfig, dataPlatform};
                    // ResolveAddressAndSetBinding changes the binding's security settings, so it
                    // must run before the binding is handed to the client constructor.
                    EndpointAddress endPointAddrs = ResolveAddressAndSetBinding(binding, enableClientSideAuthentication, disableSecurity);
                    licensingClient = new LicensingClient(binding, endPointAddrs);

                    if (enableClientSideAuthentication) {
                        // The certificate is found by subject name in the LocalMachine My store;
                        // SetCertificate throws when no certificate matches, and the general catch
                        // reports that.
                        licensingClient.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, "www.cyriren_licensing.example");
                    } else {
                        licensingClient.ClientCredentials.Windows.ClientCredential = new NetworkCredential(proxyUserName, proxyPassword, proxyDomain);
                    }

                    XmlElement licenseXml = licensingClient.ActivateLicense(licenseDetails.HardwareId, licenseDetails.LicenseKey, licenseDetails.BuildNum, info);

                    // A null reply from the service is reported as a wrong key, with no licence
                    // XML returned.
                    if (licenseXml == null) {
                        errorMsg = "Incorrect activation key";
                    } else {
                        licenseDoc = new XmlDocument();
                        // Copies the reply into a document of its own so that SignedXml checks the
                        // signature against exactly this content.
                        licenseDoc.LoadXml(licenseXml.OuterXml);

                        if (VerifyXmlDocument(GetPublicKey(), licenseDoc)) {
                            // A verified reply that carries an ErrorMsg element is not saved; its
                            // text becomes the error message instead.
                            if (licenseDoc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT).Count == 0) {
                                // Built the same way GetLicenseFile builds its qualified name, for
                                // example user1 and DOMAIN give user1@DOMAIN, so later validation
                                // finds the file saved here.
                                string licenseFile = (string.IsNullOrEmpty(userDomainName)) ? userName : string.Format("{0}@{1}", userName, userDomainName);

                                SaveLicenseFile(licenseDoc, licenseFile, location);
                                // Passing true writes today's date whatever the file held before.
                                SaveDate(true, location);

                                // The existence check needs the extension added by hand, while
                                // RemoveLicenseFile adds it itself, which is why the two calls get
                                // different names.
                                if (!string.IsNullOrEmpty(userDomainName)) { 
                                    licenseFile = userName + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION;
                                    if (AtlasFile.FileExists(licenseFile, AtlasFile.AtlasIOLocation.Common)) {
                                        LicUtil.RemoveLicenseFile(userName, AtlasFile.AtlasIOLocation.Common);
                                    }
                                }

                            } else {
                                errorMsg = licenseDoc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0].InnerText;
                            }

                        } else {
                            errorMsg = "License verfication error. Please retry.";
                        }
                    }
                }
            } catch (MessageSecurityException msex) {
                AtlasEventLog.Write(msex, AtlasEventLog.EventSource.Atlas6);
                errorMsg = "It is possible that your machine's time is out of sync. " +
                    "If so, please synchronize the time using Internet time. " +
                    "If that does not fix it, please check the CyriRen event logs for more details.";
            } catch (TimeoutException ex) {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Atlas6);
                errorMsg = "Activation timed out. Please try again later. " + 
                    "If the problem persists, please contact helpdesk@licensing-support.example.";
            } catch (EndpointNotFoundException ex) {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Atlas6);
                errorMsg = "An internet connection is required for " + 
                    "activating Atlas and please ensure that your firewall is enabled for port 80/81 depending " + 
                    "on your licensing server configuration. Please check the CyriRen event logs for more details.";
            } catch (ProtocolException ex) {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Atlas6);
                errorMsg = "Failed to activate your Atlas license due to a proxy error." + 
                    " Please check the CyriRen event logs for more details.";
            } catch (CommunicationException ex) {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Atlas6);
                errorMsg = ex.Message + System.Environment.NewLine + System.Environment.NewLine + "An internet connection is required for " + 
                    "activating Atlas and please ensure that your firewall is enabled for port 80/81 depending " + 
                    "on your licensing server configuration. Please check the CyriRen event logs for more details.";
            } catch (Exception ex) {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Atlas6);
                errorMsg = ex.ToString();
            } finally {
                // CloseProxy accepts null, which covers failures that happen before the client is
                // created.
                LicUtil.CloseProxy(licensingClient);
            }

            return (licenseDoc != null) ? new License(licenseDoc.DocumentElement.OuterXml, errorMsg) :
                                          new License(null, errorMsg);
        }

        /// <summary>
        /// Validates the local license with the given license details.
        /// </summary>
        /// <param name="licenseDetails">License details containing the license key, hardware id and build number</param>
        /// <param name="proxyUserName">Proxy username</param>
        /// <param name="location">Physical location of the license</param>
        /// <param name="proxyDomain">The Proxy domainname</param>
        /// <returns>Validation error</returns>
        public static License ValidateLicense(License licenseDetails, string userName, string userDomainName,
            string proxyUserName, string proxyDomain, string proxyPassword, 
            AtlasFile.AtlasIOLocation location, bool enableClientSideAuthentication, bool disableSecurity, string serviceConfig = null) {

            // Unlike ActivateLicense, the user name check and client creation happen outside the
            // try, so those failures reach the caller as exceptions. The result is either the
            // updated licence, the local licence, or no XML, each with an error message that is
            // null on success.
            string errorMsg = null;
            WSHttpBinding binding = new WSHttpBinding();
            if (string.IsNullOrEmpty(userName)) {
                throw new Exception("Machine user name cannot be null or empty");
            }
            EndpointAddress endPointAddrs = ResolveAddressAndSetBinding(binding, enableClientSideAuthentication, disableSecurity);
            LicensingClient licensingClient = new LicensingClient(binding, endPointAddrs);

            try {
                if (enableClientSideAuthentication) {
                        licensingClient.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, "www.cyriren_licensing.example");
                } else {
                        // In this mode the service certificate is validated by chain trust before
                        // the Windows credentials are attached.
                        licensingClient.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.ChainTrust;
                        licensingClient.ClientCredentials.Windows.ClientCredential = new NetworkCredential(proxyUserName, proxyPassword, proxyDomain);
                    }

                // Uses the user and domain lookup, so a plain user-named file may be renamed to
                // user@domain at this point.
                XmlDocument doc = GetLicenseFile(userName, userDomainName,  location);
                // Moves the date high-water mark forward before any check, and does so even when
                // no licence file exists.
                SaveDate(false, location);

                if (doc != null) {
                    if (VerifyXmlDocument(GetPublicKey(), doc)) {

                        string hardwareId = string.Empty;
                        if (doc.GetElementsByTagName(LicUtil.HARDWARE_ID_XML_ELEMENT)[0] != null) {
                            hardwareId = doc.GetElementsByTagName(LicUtil.HARDWARE_ID_XML_ELEMENT)[0].InnerText;
                        }
                        
                        // The hardware id must be present and match exactly, and the first
                        // MachineUserName element must match userName ignoring case. When any of
                        // these fails, the local licence is not sent to the service.
                        if (!string.IsNullOrEmpty(hardwareId) && licenseDetails.HardwareId.Equals(hardwareId) && ValidateFileName(userName, doc)) {
                            try {
                                XmlDocument updatedLicenseDoc = new XmlDocument();
                                // Only the machine user name and service configuration slots are
                                // filled; their positions match the array built in
                                // ActivateLicense.
                                object[] info = {null, null, null, userName, null, serviceConfig};
                                // The XmlNode indexer returns the first child element with that
                                // name, which here is the document's root element when it is named
                                // License.
                                XmlElement xmlElement = licensingClient.UpdateLicense(doc[LicUtil.LICENSE_XML_ELEMENT], licenseDetails.BuildNum, info);
                                updatedLicenseDoc.LoadXml(xmlElement.OuterXml);

                                // The updated document is saved below whether or not it carries
                                // ErrorMsg, so a later offline check reads the same error from the
                                // saved file.
                                if (updatedLicenseDoc.GetElementsByTagName(LicUtil.ERROR_MSG_XML_ELEMENT).Count > 0) {
                                    errorMsg = updatedLicenseDoc.GetElementsByTagName(LicUtil.ERROR_MSG_XML_ELEMENT)[0].InnerText;
                                }

                                string licenseFile = (string.IsNullOrEmpty(userDomainName)) ? userName : string.Format("{0}@{1}", userName, userDomainName);
                                // Removes the old file and then writes the new one under the same
                                // qualified name.
                                LicUtil.RemoveLicenseFile(licenseFile, location);
                                SaveLicenseFile(updatedLicenseDoc, licenseFile, location);

                                if (errorMsg == null) {
                                    // Licence types other than Customer get a fresh date file when
                                    // none can be read, using the type from the local document.
                                    if (LicUtil.GetLicType(doc) != LicType.Customer) {
                                        if (!LicUtil.GetDate(location).HasValue) {
                                            LicUtil.SaveDate(true, location);
                                        }
                                    }

                                    hardwareId = string.Empty;
                                    if (updatedLicenseDoc.GetElementsByTagName(LicUtil.HARDWARE_ID_XML_ELEMENT)[0] != null) {
                                        hardwareId = updatedLicenseDoc.GetElementsByTagName(LicUtil.HARDWARE_ID_XML_ELEMENT)[0].InnerText;
                                    }

                                    // Repeats the hardware id and machine user checks on the
                                    // document the service returned, since that document has now
                                    // replaced the local one.
                                    if (string.IsNullOrEmpty(hardwareId) || !licenseDetails.HardwareId.Equals(hardwareId) || !ValidateFileName(userName, updatedLicenseDoc)) {
                                        errorMsg = LicUtil.INVALID_LICENSE_MSG;
                                    }

                                    DateTime licExpiryDate = new DateTime(Int64.Parse(updatedLicenseDoc.GetElementsByTagName(LicUtil.EXPIRY_DATE_XML_ELEMENT)[0].InnerText));
                                    if (errorMsg == null) {
                                        DateTime atlasBuildDate = AtlasVersion.BUILD_DATE;
                                        // Any positive difference counts as lapsed. For example, a
                                        // build date half a day after expiry gives 0.5 and the
                                        // lapsed message, while equal dates give 0 and pass.
                                        if ((atlasBuildDate.Subtract(licExpiryDate).TotalDays) > 0) {
                                            errorMsg = LicUtil.ErrorMsgMaintenanceLapsed();
                                        }
                                    }
                                }
                                return new License((updatedLicenseDoc != null) ? updatedLicenseDoc.DocumentElement.OuterXml : null, errorMsg);
                            } catch (CommunicationException) {
                                errorMsg = OfflineLicenseValidation(doc, location);
                                return new License((doc != null) ? doc.DocumentElement.OuterXml : null, errorMsg);
                            } catch (TimeoutException) {
                                errorMsg = OfflineLicenseValidation(doc, location);
                                return new License((doc != null) ? doc.DocumentElement.OuterXml : null, errorMsg);
                            }
                        } else {

                            // When the identity checks fail, an ErrorMsg stored in the local
                            // licence takes precedence over the generic invalid-licence message.
                            if (doc.GetElementsByTagName(LicUtil.ERROR_MSG_XML_ELEMENT)[0] != null) {
                                errorMsg = doc.GetElementsByTagName(LicUtil.ERROR_MSG_XML_ELEMENT)[0].InnerText;
                            } else {
                                errorMsg = LicUtil.INVALID_LICENSE_MSG;
                            }
                            return new License((doc != null) ? doc.DocumentElement.OuterXml : null, errorMsg);
                        }
                    } else {
                        errorMsg = LicUtil.CORRUPTED_LICENSE_MSG;
                        return new License((doc != null) ? doc.DocumentElement.OuterXml : null, errorMsg);
                    }
                } else {
                    errorMsg = "Please activate your copy of Atlas.";
                    return new License(null, errorMsg);
                }
            } finally {
                LicUtil.CloseProxy(licensingClient);
            }
        }

        /// <summary>
        /// Uses a culture-aware, case-insensitive comparison, so User1 matches user1, and returns
        /// false when the document has no MachineUserName element.
        /// </summary>
        public static bool ValidateFileName(string userName, XmlDocument doc) {
            return doc.GetElementsByTagName(MACHINE_USER_NAME).Count > 0 && 
                doc.GetElementsByTagName(MACHINE_USER_NAME)[0].InnerText.Equals(userName, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Performs off-line license validation. Should only be called when there
        /// is a problem connecting to the License webservice.
        /// </summary>
        /// <param name="doc">XmlDocument object containing license information</param>
        /// <returns>Error message</returns>
        public static string OfflineLicenseValidation(XmlDocument doc, AtlasFile.AtlasIOLocation location) {
            // A stored ErrorMsg wins outright. Otherwise the type and expiry elements must both be
            // present and valid, or parsing throws. Customer licences skip the date-file test, and
            // every licence type then gets the build-date test.
            string errorMsg = null;

            if (doc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT).Count > 0) {
                errorMsg = doc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0].InnerText;
            } else {
                LicType licType = GetLicType(doc);
                DateTime licExpiryDate = new DateTime(Int64.Parse(doc.GetElementsByTagName(EXPIRY_DATE_XML_ELEMENT)[0].InnerText));

                if (licType != LicType.Customer) {
                    DateTime? expiryDate = GetDate(location);
                    // GetDate returns at least today, so this also catches a licence that expired
                    // before today. Example: a stored day 50 against expiry day 49 gives 1, which
                    // is expired. A null date, meaning a missing or unreadable date file, counts
                    // as expired.
                    if ((expiryDate == null) || ((expiryDate.Value.Subtract(licExpiryDate).TotalDays) > 0)) {
                        errorMsg = LICENSE_EXPIRED_MSG;
                    }
                }

                if (errorMsg == null) {
                    DateTime atlasBuildDate = AtlasVersion.BUILD_DATE;
                    if ((atlasBuildDate.Subtract(licExpiryDate).TotalDays) > 0) {
                        errorMsg = LicUtil.ErrorMsgMaintenanceLapsed();
                    }
                }
            }
            return errorMsg;
        }

        /// <summary>
        /// Resolved the address to be used based on the parameters provided, and also sets the binding to be used.
        /// </summary>
        /// <param name="binding">Binding that needs to be set</param>
        /// <param name="clientSideAuthentication">Client side authentication, needs to be enabled or not</param>
        /// <param name="disableSecurity"> Disable Security, needs to be disabled or not </param>
        /// <returns>EndpointAddress</returns>
        public static EndpointAddress ResolveAddressAndSetBinding(WSHttpBinding binding, bool clientSideAuthentication, bool disableSecurity) {
            // The two flags pick one of four endpoints. Without a client certificate, the path is
            // "/1"; with one, it is "/2". Security enabled means an HTTPS base address with
            // Transport mode, and security disabled means an HTTP base address with mode None.
            // Message credentials are Certificate only when client authentication is on. Because
            // all four flag combinations are covered, the address returned is not null.
            EndpointAddress endPointAddrs = null;
            if (!clientSideAuthentication && !disableSecurity) {
                endPointAddrs = new EndpointAddress(LicensingServiceUri("LicensingServiceHttpsAddress", "https://A6Licensing.cyriren.example:443", "/1"), EndpointIdentity.CreateDnsIdentity("cyriren.example"));
                binding.Security.Mode = SecurityMode.Transport;
                binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            } else if (!clientSideAuthentication && disableSecurity) {
                endPointAddrs = new EndpointAddress(LicensingServiceUri("LicensingServiceHttpAddress", "http://A6Licensing.cyriren.example:80", "/1"), EndpointIdentity.CreateDnsIdentity("cyriren.example"));
                binding.Security.Mode = SecurityMode.None;
                binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            } else if (clientSideAuthentication && disableSecurity) {
                endPointAddrs = new EndpointAddress(LicensingServiceUri("LicensingServiceHttpAddress", "http://A6Licensing.cyriren.example:80", "/2"), EndpointIdentity.CreateDnsIdentity("cyriren.example"));
                binding.Security.Mode = SecurityMode.None;
                binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
            } else if (clientSideAuthentication && !disableSecurity) {
                endPointAddrs = new EndpointAddress(LicensingServiceUri("LicensingServiceHttpsAddress", "https://A6Licensing.cyriren.example:443", "/2"), EndpointIdentity.CreateDnsIdentity("cyriren.example"));
                binding.Security.Mode = SecurityMode.Transport;
                binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
            }
            return endPointAddrs;
        }

        /// <summary>
        /// The licensing web service's base address (scheme://host:port) comes from the appSettings key
        /// named by setting; without it the vendor's host is used.
        /// </summary>
        private static Uri LicensingServiceUri(string setting, string defaultAddress, string path) {
            // The appSettings value is read on each call, and a missing key falls back to the
            // built-in base address. TrimEnd keeps a configured value that ends in a slash from
            // producing a doubled slash before the path.
            return new Uri((System.Configuration.ConfigurationManager.AppSettings[setting] ?? defaultAddress).TrimEnd('/') + path);
        }

        private static string ErrorMsgMaintenanceLapsed() {
            return string.Format(LicUtil.MAINTENANCE_LAPSED_MSG, AtlasVersion.BuildNumber, AtlasVersion.MajorVersion, AtlasVersion.ReleaseNumber);
        }

        /// <summary>
        /// Unlike ActivateLicense, failures here are thrown to the caller: a missing file, a bad
        /// signature, or a wrapped service error that keeps the original as its inner exception.
        /// The method returns null when the service replies with null.
        /// </summary>
        public static XElement GetRelatedLicenses(string licenseFileName, string proxyUserName, string proxyDomain, 
            string proxyPassword, bool enableClientSideAuthentication, bool disableSecurity) {

            XElement result = null;
            WSHttpBinding binding = new WSHttpBinding();
            EndpointAddress endPointAddrs = ResolveAddressAndSetBinding(binding, enableClientSideAuthentication, disableSecurity);
            LicensingClient proxy = new LicensingClient(binding, endPointAddrs);

            try {
                if (enableClientSideAuthentication) {
                        proxy.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, "www.cyriren_licensing.example");
                } else {
                    proxy.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.ChainTrust;

                        proxy.ClientCredentials.Windows.ClientCredential = new NetworkCredential(proxyUserName, proxyPassword, proxyDomain);
                    
                }

                // A null domain means only the plain file name is looked up in the Common
                // location, with no rename.
                XmlDocument doc = GetLicenseFile("AtlasManagementService", null,  AtlasFile.AtlasIOLocation.Common);
                if (doc != null) {
                    if (VerifyXmlDocument(GetPublicKey(), doc)) {
                        try {
                            XElement relatedLicenses = proxy.GetRelatedLicenses(doc[LicUtil.LICENSE_XML_ELEMENT]);
                            if (relatedLicenses != null) {
                                result = relatedLicenses;
                            }
                        } catch (Exception ex) {
                            AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Atlas6);
                            throw new Exception("Failed to retrieve licenses. Please refer to the event logs for more details.", ex);
                        }
                    } else {
                        throw new Exception(LicUtil.CORRUPTED_LICENSE_MSG);
                    }
                } else {
                    throw new Exception("Please activate your Management service.");
                }
            } finally {
                LicUtil.CloseProxy(proxy);
            }
            return result;
        }

        /// <summary>
        /// Close is used only in the Created, Opening and Opened states; Closing, Closed and
        /// Faulted go straight to Abort, because Close is not usable in those states. If Close
        /// throws, Abort runs instead, so the exception does not escape the finally blocks that
        /// call this method.
        /// </summary>
        private static void CloseProxy(ICommunicationObject proxy) {
            if (proxy != null) {
                try {
                    if (proxy.State == CommunicationState.Closing || proxy.State == CommunicationState.Closed || proxy.State == CommunicationState.Faulted) {
                        proxy.Abort();
                    } else {
                        proxy.Close();
                    }
                } catch (CommunicationException) {
                    proxy.Abort();
                } catch (TimeoutException) {
                    proxy.Abort();
                } catch (Exception) {
                    proxy.Abort();
                }
            }
        }

        /// <summary>
        /// Produces a one-line summary of the connection settings for the service's platform group,
        /// and an empty string for any group not listed.
        /// </summary>
        public static string GenerateServiceConfigStr(Service service) {
            string serviceConfig = "";

            switch (DataPlatforms.DataPlatformGroup(service.DataPlatform)) {
                case DataPlatformGroup.AX:
                    if (service.DataPlatform == DataPlatform.AxODataServer) {
                        // The as casts in each case give null when the service is not the expected
                        // subclass for its group, and reading its members would then throw, so
                        // callers must pass the matching subclass.
                        ODataService oDataService = service as ODataService;
                        serviceConfig = $"Url: {oDataService.Url}, ClientId: {oDataService.ClientId}, Authority: {oDataService.Authority}, Resources: {oDataService.Resource}";
                    } else {
                        AxService axService = service as AxService;
                        serviceConfig = $"ServerName: {axService.BackendServerName}, Port: {axService.BackendPort}";
                    }
                    break;
                case DataPlatformGroup.CRM:
                    CrmService crmService = service as CrmService;
                    serviceConfig = $"OrgUri: {crmService.OrganizationUri}, DiscUri: {crmService.DiscoveryUri}";
                    break;
                case DataPlatformGroup.DB:
                    DbService dbService = service as DbService;
                    serviceConfig = $"BackendServerName: {dbService.BackendServerName}, BackendDatabaseName: {dbService.BackendDatabaseName}";
                    break;
                case DataPlatformGroup.OLAP:
                    OlapService olapService = service as OlapService;
                    serviceConfig = $"BackendServerName: {olapService.BackendServerName}, BackendDatabaseName: {olapService.BackendDatabaseName}, BackendCubeName{olapService.BackendCubeName} ";
                    break;
                case DataPlatformGroup.BC:
                    ODataService bcodataService = service as ODataService;
                    serviceConfig = $"Url: {bcodataService.Url}, ClientId: {bcodataService.ClientId}, Authority: {bcodataService.Authority}, Resources: {bcodataService.Resource}";
                    break;
                default:
                    break;
            }

            // The result is capped at 200 characters; for example, a 230-character summary keeps
            // only its first 200.
            return serviceConfig.Length <= 200 ? serviceConfig : serviceConfig.Substring(0, 200);
        }

    } //end class
} //end namespace
