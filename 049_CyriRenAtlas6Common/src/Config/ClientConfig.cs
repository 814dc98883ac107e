/*
 * Per-user client settings stored at the AppData location, including remembered credentials for
 * each service. Save blanks the fields the user chose not to remember and encrypts passwords with
 * DPAPI and a fixed entropy string. It then writes the file and restores every in-memory value in
 * a finally block, so the live object keeps its plaintext. Load reverses this: it decrypts the
 * global, per-service and cloud-storage passwords, falls back to an empty string when decryption
 * fails, and makes sure a cloud-storage credential exists. The Populate methods then fill gaps in
 * each per-service credential from the global ServicesLogonDetails values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common.Config
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class ClientConfig
    {
        bool _showOnStartup = true;
        
        string _userLanguage = "en-us";
        string _privateSavedQueriesPath = AtlasFile.GetPath(AtlasFile.AtlasIOLocation.AppData);
        private ServicesLogonDetails _serviceLogonDetails;

        /// <summary>
        /// Every encrypt and decrypt call here passes this entropy. If it changes, previously saved
        /// passwords no longer decrypt, and Load logs them and blanks them.
        /// </summary>
        private const string STR_DPAPI_ENTROPY = "F53880248EF54e66";
        
        // General
        [DataMember]
        public bool RememberUserName { get; set; }
        [DataMember]
        public bool RememberPassword { get; set; }

        [DataMember]
        public bool AutoLogin { get; set; }

        [DataMember]
        public string MachineUserName { get; set; }

        // AddIn loading policy
        [DataMember]
        public bool AddInExcel { get; set; }

        [DataMember]
        public bool AddInOutlook { get; set; }
        
        [DataMember]
        public bool AddInPowerPoint { get; set; }

        [DataMember]
        public bool AddInWord { get; set; }

        [DataMember]
        public string UserLanguage
        {
            get { return _userLanguage; }
            set { _userLanguage = value; }
        }
        [DataMember]
        public ServicesLogonDetails ServiceLogonDetails
        {
            // Creates an empty ServicesLogonDetails on first read, so this getter never returns
            // null, even after the setter assigned null.
            get { return _serviceLogonDetails ?? (_serviceLogonDetails = new ServicesLogonDetails()); }
            set { _serviceLogonDetails = value; }
        }

        [DataMember]
        public bool StartSchedulerOnLogin { get; set; }

        [DataMember]
        public bool IsStartSchedulerMinimized { get; set; }

        [DataMember]
        public string PrivateSavedQueriesPath
        {
            get { return _privateSavedQueriesPath; }
            set { _privateSavedQueriesPath = value; }
        }

        [DataMember]
        public string SharedSavedQueriesPath { get; set; }

        public void Save()
        {
            // The backups are taken before anything is blanked or encrypted, so the finally block
            // can return the object to the state the caller left it in.
            var userNameBak = ServiceLogonDetails.UserName;
            var passwordBak = ServiceLogonDetails.Password;
            var passwordDictionaryBak = new Dictionary<Guid, string>();
            var userNameDictionaryBak = new Dictionary<Guid, string>();
            var domainDictionaryBak = new Dictionary<Guid, string>();
            var cloudPasswordDictionaryBak = new Dictionary<Guid, string>();
            
            // The global user name is written only when RememberUserName is set; otherwise the
            // file holds an empty string.
            ServiceLogonDetails.UserName = !RememberUserName ? "" : ServiceLogonDetails.UserName;
            // Null or empty passwords are left untouched. A non-empty password becomes ciphertext,
            // or an empty string when RememberPassword is off.
            if (false == string.IsNullOrEmpty(ServiceLogonDetails.Password))
            {
                ServiceLogonDetails.Password = !RememberPassword ? "" : DPAPI.Encrypt(DPAPI.KeyType.UserKey, ServiceLogonDetails.Password, STR_DPAPI_ENTROPY);
            }

            foreach (var logonCredential in ServiceLogonDetails.LogonCredentialsDictionary.Values)
            {
                // The restore loop looks these backups up by dictionary key, so each credential's
                // ServiceId must equal its key in LogonCredentialsDictionary.
                passwordDictionaryBak.Add(logonCredential.ServiceId, logonCredential.Password);
                userNameDictionaryBak.Add(logonCredential.ServiceId, logonCredential.UserName);
                domainDictionaryBak.Add(logonCredential.ServiceId, logonCredential.Domain);
                // A credential's user name and domain are blanked when not remembered, and the
                // restore below brings them back.
                logonCredential.UserName = !logonCredential.RememberUserName ? "" : logonCredential.UserName;
                logonCredential.Domain = !logonCredential.RememberUserName ? "" : logonCredential.Domain;
                
                if (false == string.IsNullOrEmpty(logonCredential.Password))
                {
                    logonCredential.Password = !logonCredential.RememberPassword ? "" : DPAPI.Encrypt(DPAPI.KeyType.UserKey, logonCredential.Password, STR_DPAPI_ENTROPY);
                }
            }

            // A non-empty cloud-storage password is always encrypted; unlike per-service
            // credentials, no Remember flag is checked.
            foreach (var serviceIdAndCredential in ServiceLogonDetails.CloudStorageCredentialsDictionary)
            {
                cloudPasswordDictionaryBak.Add(serviceIdAndCredential.Key, serviceIdAndCredential.Value.Password);
                if (false == string.IsNullOrEmpty(serviceIdAndCredential.Value.Password))
                {
                    serviceIdAndCredential.Value.Password = DPAPI.Encrypt(DPAPI.KeyType.UserKey, serviceIdAndCredential.Value.Password, STR_DPAPI_ENTROPY);
                }
            }

            // The finally block runs even when the write throws, so a failed save still leaves
            // plaintext values in memory.
            try
            {
                AtlasFile.Save(this, AtlasFile.AtlasIOLocation.AppData);
            }
            finally
            {
                ServiceLogonDetails.Password = passwordBak;
                ServiceLogonDetails.UserName = userNameBak;
                foreach (var serviceIdAndPassword in ServiceLogonDetails.LogonCredentialsDictionary)
                {
                    // For example, a credential with RememberPassword off had its password blanked
                    // for the file; this line restores the original plaintext from the backup.
                    serviceIdAndPassword.Value.Password = passwordDictionaryBak[serviceIdAndPassword.Key];
                    serviceIdAndPassword.Value.UserName = userNameDictionaryBak[serviceIdAndPassword.Key];
                    serviceIdAndPassword.Value.Domain = domainDictionaryBak[serviceIdAndPassword.Key];
                }
                foreach (var serviceIdAndCredential in ServiceLogonDetails.CloudStorageCredentialsDictionary)
                {
                    serviceIdAndCredential.Value.Password = cloudPasswordDictionaryBak[serviceIdAndCredential.Key];
                }
            }
        }

        public static ClientConfig Load()
        {
            // After deserializing, the steps run in order: the global password, the per-service
            // passwords, the cloud-storage reset, then the cloud-storage passwords.
            var clientConfig = AtlasFile.Load<ClientConfig>(AtlasFile.AtlasIOLocation.AppData);
            // A decryption failure is logged and turned into an empty string, so the caller sees a
            // blank password instead of an exception. The out entropy is discarded.
            Func<string, string> decryptPassword = cipherPasserword =>
            {
                try
                {
                    string entropy;
                    return DPAPI.Decrypt(cipherPasserword, STR_DPAPI_ENTROPY, out entropy);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to decrypt password: " + ex.Message, ex, EventLogEntryType.Error);
                    return string.Empty;
                }
            };

            if (clientConfig.ServiceLogonDetails == null)
            {
                clientConfig.ServiceLogonDetails = new ServicesLogonDetails();
            }

            try
            {
                if (false == string.IsNullOrEmpty(clientConfig.ServiceLogonDetails.Password))
                {
                    clientConfig.ServiceLogonDetails.Password = decryptPassword(clientConfig.ServiceLogonDetails.Password);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to decrypt password: " + ex.Message, ex, EventLogEntryType.Error);
                clientConfig.ServiceLogonDetails.Password = string.Empty;
            }

            foreach (var logonCredential in clientConfig.ServiceLogonDetails.LogonCredentialsDictionary.Values)
            {
                try
                {
                    if (false == string.IsNullOrEmpty(logonCredential.Password))
                    {
                        logonCredential.Password = decryptPassword(logonCredential.Password);
                    }    
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to decrypt password: " + ex.Message, ex, EventLogEntryType.Error);
                    clientConfig.ServiceLogonDetails.Password = string.Empty;
                    logonCredential.Password = string.Empty;
                }
            }

            // Builds a blank credential with a new random ServiceId, so the new entry's key
            // differs from every key loaded from the file.
            Func<DataPlatform, LogonCredential> newLogonCredentialNotSavedWith = dataPlatform => new LogonCredential
            {
                ServiceDataPlatform = dataPlatform,
                ServiceId = Guid.NewGuid()
            };
            
            // For example, a file that holds two cloud-storage entries ends up with one: both are
            // cleared here, and the Count check below adds a single new XOrgCloudServices
            // credential with no password.
            if (clientConfig.ServiceLogonDetails.CloudStorageCredentialsDictionary.Count == 2)
            {
                // previous version of Atlas have AXr3 and CRM sharing the same GUID, this is to clear up the confusion
                clientConfig.ServiceLogonDetails.CloudStorageCredentialsDictionary.Clear();
            }

            // An empty dictionary has nothing to decrypt, so only the new credential is added;
            // otherwise each stored password is decrypted in place.
            if (clientConfig.ServiceLogonDetails.CloudStorageCredentialsDictionary.Count == 0)
            {
                var logonCredential = newLogonCredentialNotSavedWith(DataPlatform.XOrgCloudServices);
                clientConfig.ServiceLogonDetails.CloudStorageCredentialsDictionary.Add(logonCredential.ServiceId, logonCredential);
            }
            else
            {
                foreach (var logonCredential in clientConfig.ServiceLogonDetails.CloudStorageCredentialsDictionary.Values)
                {
                    try
                    {
                        if (false == string.IsNullOrEmpty(logonCredential.Password))
                        {
                            logonCredential.Password = decryptPassword(logonCredential.Password);
                        }
                    }
                    catch (Exception ex)
                    {
                        AtlasEventLog.Write(string.Format("Failed to decrypt {0} password: {1}", logonCredential.ServiceDataPlatform, ex.Message), ex, EventLogEntryType.Error);
                        logonCredential.Password = string.Empty;
                    }
                }
            }

            return clientConfig;
        }

        /// <summary>
        /// Returns null instead of throwing when no entry exists for serviceId.
        /// </summary>
        public LogonCredential FindLogonCredential(Guid serviceId)
        {
            LogonCredential logonCredential = null;
            if (ServiceLogonDetails != null && ServiceLogonDetails.LogonCredentialsDictionary != null)
            {
                if (ServiceLogonDetails.LogonCredentialsDictionary.ContainsKey(serviceId))
                {
                    logonCredential = ServiceLogonDetails.LogonCredentialsDictionary[serviceId];
                }
            }

            return logonCredential;
        }

        public void PopulateDefaultMachineCredential()
        {
            // Only empty or null machine fields are filled from the global ServicesLogonDetails;
            // values already set on a credential are kept.
            foreach (var logonCredential in ServiceLogonDetails.LogonCredentialsDictionary.Values)
            {
                if (string.IsNullOrEmpty(logonCredential.MachineUserDomainName))
                {
                    logonCredential.MachineUserDomainName = ServiceLogonDetails.MachineUserDomainName;
                }

                if (string.IsNullOrEmpty(logonCredential.MachineUserName))
                {
                    logonCredential.MachineUserName = ServiceLogonDetails.MachineUserName;
                }

                if (string.IsNullOrEmpty(logonCredential.DeviceName))
                {
                    logonCredential.DeviceName = ServiceLogonDetails.DeviceName;
                }
            }
        }

        /// <summary>
        /// Only credentials with RequireAuth set are filled, and each field only when it is empty.
        /// The values come from the global user name without its domain, the global domain and the
        /// global password. Called after Load, this copies the decrypted global password.
        /// </summary>
        public void PopulateDefaultLoginCredential()
        {
            foreach (var logonCredential in ServiceLogonDetails.LogonCredentialsDictionary.Values)
            {
                //if no Username then populate with the Global Username
                if (string.IsNullOrEmpty(logonCredential.UserName) && logonCredential.RequireAuth)
                {
                    logonCredential.UserName = ServiceLogonDetails.UserNameWithoutDomain;
                }

                if (string.IsNullOrEmpty(logonCredential.Domain) && logonCredential.RequireAuth)
                {
                    logonCredential.Domain = ServiceLogonDetails.Domain;
                }

                //if no Password then populate with the Global Password
                if (string.IsNullOrEmpty(logonCredential.Password) && logonCredential.RequireAuth)
                {
                    logonCredential.Password = ServiceLogonDetails.Password;
                }
            }
        }
    }
}
