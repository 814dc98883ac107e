/*
 * Handles the client side of license activation and validation. It keeps a signed license XML in a
 * file, checks its RSA signature against an embedded public key, and talks to a licensing web
 * service through a WCF client. ActivateLicense sends a key and hardware id to the service,
 * verifies the signed reply and saves it. ValidateLicense checks the saved file locally, then asks
 * the service for an updated copy, and falls back to OfflineLicenseValidation when the service
 * cannot be reached or its reply fails verification. A separate date file holds a stored day that
 * drives evaluation expiry offline, and server-based licensing keeps one license file per machine
 * user name.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Windows;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CyriRen.Atlas40.LicensingProxy;
using CyriRen.Atlas40.LicensingContracts;
using System.Text;

namespace CyriRen.Atlas40.AtlasCommon.LicensingUtilities
{
    public static class LicUtil
    {
        public const bool LIVE_ENVIRONMENT = false;
        #region XML ELEMENTS AND ATTRIBUTE STRINGS

        /// <summary>
        /// Element names are looked up with GetElementsByTagName anywhere in the document, and only
        /// the first match is ever read.
        /// </summary>
        public const string LICENSE_XML_ELEMENT = "License";
        public const string LICENSE_KEY_XML_ELEMENT = "LicenseKey";
        public const string HARDWARE_ID_XML_ELEMENT = "HardwareId";
        public const string EXPIRY_DATE_XML_ELEMENT = "ExpiryDate";
        public const string LICENSE_TYPE_XML_ELEMENT = "LicenseType";
        public const string ERROR_MSG_XML_ELEMENT = "ErrorMsg";
        public const string FIRST_NAME_XML_ELEMENT = "FirstName";
        public const string LAST_NAME_XML_ELEMNET = "LastName";
        public const string EMAIL_XML_ELEMENT = "Email";
        public const string BUILD_NO_XML_ELEMENT = "BuildNumber";
        public const string LICENSE_CAPABILITIES = "LicenseCapabilities";
        public const string DISABLE_UPLOAD = "DisableUpload";
        public const string MACHINE_USER_NAME = "MachineUserName";
        public const string CONCURRENT_USER_LIMIT = "ConcurrentUserLimit";

        #endregion

        #region ERROR MESSAGES

        /// <summary>
        /// These texts end up as the error message of the returned License; callers treat a null
        /// message as success.
        /// </summary>
        public const string DEFAULT_ERROR_MSG = "Error activating license. Please contact support.";
        public const string LICENSE_EXPIRED_MSG = "Your license have expired. Please enter a new license key.";
        /// <summary>
        /// Placeholders are filled by ErrorMsgMaintenanceLapsed as build number, major version and
        /// release number, in that order.
        /// </summary>
        public const string MAINTENANCE_LAPSED_MSG = "Your Atlas maintenance agreement has lapsed and you are not licensed to run build {0} of Atlas {1}.{2}. Please roll back to your previously installed version.";
        public const string LICENSE_DISABLED_MSG = "Your license have been disabled. Please contact support.";
        public const string NUMBER_OF_ACTIVATIONS_EXCEEDED_MSG = "The number of activations exceeded the allowed limit. Please contact support.";
        public const string NUMBER_OF_OFFLINE_ACTIVATIONS_EXCEEDED_MSG = "The number of activations exceeded the allowed limit for an offline activation.";
        public const string INVALID_LICENSE_MSG = "Invalid license. Please contact support.";
        public const string CORRUPTED_LICENSE_MSG = "License corrupted. Please contact support.";
        public const string CANNOT_CONNECT_TO_LOCAL_LICENSE_SERVER_MSG = "Unable to connect to your local licensing server. Please make sure that your Atlas Licensing Windows Service is started.";
        public const string CONCURRENT_LICENSE_MUST_BE_SERVER_BASED_LICENSING_MSG = "Concurrent licenses must be of type server based license.";

        #endregion

        /// <summary>
        /// The base name and extension are joined, so the default file is "lic.atlaslic";
        /// server-based licensing swaps the base name for the machine user name.
        /// </summary>
        public const string DEFAULT_LICENSE_FILENAME = "lic";
        public const string DEFAULT_LICENSE_FILE_EXTENSION = ".atlaslic";
        public const string DATE_FILENAME = "settings.atlas";

        /// <summary>
        /// RSA public key in .NET XML key format, loaded by GetPublicKey and used both to verify
        /// license signatures and to encrypt in Encrypt.
        /// </summary>
        private const string PUB_KEY = "<RSAKeyValue><Modulus>kySKKClCSHutr1P4hsGq2mzHxFQTNBUxCgn5n2N7Ler+n4FUcIGCosHlcQ38PP+9wOV2+vako3EZKrPbEHTFOeoj97thV3UCuRntTlcv32lj12Kbh0NHPDwzKlbAsYoQK8sukGcRQ5PQGeSpmMyFC3lh/7qo/ZPslbrFvbE4Ock=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Returns true only when the document carries an XML digital signature that checks against
        /// the given key.
        /// </summary>
        public static bool VerifyXmlDocument(RSA key, XmlDocument doc)
        {
            bool success;
            SignedXml signedXml = new SignedXml(doc);
            try
            {
                // The first xmldsig Signature element is used; if there is none the indexer yields
                // null, LoadXml throws, and the catch turns that into false.
                XmlNode node = doc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
                signedXml.LoadXml((XmlElement)node);
                // Passing the key explicitly means CheckSignature ignores any key info in the
                // document, so a license signed with another key fails.
                success = signedXml.CheckSignature(key);
            }
            catch
            {
                // Every failure, whether a missing element or a malformed signature, is reported
                // as unverified rather than thrown.
                success = false;
            }
            return success;
        }

        public static XmlDocument GetLicenseFile()
        {
            return GetLicenseFile(DEFAULT_LICENSE_FILENAME, AtlasFile.AtlasIOLocation.AppData);
        }

        public static XmlDocument GetLicenseFile(string licenseFileName, AtlasFile.AtlasIOLocation location)
        {
            // Returns whatever AtlasFile.Load yields for the composed name; the getters below
            // treat a null result as having no license.
            return AtlasFile.Load(licenseFileName + DEFAULT_LICENSE_FILE_EXTENSION, location);
        }

        public static void SaveLicenseFile(XmlDocument doc)
        {
            SaveLicenseFile(doc, DEFAULT_LICENSE_FILENAME, AtlasFile.AtlasIOLocation.AppData);
        }

        public static void SaveLicenseFile(XmlDocument doc, string licenseFileName, AtlasFile.AtlasIOLocation location)
        {
            // Writes under the same composed name that GetLicenseFile reads, so a save followed by
            // a load with the same base name and location round-trips.
            AtlasFile.SaveWithBak(doc, licenseFileName + DEFAULT_LICENSE_FILE_EXTENSION, location);
        }

        public static void RemoveLicenseFile()
        {
            RemoveLicenseFile(DEFAULT_LICENSE_FILENAME, AtlasFile.AtlasIOLocation.AppData);
        }

        public static void RemoveLicenseFile(string licenseFileName, AtlasFile.AtlasIOLocation location)
        {
            // Uses the same composed name as the load and save overloads, so base name and
            // location must match the ones used to save.
            AtlasFile.Delete(licenseFileName + DEFAULT_LICENSE_FILE_EXTENSION, location);
        }

        public static RSACryptoServiceProvider GetPublicKey()
        {
            // A new provider is built on each call and holds only the public half of the key, so
            // it can verify and encrypt but cannot sign or decrypt.
            RSACryptoServiceProvider result = new RSACryptoServiceProvider();
            result.FromXmlString(PUB_KEY);
            return result;
        }

        public static string Encrypt(string value)
        {
            RSACryptoServiceProvider publicKey = GetPublicKey();
            // false selects PKCS#1 v1.5 padding rather than OAEP; input whose UTF-8 bytes exceed
            // what the key size allows with that padding throws CryptographicException.
            byte[] encryptedBytes = publicKey.Encrypt(Encoding.UTF8.GetBytes(value), false);
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Writes the date file in AppData; see the location overload for when it is rewritten.
        /// </summary>
        public static void SaveDate(bool firstTime)
        {
            SaveDate(firstTime, AtlasFile.AtlasIOLocation.AppData);
        }

        public static void SaveDate(bool firstTime, AtlasFile.AtlasIOLocation location)
        {
            // GetDate never returns a day earlier than today, so savedDate is null (no file or
            // unreadable) or today or later.
            DateTime? savedDate = GetDate(location);

            // Rewrites only on first use or when the stored day is not ahead of today. Example:
            // stored yesterday, GetDate returns today, the comparison is 0 and today is written;
            // stored tomorrow, the comparison is negative and the file is kept; no file and
            // firstTime false writes nothing.
            if ((firstTime) || (savedDate != null && DateTime.Today.CompareTo(savedDate.Value) >= 0))
            {
                // OpenOrCreate does not truncate, so deleting first keeps bytes from a longer
                // earlier value from trailing after the new one.
                DeleteDateFile(location);

                using (AtlasFileStream file = AtlasFile.OpenStream(DATE_FILENAME, FileMode.OpenOrCreate, FileAccess.ReadWrite, location))
                {
                    BinaryFormatter b = new BinaryFormatter();

                    // Serialise the Today property value to the file
                    b.Serialize(file, DPAPI.Encrypt(DateTime.Today.Ticks.ToString()));
                    // The ticks of today are turned into a string, passed through DPAPI.Encrypt
                    // and serialised; GetDate reverses each step in the opposite order.
                    file.Close();
                }
            }
        }

        public static void DeleteDateFile(AtlasFile.AtlasIOLocation location)
        {
            AtlasFile.Delete(DATE_FILENAME, location);
        }

        public static DateTime? GetDate()
        {
            return GetDate(AtlasFile.AtlasIOLocation.AppData);
        }

        /// <summary>
        /// Returns the stored day, raised to today if it is older, or null when there is no file or
        /// it cannot be read.
        /// </summary>
        public static DateTime? GetDate(AtlasFile.AtlasIOLocation location)
        {
            // NOTE: This method should not display any error messages

            DateTime? date = null;
            try
            {
                // A missing file is not an error: the method returns null without logging.
                if (AtlasFile.FileExists(DATE_FILENAME, location))
                {
                    using (AtlasFileStream file = AtlasFile.OpenStream(DATE_FILENAME, FileMode.Open, FileAccess.Read, location))
                    {
                        // Deserialised data goes to DPAPI.Decrypt as text and is then parsed as
                        // DateTime ticks, matching the format SaveDate writes.
                        BinaryFormatter b = new BinaryFormatter();
                        // Only a plain string is expected in the date file
                        b.Binder = new StringOnlyBinder();

                        // Read in the serialised date value
                        date = new DateTime(long.Parse(DPAPI.Decrypt(b.Deserialize(file).ToString())));
                        file.Close();
                    }

                    // Example: a stored day three days ago comes back as today, while a stored day
                    // two days ahead is returned as is, so the result is the later of the two.
                    if (date.Value.CompareTo(DateTime.Today) < 0)
                    {
                        date = DateTime.Today;
                    }
                }
            }
            catch (Exception ex)
            {
                // Decryption, parse and deserialisation failures are logged and swallowed; date
                // stays null because it is assigned only after the full read succeeds.
                AtlasEventLog.Write(ex);
            }

            return date;
        }

        /// <summary>
        /// Each call reloads the default license file; an absent file or element gives an empty
        /// string.
        /// </summary>
        public static string GetFirstName()
        {
            XmlDocument doc = GetLicenseFile();
            string firstName = string.Empty;
            // The XmlNodeList indexer returns null when there is no match, so this checks presence
            // before reading InnerText.
            if (doc != null && doc.GetElementsByTagName(FIRST_NAME_XML_ELEMENT)[0] != null)
            {
                firstName = doc.GetElementsByTagName(FIRST_NAME_XML_ELEMENT)[0].InnerText;
            }
            return firstName;
        }

        /// <summary>
        /// Same lookup as GetFirstName for the LastName element.
        /// </summary>
        public static string GetLastName()
        {
            XmlDocument doc = GetLicenseFile();
            string lastName = string.Empty;
            if (doc != null && doc.GetElementsByTagName(LAST_NAME_XML_ELEMNET)[0] != null)
            {
                lastName = doc.GetElementsByTagName(LAST_NAME_XML_ELEMNET)[0].InnerText;
            }
            return lastName;
        }

        /// <summary>
        /// Same lookup pattern; the key is read from the default license file, not from a
        /// server-based per-user file.
        /// </summary>
        public static string GetLicenseKey()
        {
            XmlDocument doc = GetLicenseFile();
            string licenseKey = string.Empty;
            if (doc != null && doc.GetElementsByTagName(LICENSE_KEY_XML_ELEMENT)[0] != null)
            {
                licenseKey = doc.GetElementsByTagName(LICENSE_KEY_XML_ELEMENT)[0].InnerText;
            }
            return licenseKey;
        }

        /// <summary>
        /// Returns -1 when the file or element is missing or the element is empty.
        /// </summary>
        public static Int32 GetLicCapabilities()
        {
            XmlDocument doc = GetLicenseFile();
            string capabilities = string.Empty;
            if (doc != null && doc.GetElementsByTagName(LICENSE_CAPABILITIES)[0] != null)
            {
                capabilities = doc.GetElementsByTagName(LICENSE_CAPABILITIES)[0].InnerText;
            }
            if (capabilities.Length.Equals(0)) return -1;
            // Text is parsed as a 16-bit value and widened; non-numeric text or a value outside
            // that range throws and is not caught here.
            return Convert.ToInt16(capabilities);
        }


        public static DateTime? GetExpiryDate()
        {
            XmlDocument doc = GetLicenseFile();
            DateTime? expDate = null;
            if (doc != null && doc.GetElementsByTagName(EXPIRY_DATE_XML_ELEMENT)[0] != null)
            {
                // The expiry is stored as DateTime ticks, e.g. "0" gives DateTime.MinValue; text
                // that is not a valid long throws FormatException to the caller.
                expDate = new DateTime(long.Parse(doc.GetElementsByTagName(EXPIRY_DATE_XML_ELEMENT)[0].InnerText));
            }
            return expDate;
        }

        public static LicType GetLicType(XmlDocument licenseDoc)
        {
            // Enum.Parse is case-sensitive and also accepts numeric text; a missing element or an
            // unknown name throws.
            return (LicType)Enum.Parse(typeof(LicType), licenseDoc.GetElementsByTagName(LICENSE_TYPE_XML_ELEMENT)[0].InnerText);
        }

        /// <summary>
        /// Activates online and returns a License built from the returned XML plus an error
        /// message, where a null message means success. Transport failures are caught, logged and
        /// turned into user-facing text instead of being thrown.
        /// </summary>
        public static License ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, AtlasFile.AtlasIOLocation location, bool serverBasedLicensing, bool enableClientSideAuthentication, bool disableSecurity)
        {
            LicensingClient proxy = null;
            string errorMsg = null;
            XmlDocument licenseFile = null;
            try
            {
                // An empty key skips the service call completely; licenseFile stays null, so the
                // result carries only the message.
                if (string.IsNullOrEmpty(licenseDetails.LicenseKey))
                {
                    errorMsg = "A license key is required for activation. If obtaining a key from a license pool, all keys might have been allocated.";
                }
                else
                {
                    WSHttpBinding binding = new WSHttpBinding();

                    // This throw is inside the try, so it reaches the general handler and comes
                    // back as the exception text.
                    if ((serverBasedLicensing) && (string.IsNullOrEmpty(userName)))
                    {
                        throw new Exception("Machine user name cannot be null or empty");
                    }

                    // Positional arguments for the service: first name, last name, email,
                    // virtual-machine flag, an empty slot, server-based flag and machine user
                    // name; the order must match what the service reads.
                    object[] args = new object[]
                    {
                        licenseDetails.FirstName,
                        licenseDetails.LastName,
                        licenseDetails.Email,
                        licenseDetails.IsInVirtualMachine.ToString(), 
                        null, 
                        serverBasedLicensing.ToString(),
                        userName                  
                    };

                    // Sets message security on the binding and returns the fixed service address;
                    // it must run before the client is built from the binding.
                    EndpointAddress licServerAddress = ResolveAddressAndSetBinding(binding, enableClientSideAuthentication, disableSecurity);

                    proxy = new LicensingClient(binding, licServerAddress);

                    if (enableClientSideAuthentication)
                    {
                        // With client-side authentication the client presents a certificate from
                        // the local machine's personal store, found by subject name, instead of
                        // Windows credentials.
                        proxy.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine,
                        StoreName.My, X509FindType.FindBySubjectName, "www.licensing.example");
                    }
                    else
                    {
                        // Otherwise the proxy user name, password and domain are sent as Windows
                        // credentials.
                        proxy.ClientCredentials.Windows.ClientCredential = new NetworkCredential(proxyUserName, proxyPassword, proxyDomain);
                    }

                    XmlElement xmlDocElmnt = proxy.ActivateLicense(licenseDetails.HardwareId, licenseDetails.LicenseKey, licenseDetails.BuildNum, args);

                    // A null reply is reported as a bad key and nothing is saved.
                    if (xmlDocElmnt == null)
                    {
                        errorMsg = "Incorrect activation key";
                    }
                    else
                    {
                        licenseFile = new XmlDocument();
                        // Copying the element into a fresh XmlDocument gives VerifyXmlDocument and
                        // the save helpers a standalone document.
                        licenseFile.LoadXml(xmlDocElmnt.OuterXml);

                        // Only a reply that verifies against the embedded key is saved; an
                        // unverified reply is still returned as XML, together with the
                        // verification error.
                        if (VerifyXmlDocument(GetPublicKey(), licenseFile))
                        {
                            // Check if the 'ErrorMsg' element exists
                            if (licenseFile.GetElementsByTagName(ERROR_MSG_XML_ELEMENT).Count == 0)
                            {
                                // Server-based files are named by machine user name so several
                                // users can hold separate licenses in one location.
                                if (serverBasedLicensing)
                                {
                                    SaveLicenseFile(licenseFile, userName, location);
                                }
                                else
                                {
                                    SaveLicenseFile(licenseFile);
                                }
                                // firstTime true always writes today to the date file, starting
                                // the stored day from activation.
                                SaveDate(true, location);
                            }
                            else
                            {
                                // The service reports refusals inside a signed document, so a
                                // verified reply with ErrorMsg is returned as XML plus that text
                                // and is not saved.
                                errorMsg = licenseFile.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0].InnerText;
                            }
                        }
                        else
                        {
                            errorMsg = "License verfication error. Please retry.";
                        }
                    }
                }
            }
            catch (MessageSecurityException ex)
            {
                // MessageSecurityException, EndpointNotFoundException and ProtocolException all
                // derive from CommunicationException, so their handlers must stay above the
                // CommunicationException one or they would never run.
                AtlasEventLog.Write(ex);
                // time out of sync
                errorMsg = "It is possible that your machine's time is out of sync. " +
                           "If so, please synchronize the time using Internet time. " +
                           "If that does not fix it, please check the CyriRen event logs for more details.";
                ResilientProxy.CloseProxy(proxy);
            }
            catch (TimeoutException ex)
            {
                AtlasEventLog.Write(ex);
                errorMsg = "Activation timed out. Please try again later. If the problem persists, please contact support@vendor.example.";
                ResilientProxy.CloseProxy(proxy);
            }
            catch (EndpointNotFoundException ex)
            {
                AtlasEventLog.Write(ex);
                errorMsg = "An internet connection is required for " +
                           "activating Atlas and please ensure that your firewall is enabled for port 80/81 depending " +
                           "on your licensing server configuration. Please check the CyriRen event logs for more details.";
                ResilientProxy.CloseProxy(proxy);
            }
            catch (ProtocolException ex)
            {
                AtlasEventLog.Write(ex);
                errorMsg = "Failed to activate your Atlas license due to a proxy error." +
                           " Please check the CyriRen event logs for more details.";
                ResilientProxy.CloseProxy(proxy);
            }
            catch (CommunicationException ex)
            {
                AtlasEventLog.Write(ex);
                errorMsg = "An internet connection is required for " +
                           "activating Atlas and please ensure that your firewall is enabled for port 80/81 depending " +
                           "on your licensing server configuration. Please check the CyriRen event logs for more details.";
                ResilientProxy.CloseProxy(proxy);
            }
            catch (Exception err)
            {
                AtlasEventLog.Write(err);
                // Unexpected failures return the full exception text, stack trace included, as the
                // message.
                errorMsg = err.ToString();
                ResilientProxy.CloseProxy(proxy);
            }
            finally
            {
                // The finally closes the proxy on success as well; on failure the catch blocks
                // have already called CloseProxy once.
                ResilientProxy.CloseProxy(proxy);
            }

            // DocumentElement.OuterXml drops any XML declaration, so the License holds only the
            // root element.
            return (licenseFile == null) ? new License(null, errorMsg) : new License(licenseFile.DocumentElement.OuterXml, errorMsg);
        }

        /// <summary>
        /// Validates the stored license locally and then against the service, preferring a verified
        /// server reply and falling back to offline checks. Returns the license XML that was
        /// judged, plus a null or error message.
        /// </summary>
        public static License ValidateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, AtlasFile.AtlasIOLocation location, bool serverBasedLicensing, bool enableClientSideAuthentication,
        bool disableSecurity)
        {
            string errorMsg = null;
            XmlDocument licenseFile;
            WSHttpBinding binding = new WSHttpBinding();

            // This throw happens before the try, so it propagates to the caller and no proxy
            // exists yet.
            if ((serverBasedLicensing) && (string.IsNullOrEmpty(userName)))
            {
                throw new Exception("Machine user name cannot be null or empty");
            }

            EndpointAddress licServerAddress = ResolveAddressAndSetBinding(binding, enableClientSideAuthentication, disableSecurity);

            LicensingClient proxy = new LicensingClient(binding, licServerAddress);
            try
            {
                if (enableClientSideAuthentication)
                {
                    proxy.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine,
                                 StoreName.My, X509FindType.FindBySubjectName, "www.licensing.example");
                }
                else
                {
                    // Without client certificates, the service certificate must chain to a trusted
                    // root.
                    proxy.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.ChainTrust;
                    proxy.ClientCredentials.Windows.ClientCredential = new NetworkCredential(proxyUserName, proxyPassword, proxyDomain);
                }

                // The local file name follows the same per-user rule used when saving at
                // activation.
                XmlDocument localLicenseFile = serverBasedLicensing ? LicUtil.GetLicenseFile(userName, location) : LicUtil.GetLicenseFile();
                // Refreshes the stored day only if it is not ahead of today, so each validation
                // moves it forward to today at most.
                SaveDate(false, location);

                // Without a local file the service is never called; the user is told to activate.
                if (localLicenseFile != null)
                {
                    // First validate using local info
                    if (VerifyXmlDocument(LicUtil.GetPublicKey(), localLicenseFile))
                    {
                        string hardwareId = string.Empty;

                        if (localLicenseFile.GetElementsByTagName(LicUtil.HARDWARE_ID_XML_ELEMENT)[0] != null)
                        {
                            hardwareId = localLicenseFile.GetElementsByTagName(LicUtil.HARDWARE_ID_XML_ELEMENT)[0].InnerText;
                        }

                        // The local copy must carry a hardware id equal to this machine's and, for
                        // server-based licensing, the matching user name, before it is sent to the
                        // service.
                        if (!string.IsNullOrEmpty(hardwareId) && licenseDetails.HardwareId.Equals(hardwareId) && ValidateFileName(userName, serverBasedLicensing, localLicenseFile))
                        {
                            // Only CommunicationException and TimeoutException are handled here;
                            // any other exception leaves the method after the outer finally closes
                            // the proxy.
                            try
                            {
                                // Send the parameters to the Web Service for validation and to see if there is a newer value available
                                licenseFile = new XmlDocument();

                                object[] args = new object[]
                                {
                                    null, 
                                    null, 
                                    null,
                                    licenseDetails.IsInVirtualMachine.ToString(), 
                                    null, 
                                    serverBasedLicensing.ToString(), 
                                    userName
                                };

                                // Call proxy method to validate license
                                XmlElement validateLicenseResult = proxy.UpdateLicense(localLicenseFile[LICENSE_XML_ELEMENT], licenseDetails.BuildNum, args);
                                // The reply is copied into its own document so its signature can
                                // be checked apart from the local file.
                                licenseFile.LoadXml(validateLicenseResult.OuterXml);

                                if (!VerifyXmlDocument(GetPublicKey(), licenseFile))
                                {
                                    // The returned license could not be verified, so validate using the local license only
                                    errorMsg = OfflineLicenseValidation(localLicenseFile, location);
                                    // The local copy becomes the result, so the caller sees the
                                    // license that was actually checked.
                                    licenseFile = localLicenseFile;
                                }
                                else
                                {
                                    // Check if the 'ErrorMsg' element exists
                                    if (licenseFile.GetElementsByTagName(ERROR_MSG_XML_ELEMENT).Count > 0)
                                    {
                                        // A verified ErrorMsg is kept as the result, but the reply
                                        // is still saved below, replacing the local file.
                                        errorMsg = licenseFile.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0].InnerText;
                                    }

                                    if (serverBasedLicensing)
                                    {
                                        // The old file is deleted before the save, under the same
                                        // composed name.
                                        RemoveLicenseFile(userName, location);
                                        SaveLicenseFile(licenseFile, userName, location);
                                    }
                                    else
                                    {
                                        RemoveLicenseFile();
                                        SaveLicenseFile(licenseFile);
                                    }

                                    if (errorMsg == null)
                                    {
                                        // The license type is read from the local copy here, while
                                        // the checks that follow read the new reply.
                                        LicType licType = LicUtil.GetLicType(localLicenseFile);

                                        // A non-customer license with no readable date file gets
                                        // one started today, so later offline checks have a stored
                                        // day.
                                        if (licType != LicType.Customer && !LicUtil.GetDate(location).HasValue)
                                        {
                                            SaveDate(true, location);
                                        }

                                        hardwareId = string.Empty;

                                        if (licenseFile.GetElementsByTagName(LicUtil.HARDWARE_ID_XML_ELEMENT)[0] != null)
                                        {
                                            hardwareId = licenseFile.GetElementsByTagName(LicUtil.HARDWARE_ID_XML_ELEMENT)[0].InnerText;
                                        }

                                        // The same machine and user checks as before are repeated
                                        // on the reply, so a reply issued for another machine is
                                        // rejected.
                                        if (string.IsNullOrEmpty(hardwareId) || !licenseDetails.HardwareId.Equals(hardwareId) || !ValidateFileName(userName, serverBasedLicensing, licenseFile))
                                        {
                                            errorMsg = LicUtil.INVALID_LICENSE_MSG;
                                        }

                                        // A missing ExpiryDate element here throws
                                        // NullReferenceException, which is not among the handled
                                        // exceptions.
                                        DateTime licExpirity = new DateTime(long.Parse(licenseFile.GetElementsByTagName(LicUtil.EXPIRY_DATE_XML_ELEMENT)[0].InnerText));

                                        // Example: a build date ten days after the expiry gives
                                        // TotalDays 10, which is above 0, so the maintenance
                                        // message is returned; the same day gives 0 and passes.
                                        if ((errorMsg == null) && (AtlasVersion.BUILD_DATE.Subtract(licExpirity).TotalDays > 0))
                                        {
                                            errorMsg = ErrorMsgMaintenanceLapsed();
                                        }
                                    }
                                }
                            }
                            catch (CommunicationException)
                            {
                                // Either the local licensing server is down or there is no internet connection so we call a method which will validate the license using local validation only
                                errorMsg = OfflineLicenseValidation(localLicenseFile, location);
                                // The proxy is closed here and again by the outer finally.
                                ResilientProxy.CloseProxy(proxy);
                                licenseFile = localLicenseFile;
                            }
                            catch (TimeoutException)
                            {
                                errorMsg = OfflineLicenseValidation(localLicenseFile, location);
                                ResilientProxy.CloseProxy(proxy);
                                licenseFile = localLicenseFile;
                            }
                        }
                        else
                        {
                            // On a machine or user mismatch, the local file's own ErrorMsg is
                            // preferred over the generic invalid message.
                            errorMsg = (localLicenseFile.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0] != null)
                                 ? localLicenseFile.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0].InnerText : INVALID_LICENSE_MSG;
                            licenseFile = localLicenseFile;
                        }
                    }
                    else
                    {
                        // An unverifiable local file is still returned as XML, with the corrupted
                        // message.
                        licenseFile = localLicenseFile;
                        errorMsg = LicUtil.CORRUPTED_LICENSE_MSG;
                    }
                }
                else
                {
                    errorMsg = "Please activate your copy of Atlas.";
                    licenseFile = null;
                }
            }
            finally
            {
                ResilientProxy.CloseProxy(proxy);
            }

            // Any path that got this far with a local file returns its root element's XML, whether
            // or not errorMsg is set.
            return (licenseFile == null) ? new License(null, errorMsg) : new License(licenseFile.DocumentElement.OuterXml, errorMsg);
        }

        /// <summary>
        /// Returns true whenever licensing is not server-based; otherwise the document must name
        /// the same machine user.
        /// </summary>
        public static bool ValidateFileName(string userName, bool serverBasedLicensing, XmlDocument doc)
        {
            bool fileNameValid = true; // If license type is not server based then we don't have to validate the file name
            if (serverBasedLicensing)
            {
                if (doc.GetElementsByTagName(MACHINE_USER_NAME).Count > 0)
                {
                    // The comparison ignores case using the current culture, so "Build01" matches
                    // "build01"; a missing element fails the check.
                    fileNameValid = doc.GetElementsByTagName(MACHINE_USER_NAME)[0].InnerText.Equals(userName, StringComparison.CurrentCultureIgnoreCase);
                }
                else 
                {
                    fileNameValid = false;
                }
            }
            return fileNameValid;
        }

        /// <summary>
        /// Judges a license without the service and returns null when it passes. A stored ErrorMsg
        /// wins; otherwise non-customer licenses are checked against the stored day, and every
        /// license type is checked against the build date.
        /// </summary>
        public static string OfflineLicenseValidation(XmlDocument doc, AtlasFile.AtlasIOLocation location)
        {
            string errorMsg = null;

            if (doc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT).Count > 0)
            {
                errorMsg = doc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0].InnerText;
            }
            else
            {
                LicType licType = GetLicType(doc);
                // ExpiryDate must be present and hold ticks; otherwise this throws to the caller.
                DateTime licExpirity = new DateTime(long.Parse(doc.GetElementsByTagName(EXPIRY_DATE_XML_ELEMENT)[0].InnerText));

                // if it is an evaluation license then we have to keep track of the number of days
                if (licType != LicType.Customer)
                {
                    // The stored day is never earlier than today, so moving the clock back does
                    // not make an evaluation license look valid again.
                    DateTime? savedDate = GetDate(location);

                    // if Today is greater than the saved date then we can not let the user use the software
                    if ((savedDate == null) || (savedDate.Value.Subtract(licExpirity).TotalDays > 0))
                    {
                        errorMsg = LICENSE_EXPIRED_MSG;
                    }
                }

                // Runs for customer licenses too, and only when no earlier error was found.
                if ((errorMsg == null) && (AtlasVersion.BUILD_DATE.Subtract(licExpirity).TotalDays > 0))
                {
                    errorMsg = ErrorMsgMaintenanceLapsed();
                }
            }
            return errorMsg;
        }

        public static EndpointAddress ResolveAddressAndSetBinding(WSHttpBinding binding, bool clientSideAuthentication, bool disableSecurity)
        {
            EndpointAddress licServerAddress = null;

            // The http based licensing server is always used
            licServerAddress = new EndpointAddress(new Uri("http://licensing.example:9116/LicensingServiceLibrary"), EndpointIdentity.CreateDnsIdentity("vendor.example"));

            // Message-level security with no client credential type, so the client authenticates
            // the service but sends no credential in the message security layer.
            binding.Security.Mode = SecurityMode.Message;
            binding.Security.Message.ClientCredentialType = MessageCredentialType.None;

            return licServerAddress;
        }

        private static string ErrorMsgMaintenanceLapsed()
        {
            // Fills the three placeholders from AtlasVersion in the order build number, major
            // version, release number.
            return string.Format(MAINTENANCE_LAPSED_MSG, AtlasVersion.BuildNumber, AtlasVersion.MajorVersion, AtlasVersion.ReleaseNumber);
        }

        /// <summary>
        /// Refuses every type the formatter asks it to bind, so GetDate's deserialisation yields
        /// nothing but what the formatter reads without consulting a binder.
        /// </summary>
        private sealed class StringOnlyBinder : SerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in date file: " + typeName);
            }
        }
    }
}
