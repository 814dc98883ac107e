/*
 * Manages the client's connection configurations, which come from three places. The first is a
 * local index file under ClientConfig that holds an XML-serialized AtlasUserConfigurations list.
 * The second is optional shared *.AtlasConfig files in the directory named by the user settings'
 * SharedConfigFilePath, and the third is the active configuration name kept in LoginSettings.
 * Reading the local list seeds it with a default localhost entry whenever the index file is
 * missing or holds an empty list, and writes that seed back to disk. GetConnectionSettings starts
 * from client settings found in the shared directory, or their defaults, and overwrites server,
 * port and web-service flag from the active configuration. The active configuration is matched by
 * title, shared lists before local, and when nothing matches, the first local (else shared) entry
 * is chosen and its title saved to LoginSettings.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.Runtime.Serialization.Formatters.Binary;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    public static class ClientServiceIO
    {
        /// <summary>
        /// The index path comes from the two constants at the end of the class: formatting
        /// "{0}\{1}.{2}" with "ClientConfig", "Index" and "AtlasConfig" gives
        /// ClientConfig\Index.AtlasConfig, which is handed to AtlasFileStream.
        /// </summary>
        public static bool IsIndexFileExist()
        {
            return AtlasFileStream.FileExists(string.Format(P0_SLASH_P1_DOT_P2, CLIENTCONFIG, "Index", "AtlasConfig"));
        }

        /// <summary>
        /// Deletes without checking first; DeleteAll does the same deletion but only after
        /// IsIndexFileExist returns true.
        /// </summary>
        public static void IndexFileDelete()
        {
            AtlasFileStream.Delete(string.Format(P0_SLASH_P1_DOT_P2, CLIENTCONFIG, "Index", "AtlasConfig"));
        }

        /// <summary>
        /// Returns the old config
        /// </summary>
        /// <returns></returns>		
        public static AtlasUserConfig GetLocalApplicationSetting()
        {
            // Builds the default entry used to seed a missing or empty local list: fixed title,
            // localhost on port 9006, web service off, logging off, with only the two paths copied
            // from the current user settings.
            AtlasUserConfig config = new AtlasUserConfig();

            config.Title = "Original Installation";
            config.ServerName = "localhost";
            config.PortNumber = "9006";
            config.WebService = false;
            config.LoggingEnabled = false;
            config.LogPath = string.Empty;

            AtlasUserSettings settings = ClientService.GetSettings();
            config.LocalCustomPath = settings.GeneralSettings.LocalCustomPath;
            config.SharedPath = settings.GeneralSettings.SharedPath;

            return config;
        }

        /// <summary>
        /// Always reads the list back from the index file, even straight after seeding it, so the
        /// caller gets what deserialization produced rather than the seeded instance.
        /// </summary>
        public static AtlasUserConfigurations GetLocalConnectionSettings()
        {
            AtlasUserConfigurations configs = new AtlasUserConfigurations();

            // With no index file yet, a one-entry list is written first so the read below has a
            // file to open.
            if (IsIndexFileExist() == false)
            {
                AtlasUserConfig config = GetLocalApplicationSetting();
                configs.AtlasUserConfigs.Add(config);
                Save(configs, null);
            }

            string indexFileName = string.Format(P0_SLASH_P1_DOT_P2, CLIENTCONFIG, "Index", "AtlasConfig");

            try
            {
                using (AtlasFileStream atlasFileStream = AtlasFileStream.OpenStream(indexFileName, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(AtlasUserConfigurations));

                    configs = (AtlasUserConfigurations)serializer.Deserialize(atlasFileStream);

                    atlasFileStream.Close();
                }
            }
            catch (Exception ex)
            {
                // Any open or deserialization failure is wrapped with the file name and rethrown;
                // nothing is rewritten, so the same file keeps failing until it is replaced or
                // removed with IndexFileDelete or DeleteAll.
                throw new Exception(string.Format("Invalid connection config file '{0}'", indexFileName), ex);
            }

            // A file that parses to an empty list is treated like a missing one: a default entry
            // is added and saved, and the returned object already contains it.
            if (configs.AtlasUserConfigs.Count == 0)
            {
                AtlasUserConfig config = GetLocalApplicationSetting();
                configs.AtlasUserConfigs.Add(config);
                Save(configs, null);
            }

            return configs;
        }

        /// <summary>
        /// An empty list writes nothing at all, so it can never overwrite an existing index or
        /// export file. A null path means the local index file; any other value is used by
        /// XmlDocument.Save as a file name.
        /// </summary>
        public static void Save(AtlasUserConfigurations entries, string path)
        {
            if (entries.AtlasUserConfigs.Count >= 1)
            {
                foreach (AtlasUserConfig config in entries.AtlasUserConfigs)
                {
                    // Logging without a log path is switched off on the caller's own entries, so
                    // the in-memory objects change as well as the file.
                    if (config.LoggingEnabled && string.IsNullOrEmpty(config.LogPath))
                    {
                        config.LoggingEnabled = false;
                    }
                }

                string indexFileName = string.Format(P0_SLASH_P1_DOT_P2, CLIENTCONFIG, "Index", "AtlasConfig");

                if (path == null)
                {
                    // FileMode.Truncate requires the file to exist, hence this check; a new file
                    // is created through the OpenOrCreate branch instead.
                    if (!AtlasFileStream.FileExists(indexFileName))
                    {
                        using (AtlasFileStream atlasFileStream = AtlasFileStream.OpenStream(indexFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                        {
                            XmlDocument doc = entries.Serialize();
                            doc.Save(atlasFileStream);
                            atlasFileStream.Close();
                        }
                    }
                    else
                    {
                        using (AtlasFileStream atlasFileStream = AtlasFileStream.OpenStream(indexFileName, FileMode.Truncate, FileAccess.ReadWrite))
                        {
                            XmlDocument doc = entries.Serialize();
                            doc.Save(atlasFileStream);
                            atlasFileStream.Close();
                        }
                    }
                }
                else
                {
                    XmlDocument doc = entries.Serialize();
                    doc.Save(path);
                }
            }
        }

        /// <summary>
        /// Wraps one entry in a new list so the file has the same shape that ImportConfig and
        /// GetSharedConnectionSettings read. Any exception becomes false; a null entry, for
        /// example, throws on the logging check in Save and also returns false.
        /// </summary>
        public static bool ExportConfig(AtlasUserConfig entry, string path)
        {
            bool success = false;
            try
            {
                AtlasUserConfigurations entries = new AtlasUserConfigurations();
                entries.AtlasUserConfigs.Add(entry);

                Save(entries, path);
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Three outcomes: a path that does not exist gives an empty list (not null), a file that
        /// fails to deserialize gives null, and a readable file gives its list.
        /// </summary>
        public static AtlasUserConfigurations ImportConfig(string path)
        {
            AtlasUserConfigurations configs = new AtlasUserConfigurations();
            XmlTextReader textReader = null;
            XmlSerializer serializer = null;

            if (File.Exists(path))
            {
                try
                {
                    textReader = new XmlTextReader(path);
                    // With XmlResolver set to null, external DTDs and entities referenced by the
                    // file are not fetched while reading.
                    textReader.XmlResolver = null;
                    serializer = new XmlSerializer(typeof(AtlasUserConfigurations));
                    configs = (AtlasUserConfigurations)serializer.Deserialize(textReader);
                }
                catch (Exception)
                {
                    configs = null;
                }
                finally
                {
                    if (textReader != null)
                    {
                        textReader.Close();
                    }
                }
            }

            return configs;
        }

        /// <summary>
        /// Attempts to return a set of connection configurations on the shared drive
        /// </summary>
        /// <returns></returns>
        public static AtlasUserConfigurations GetSharedConnectionSettings()
        {
            // Stays null when the shared path is unset, the directory is missing, no *.AtlasConfig
            // file exists, every file fails to import, or anything throws.
            AtlasUserConfigurations configs = null;
            try
            {
                AtlasUserSettings userSettings = ClientService.GetSettings();
                if (userSettings != null)
                {
                    string sharedPath = userSettings.SharedConfigFilePath;
                    if (string.IsNullOrEmpty(sharedPath) == false)
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(sharedPath);
                        if (directoryInfo.Exists)
                        {
                            // Files are tried in the order GetFiles returns them and the first
                            // non-null import wins; a file holding an empty list is still non-null
                            // and ends the search.
                            FileInfo[] connectFiles = directoryInfo.GetFiles("*.AtlasConfig");
                            if (connectFiles.Length > 0)
                            {
                                foreach (FileInfo connectFile in connectFiles)
                                {
                                    if (connectFile.Exists)
                                    {
                                        configs = ImportConfig(connectFile.FullName);
                                        if (configs != null)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers see null just as when no shared file
                // exists.
                AtlasEventLog.Write("Failed to GetSharedConnectionSettings()", ex);
            }

            return configs;
        }

        public static void DeleteAll()
        {
            // Deletes only when the file exists.
            if (IsIndexFileExist() == true)
            {
                AtlasFileStream.Delete(string.Format(P0_SLASH_P1_DOT_P2, CLIENTCONFIG, "Index", "AtlasConfig"));
            }
        }

        /// <summary>
        /// Gets an [hopefully] active connection settings
        /// </summary>
        /// <returns></returns>
        public static AtlasConnectionSettings GetConnectionSettings()
        {
            // Only server name, web-service flag and port come from the active configuration;
            // every other value on the returned object comes from a shared *.AtlasClientSettings
            // file or AtlasClientSettings defaults.
            AtlasConnectionSettings connectionSettings = GetServiceConnectionSettings();

            AtlasUserConfig activeConnection = GetActiveConnection();
            if (activeConnection != null)
            {
                connectionSettings.ServerName = activeConnection.ServerName;
                connectionSettings.IsWebService = activeConnection.WebService;
                connectionSettings.Port = activeConnection.PortNumber;

                return connectionSettings;
            }

            throw new Exception("No configuration found");
        }

        public static AtlasConnectionSettings GetServiceConnectionSettings()
        {
            AtlasUserSettings settings = ClientService.GetSettings();
            // LoadClientSettings never returns null, because it falls back to a new
            // AtlasClientSettings.
            AtlasClientSettings clientSettings = LoadClientSettings(settings.SharedConfigFilePath);
            AtlasConnectionSettings connectionSettings = clientSettings.ConnectionSettings;
            return connectionSettings;
        }

        /// <summary>
        /// Title check ignoring case, shared list first and local list second. Reading the local
        /// list may create or seed the index file as a side effect. The title must be non-null
        /// whenever an entry with a title is compared against it.
        /// </summary>
        public static bool ConnectionConfigExist(string title)
        {
            AtlasUserConfig clientConfig = null;
            AtlasUserConfigurations sharedConfigurations = GetSharedConnectionSettings();
            if (sharedConfigurations != null)
            {
                // Entries without a title are skipped and the first match ignoring case is taken,
                // as in the filtered lookup in SelectActiveConnectionConfig.
                clientConfig = sharedConfigurations.AtlasUserConfigs.Where(c => (c != null) && string.IsNullOrEmpty(c.Title) == false && c.Title.ToLower().Equals(title.ToLower())).FirstOrDefault();
            }

            if (clientConfig == null)
            {
                clientConfig = GetLocalConnectionSettings().AtlasUserConfigs.Where(c => (c != null) && string.IsNullOrEmpty(c.Title) == false && c.Title.ToLower().Equals(title.ToLower())).FirstOrDefault();
            }

            if (clientConfig == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The local list is read before the shared one, so the index file is created or seeded
        /// even when a shared configuration is the one selected.
        /// </summary>
        public static AtlasUserConfig GetActiveConnection()
        {
            LoginSettings loginSettings = LoginSettings.Load();
            AtlasUserConfigurations localConfigs = GetLocalConnectionSettings();
            AtlasUserConfigurations sharedConfigs = GetSharedConnectionSettings();

            return SelectActiveConnectionConfig(loginSettings, sharedConfigs, localConfigs);
        }

        /// <summary>
        /// The first *.AtlasClientSettings file whose Load returns non-null wins. An exception
        /// while opening or loading any file leaves the try block, so later files are not tried and
        /// the defaults are used.
        /// </summary>
        private static AtlasClientSettings LoadClientSettings(string searchPath)
        {
            AtlasClientSettings clientSettings = null;
            try
            {
                if (string.IsNullOrEmpty(searchPath) == false)
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(searchPath);
                    if (directoryInfo.Exists)
                    {
                        FileInfo[] settingsFiles = directoryInfo.GetFiles("*.AtlasClientSettings");
                        if (settingsFiles.Length > 0)
                        {
                            foreach (FileInfo settingsFile in settingsFiles)
                            {
                                if (settingsFile.Exists)
                                {
                                    using (FileStream stream = settingsFile.OpenRead())
                                    {
                                        clientSettings = AtlasClientSettings.Load(stream);
                                    }
                                    if (clientSettings != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // don't care, the local settings is a wild card
                AtlasEventLog.Write("Failed to load client settings", e);
            }

            if (clientSettings == null)
            {
                // either no path provided, no file search, or some error occurred
                clientSettings = new AtlasClientSettings();
            }

            return clientSettings;
        }

        /// <summary>
        /// Example: a stored name "Office" picks a shared entry titled "OFFICE" over a local
        /// "office". When the stored name is empty or matches nothing, the first local entry, else
        /// the first shared one, becomes active and its title is saved, so later calls find it by
        /// name.
        /// </summary>
        private static AtlasUserConfig SelectActiveConnectionConfig(LoginSettings loginSettings,
                                                                    AtlasUserConfigurations sharedConfigs,
                                                                    AtlasUserConfigurations localConfigs)
        {
            AtlasUserConfig activeConfig = null;
            bool selectNewConfig = false;
            {
                string activeConfigName = loginSettings.ActiveConfigName;
                
                if (string.IsNullOrEmpty(activeConfigName))
                {
                    selectNewConfig = true;
                }
                else
                {
                    // Lowered once here and compared with each Title.ToLower(), which makes the
                    // match ignore case.
                    activeConfigName = activeConfigName.ToLower();

                    // sharedConfigs is null whenever GetSharedConnectionSettings found nothing
                    // usable; localConfigs is used below without a null check.
                    if (sharedConfigs != null)
                    {
                        activeConfig = sharedConfigs.AtlasUserConfigs
                                                           .Where
                                                           (
                                                               config => (config != null) &&
                                                                           string.IsNullOrEmpty(config.Title) == false &&
                                                                           config.Title.ToLower().Equals(activeConfigName)
                                                           )
                                                           .FirstOrDefault();
                    }

                    if (activeConfig == null)
                    {
                        // not there check the local config
                        activeConfig = localConfigs.AtlasUserConfigs
                                                           .Where
                                                           (
                                                               config => (config != null) &&
                                                                           string.IsNullOrEmpty(config.Title) == false &&
                                                                           config.Title.ToLower().Equals(activeConfigName)
                                                           )
                                                           .FirstOrDefault();
                    }

                    if (activeConfig == null)
                    {
                        // hmmm, no config, so reselect one
                        selectNewConfig = true;
                    }
                }
            }

            if (selectNewConfig == true)
            {
                // see if there is one in the local space first, and then the shared space

                if (localConfigs.AtlasUserConfigs.Count > 0)
                {
                    activeConfig = localConfigs.AtlasUserConfigs.FirstOrDefault();
                    loginSettings.ActiveConfigName = activeConfig.Title;
                    loginSettings.Save();
                }
                else if ((sharedConfigs != null) && (sharedConfigs.AtlasUserConfigs.Count > 0))
                {
                    activeConfig = sharedConfigs.AtlasUserConfigs.FirstOrDefault();
                    loginSettings.ActiveConfigName = activeConfig.Title;
                    loginSettings.Save();
                }
                else
                {
                    // GetActiveConnection passes a local list that GetLocalConnectionSettings has
                    // topped up to at least one entry, so through that path the local branch above
                    // is taken instead.
                    throw new System.Exception("No connection configuration to use.");
                }
            }

            return activeConfig;
        }

        /// <summary>
        /// Stores the name as given without checking that it exists; SelectActiveConnectionConfig
        /// falls back to the first entry later if it matches nothing.
        /// </summary>
        public static void SetActiveConnection(string activeConfiguration)
        {
            LoginSettings loginSettings = LoginSettings.Load();
            loginSettings.ActiveConfigName = activeConfiguration;
            loginSettings.Save();
        }

        /// <summary>
        /// Together with the format below, these build every index file path in this class.
        /// </summary>
        public const string CLIENTCONFIG = "ClientConfig";
        public const string P0_SLASH_P1_DOT_P2 = @"{0}\{1}.{2}";
    }

    /// <summary>
    /// Root object for the local index file and for shared or exported .AtlasConfig files, written
    /// and read with XmlSerializer, so its public property names make up the file format.
    /// </summary>
    [Serializable]
    public class AtlasUserConfigurations
    {
        private SerializableList<AtlasUserConfig> _AtlasUserConfigs;
        public SerializableList<AtlasUserConfig> AtlasUserConfigs
        {
            get { return _AtlasUserConfigs; }
            set { _AtlasUserConfigs = value; }
        }

        /// <summary>
        /// Starting with an empty list lets Save and the lookups read Count and enumerate without a
        /// null check on a new instance.
        /// </summary>
        public AtlasUserConfigurations()
        {
            _AtlasUserConfigs = new SerializableList<AtlasUserConfig>();
        }

        /// <summary>
        /// Serializes into a string and then loads that text into an XmlDocument, so Save can write
        /// the same document to a stream or to a path. Writers are closed in finally, and
        /// exceptions reach the caller.
        /// </summary>
        public XmlDocument Serialize()
        {
            XmlDocument doc = null;
            XmlSerializer serializer = null;
            StringWriter writer = null;
            XmlWriter xw = null;
            try
            {
                doc = new XmlDocument();
                serializer = new XmlSerializer(typeof(AtlasUserConfigurations));
                writer = new StringWriter();
                xw = new XmlTextWriter(writer);

                serializer.Serialize(xw, this);
                doc.LoadXml(writer.ToString());
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }

                if (xw != null)
                {
                    xw.Close();
                }
            }
            return doc;
        }
    }

    /// <summary>
    /// One connection entry; Title is the key matched ignoring case when choosing the active
    /// configuration, and PortNumber is a string copied unchanged into the connection settings'
    /// Port.
    /// </summary>
    public class AtlasUserConfig
    {
        public AtlasUserConfig()
        {
        }
        #region Public Properties

        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        private string _serverName;
        public string ServerName
        {
            get
            {
                return _serverName;
            }
            set
            {
                _serverName = value;
            }
        }

        private string _portNumber;
        public string PortNumber
        {
            get
            {
                return _portNumber;
            }
            set
            {
                _portNumber = value;
            }
        }

        private bool _loggingEnabled;
        public bool LoggingEnabled
        {
            get
            {
                return _loggingEnabled;
            }
            set
            {
                _loggingEnabled = value;
            }
        }

        private string _logPath;
        public string LogPath
        {
            get
            {
                return _logPath;
            }
            set
            {
                _logPath = value;
            }
        }

        private bool _localCustomEnabled;
        public bool LocalCustomEnabled
        {
            get
            {
                return _localCustomEnabled;
            }
            set
            {
                _localCustomEnabled = value;
            }
        }

        private string _localCustomPath;
        public string LocalCustomPath
        {
            get
            {
                return _localCustomPath;
            }
            set
            {
                _localCustomPath = value;
            }
        }

        private string _sharedPath;
        public string SharedPath
        {
            get
            {
                return _sharedPath;
            }
            set
            {
                _sharedPath = value;
            }
        }

        private bool _webService;
        public bool WebService
        {
            get
            {
                return _webService;
            }
            set
            {
                _webService = value;
            }
        }

        #endregion
    }
}
