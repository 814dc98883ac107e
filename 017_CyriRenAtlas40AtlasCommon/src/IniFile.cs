/*
 * Reads and writes key/value pairs in a Windows INI file through the kernel32 profile functions;
 * AtlasSetupIni fixes the file to the setup INI under the roaming application folder. IniFile
 * makes sure the file's folder exists when it is constructed, and each later read or write opens
 * the file by name through Win32, so no handle or cache is held between calls. AtlasSetupIni also
 * supplies the section and key names used with these calls.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace CyriRen.Atlas40.AtlasCommon
{
    public abstract class IniFile
    {
        //constructor
        protected IniFile(string iniFileName)
        {
            _iniFileName = iniFileName;

            // Directory.CreateDirectory also builds any missing ancestor folders.
            string directory = Path.GetDirectoryName(iniFileName);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        //imports win32
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        //properties
        public string Filename
        {
            get => _iniFileName;
            // Changing Filename redirects later reads and writes, but does not create the new
            // file's folder.
            set => _iniFileName = value;
        }

        private string _iniFileName;
        public void IniWriteValue(string section, string key, string value)
        {
            // In Win32, a null value deletes the key and a null key deletes the whole section.
            WritePrivateProfileString(section, key, value, _iniFileName);
        }

        public string IniReadValue(string section, string key, string defaultValue = null)
        {
            // The 255-character buffer caps reads, so longer values come back truncated to 254
            // characters plus the terminator.
            var temp = new StringBuilder(255);
            // When the key or section is missing, Win32 copies defaultValue into the buffer; with
            // a null default the result is an empty string.
            GetPrivateProfileString(section, key, defaultValue, temp, 255, _iniFileName);
            return temp.ToString();
        }

        public bool IniReadBoolValue(string section, string key, bool defaultValue = false)
        {
            // The default is passed as its text ('True' or 'False'), so a missing key parses back
            // to it; a stored '1' or 'yes' fails TryParse and also yields the default.
            if (!bool.TryParse(IniReadValue(section, key, defaultValue.ToString()), out bool value))
            {
                value = defaultValue;
            }
            return value;
        }
    }

    public class AtlasSetupIni : IniFile
    {
        /// <summary>
        /// File name joined to the roaming AppData folder in the constructor.
        /// </summary>
        private static string SETUP_INI = "CyriRen.Atlas40.Setup.ini";

        #region Section give name to related Keys

        /// <summary>
        /// Key names passed as the key argument of IniReadValue and IniWriteValue.
        /// </summary>
        public static string KeyActiveConfigName = "ActiveConfigName";
        public static string KeyAddInExcel = "AddInExcel";
        public static string KeyAddInOutlook = "AddInOutlook";
        public static string KeyAddInPowerPoint = "AddInPowerPoint";
        public static string KeyAddInWord = "AddInWord";
        public static string KeyAddToStartupGroup = "AddToStartupGroup";
        public static string KeyAnalytics = "Analytics";
        public static string KeyAtlasServerName = "AtlasServerName";
        public static string KeyAtlasServerPort = "AtlasServerPort";
        public static string KeyAtlasServerWebServer = "AtlasServerWebServer";
        public static string KeyAXServerName = "AXServerName";
        public static string KeyAXServerPort = "AXServerPort";
        public static string KeyAXSystemLabelsLocation = "AXSystemLabelsLocation";
        public static string KeyClient = "Client";
        public static string KeyClientSideAuthentication = "ClientSideAuthentication";
        public static string KeyDatabaseName = "DatabaseName";
        public static string KeyDataPlatform = "DataPlatform";
        public static string KeyDataSourceNameDefault = "DataSourceNameDefault";
        public static string KeyDataServerName = "DataServerName";
        public static string KeyDBDesigner = "DBDesigner";
        public static string KeyDesignerConcurrentLicense = "DesignerConcurrentLicense";
        public static string KeyDisableSecurity = "DisableSecurity";
        public static string KeyLabelPath = "LabelPath";
        public static string KeyLanguage0 = "Language0";
        public static string KeyLanguage1 = "Language1";
        public static string KeyLicensePool = "LicensePool";
        public static string KeyLicensingServerEnabled = "LicensingServerEnabled";
        public static string KeyLicensingServerName = "LicensingServerName";
        public static string KeyLicensingServerPort = "LicensingServerPort";
        public static string KeyLocalSavedQueryFolder = "LocalSavedQueryFolder";
        public static string KeyLogPath = "LogPath";
        public static string KeyRegisterAddIns = "RegisterAddIns";
        public static string KeyRememberPassword = "RememberPassword";
        public static string KeyRememberUserName = "RememberUserName";
        public static string KeyRuntimeConcurrentLicense = "RuntimeConcurrentLicense";
        public static string KeyServer = "Server";
        public static string KeyServerLicensing = "ServerLicensing";
        public static string KeyServerLicensingPort = "ServerLicensingPort";
        public static string KeyServerServiceInstance = "ServerServiceInstance";
        public static string KeyServiceIsRunning = "ServiceIsRunning";
        public static string KeyServicePort = "ServicePort";
        public static string KeySharedConfigFolder = "SharedConfigFolder";
        public static string KeySharedSavedQueryFolder = "SharedSavedQueryFolder";
        public static string KeyShowOnStartup = "ShowOnStartup";
        public static string KeyStartOnWindows = "StartOnWindows";
        public static string KeyWebService = "WebService";

        public static string KeyUserLanguage = "UserLanguage";

        /// <summary>
        /// Section names that group the keys above.
        /// </summary>
        public static string SectionClient = "Client";
        public static string SectionServer = "Server";
        public static string SectionServerLicensing = "ServerLicensing";
        public static string SectionSetup = "Setup";
        #endregion

        /// <summary>
        /// Gives &lt;roaming app data&gt;\CyriRen\Atlas4\CyriRen.Atlas40.Setup.ini; the base
        /// constructor creates the Atlas4 folder if needed.
        /// </summary>
        public AtlasSetupIni()
            : base(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.AppData) + '\\' + SETUP_INI)
        {
        }
    }
}
