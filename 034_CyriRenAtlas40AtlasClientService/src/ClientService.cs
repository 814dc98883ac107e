/*
 * Gives static access to the client service through one shared proxy, along with the user-settings
 * file and a WCF binding helper. Client, Login and IsServerBasedLicensing create the proxy in
 * _client on first use, and every other method reuses it. For that reason LicenseExist, Activate
 * and Validate expect one of those three to have run first. Each call that takes LoginSettings
 * first splits the user name into domain and user with ExtractUserNameAndDomain. User settings are
 * read and written as XML in a single file through AtlasFile, and GetSettings falls back to
 * defaults when that file is absent.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using System;
using System.Management;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;

namespace CyriRen.Atlas40.AtlasClientServiceAppShared
{
    public static class ClientService 
    {
        const string USER_SETTINGS_FILENAME = "usersettings.xml";
        /// <summary>
        /// Shared by every caller in the process and never reset here, so once the proxy has logged
        /// on it stays in use.
        /// </summary>
        private static ClientServiceResilientProxy _client;

        /// <summary>
        /// Shorthand that throws when no logon is in place.
        /// </summary>
        public static ClientServiceResilientProxy Client()
        {
            return Client(true);
        }

        /// <summary>
        /// Returns the shared proxy and creates it on first use. With raiseException true, a proxy
        /// that is not logged on causes LoginRequiredException. With false, the same proxy is
        /// returned anyway, and the caller must check IsLoggedOn itself.
        /// </summary>
        public static ClientServiceResilientProxy Client(bool raiseException)
        {
            if (_client == null)
            {
                _client = new ClientServiceResilientProxy();
            }

            // Raise Login Required exception if the connection
            // hasn't been existed or the connection just expired
            if (_client != null && !_client.IsLoggedOn())
            {
                if (raiseException)
                {
                    throw new LoginRequiredException();
                }
            }

            return _client;
        }

        /// <summary>
        /// Logs on only when the proxy is not already logged on, so a repeated call does nothing.
        /// The Windows account running the process and the user parsed from loginSettings are sent
        /// separately, together with the active connection for these settings.
        /// </summary>
        public static void Login(LoginSettings loginSettings)
        {
            if(_client==null)
            {
                _client = new ClientServiceResilientProxy();
            }
            // WCF failures are rewrapped as ServiceConnectionException, so callers deal with one
            // type. The fault and endpoint exceptions derive from CommunicationException, so they
            // must be caught before it.
            try
            {
                if (_client != null && !_client.IsLoggedOn())
                {
                    
                        // Trying to reconnect to WCF Proxy Server.
                    ExtractUserNameAndDomain(loginSettings.Username, out string domain, out string username);
                    _client.Logon(Environment.UserName, username, domain, true,
                        Thread.CurrentThread.CurrentCulture,
                        loginSettings.Password, ClientServiceIO.GetActiveConnection(loginSettings));
                }
            }
            catch (FaultException<ServiceConnectionException> exc)
            {
                throw new ServiceConnectionException(exc);
            }
            catch (EndpointNotFoundException exc)
            {
                throw new ServiceConnectionException(exc);
            }
            catch (CommunicationException exc)
            {
                throw new ServiceConnectionException(exc.Message, exc);
            }
        }



        /// <summary>
        /// Extracts the username and domain from a userId that can be either in the form of:
        ///   <strong>Username</strong> (will assume local domain) or
        ///   <strong>Domain\Username</strong>
        /// </summary>
        /// <param name="userNameAndDomain"></param>
        /// <param name="domain"></param>
        /// <param name="username"></param>
        public static void ExtractUserNameAndDomain(string userNameAndDomain, out string domain, out string username)
        {
            if (userNameAndDomain.Contains(@"\"))
            {
                domain = userNameAndDomain.Split('\\')[0];
                username = userNameAndDomain.Split('\\')[1];
            }
            else
            {
                domain = Environment.UserDomainName;
                username = userNameAndDomain;
            }
        }


        /// <summary>
        /// Returns false while no proxy exists and does not create one, unlike Client.
        /// </summary>
        public static bool IsLoggedIn()
        {
            bool result = false;

            if (_client!=null)
            {
                result = _client.IsLoggedOn();
            }

            return result;
        }

        /// <summary>
        /// Returns true if the license provider is using for server / client, meaning that we always need to hit
        /// the license server for validation.
        /// This method does not require the underlying service client to be logged in.
        /// </summary>
        /// <param name="loginSettings">Parameters
        ///   <var>userName</var> - User id can be in the form of Username (will use local domain) or Domain\Username
        /// </param>
        /// <returns></returns>
        public static bool IsServerBasedLicensing(LoginSettings loginSettings)
        {
            // Unlike the other licence calls, this one creates the proxy itself, so it can run
            // before any logon.
            if (_client == null)
            {
                _client = new ClientServiceResilientProxy();
            }

            ExtractUserNameAndDomain(loginSettings.Username, out string domain, out string username);
            
            return _client.IsServerBasedLicensing(ConnectionNameDefault(loginSettings), username, domain, loginSettings.Password);
        }

        public static bool LicenseExist(LoginSettings loginSettings)
        {
            ExtractUserNameAndDomain(loginSettings.Username, out string domain, out string username);
            // Uses _client without creating it, so an earlier call must have set it up.
            return _client.LicenseExist(ConnectionNameDefault(loginSettings), AtlasCommon.LicensingUtilities.MachineInfo.GetUserName(), username, domain, loginSettings.Password);
        }

        public static string Activate(License licenseDetails, LoginSettings loginSettings, ConcurrentLicenseType concurrentLicenseType)
        {
            
            ExtractUserNameAndDomain(loginSettings.Username, out string domain, out string username);
            
            // Unlike LicenseExist and Validate, this call passes no connection name.
            return _client.ActivateLicense(licenseDetails, AtlasCommon.LicensingUtilities.MachineInfo.GetUserName(), username, domain, loginSettings.Password, concurrentLicenseType);
        }

        public static string Validate(License licenseDetails, LoginSettings loginSettings)
        {
            ExtractUserNameAndDomain(loginSettings.Username, out string domain, out string username);
            
            return _client.ValidateLicense(ConnectionNameDefault(loginSettings), licenseDetails, AtlasCommon.LicensingUtilities.MachineInfo.GetUserName(), username, domain, loginSettings.Password);
        }

        /// <summary>
        /// The connection the licence calls go through: the first of the active configuration, the
        /// one the client service takes by default.
        /// </summary>
        private static string ConnectionNameDefault(LoginSettings loginSettings)
        {
            // Takes index 0 of the active configuration's connections, so that configuration needs
            // at least one connection.
            return ClientServiceIO.GetActiveConnection(loginSettings).DataConnections[0].ConnectionName;
        }

        public static QueryResult SupportedTables()
        {
            return null;
        }

        public static void SaveSettings(AtlasUserSettings settings)
        {
            // An existing file is opened with Truncate so that bytes from a longer earlier file
            // cannot trail the new XML. Truncate fails on a missing file, so creation goes through
            // the OpenOrCreate branch instead.
            if (AtlasFile.FileExists(USER_SETTINGS_FILENAME))
            {
                using (Stream fStream = AtlasFile.OpenStream(USER_SETTINGS_FILENAME, FileMode.Truncate, FileAccess.Write))
                {
                    XmlDocument xmlDocument = settings.Serialize();
                    xmlDocument.Save(fStream);
                    fStream.Close();
                }
            }
            else
            {
                using (Stream fStream = AtlasFile.OpenStream(USER_SETTINGS_FILENAME, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    XmlDocument xmlDocument = settings.Serialize();
                    xmlDocument.Save(fStream);
                    fStream.Close();
                }
            }
        }

        public static AtlasUserSettings GetSettings()
        {

            AtlasUserSettings settings = null;
             // A missing file gives fresh default settings, which are not written to disk until
             // SaveSettings is called.
             if (AtlasFile.FileExists(USER_SETTINGS_FILENAME))
             {
                 using(Stream fStream = AtlasFile.OpenStream(USER_SETTINGS_FILENAME,FileMode.Open, FileAccess.ReadWrite))
                 {
                     settings = AtlasUserSettingsLoader.Load(fStream);
                     fStream.Close();
                 }
             }
             else
             {
                settings = new AtlasUserSettings();
             }

            return settings;
        }


        /// <summary>
        /// This method indicates if the settings file has been written
        /// </summary>
        /// <returns></returns>
        public static bool AtlasUserSettingsExist()
        {
            return AtlasFile.FileExists(USER_SETTINGS_FILENAME);
        }

        /// <summary>
        /// This method returns the application folder
        /// </summary>
        /// <returns></returns>
        public static string CurrentPath()
        {
            // Cuts the assembly path at its last backslash, so 'C:\App\client.dll' gives 'C:\App'
            // with no trailing separator.
            return System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(0, System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'));
        }


        /// <summary>
        /// this method defines the connection settings implemented for
        /// the client side, and the current number of connection sessions
        /// </summary>
        /// <returns></returns>
        public static NetNamedPipeBinding NamedPipeBinding(AtlasConnectionSettings connectionSettings)
        {
            // Timeouts, buffer sizes and the maximum message size come from connectionSettings.
            // The transfer mode, the transaction options and the limit of 10 connections are fixed
            // here.
            NetNamedPipeBinding netNamedPipeBinding = new NetNamedPipeBinding
            {
                CloseTimeout = connectionSettings.CloseTimeout,
                OpenTimeout = connectionSettings.OpenTimeout,
                ReceiveTimeout = connectionSettings.ReceiveTimeout,
                SendTimeout = connectionSettings.SendTimeout,
                TransactionFlow = false,
                TransferMode = TransferMode.Buffered,
                TransactionProtocol = TransactionProtocol.OleTransactions,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = connectionSettings.MaxBufferPoolSize,
                MaxBufferSize = connectionSettings.MaxBufferSize,
                MaxConnections = 10,
                MaxReceivedMessageSize = connectionSettings.MaxReceivedMessageSize
            };

            // The reader quota limits are copied one by one from connectionSettings onto the
            // binding's ReaderQuotas, and WCF rejects a message that exceeds any of them.
            netNamedPipeBinding.ReaderQuotas.MaxDepth = connectionSettings.ReaderQuotasMaxDepth;
            netNamedPipeBinding.ReaderQuotas.MaxStringContentLength = connectionSettings.ReaderQuotasMaxStringContentLength;
            netNamedPipeBinding.ReaderQuotas.MaxArrayLength = connectionSettings.ReaderQuotasMaxArrayLength;
            netNamedPipeBinding.ReaderQuotas.MaxBytesPerRead = connectionSettings.ReaderQuotasMaxBytesPerRead;
            netNamedPipeBinding.ReaderQuotas.MaxNameTableCharCount = connectionSettings.ReaderQuotasMaxNameTableCharCount;
          
             return netNamedPipeBinding;
        }
    }
}
