/*
 * Reads, writes, imports and exports collections of connection profiles, and picks the one that is
 * active. Local profiles live in an index file under the relative ClientConfig folder, which is
 * seeded with a default localhost profile when it is missing or empty. Shared profiles come,
 * marked read-only, from the first loadable file in the folder named by the client settings'
 * SharedConfigFilePath. GetActiveConnection loads both sets and matches the login settings' active
 * name, shared first, falling back to the first local and then the first shared profile and saving
 * that choice. GetConnectionSettings turns the active profile's data connections into a server
 * dictionary on top of settings read from the same shared folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceLibrary;

namespace CyriRen.Atlas40.AtlasClientServiceAppShared
{
    /// <summary>
    /// Holds only constants, so every call goes back to the files and client settings; callers
    /// wanting one consistent view must keep the returned objects.
    /// </summary>
    public static class ClientServiceIO
    {
        public const string CLIENTCONFIG = "ClientConfig";
        public const string AtlasConfigFileExtension = "Atlas50Config";
        /// <summary>
        /// Combined with the two constants above, this gives the relative path
        /// ClientConfig\Index.Atlas50Config.
        /// </summary>
        public const string P0_SLASH_P1_DOT_P2 = "{0}\\{1}.{2}";
        
        public static bool IsIndexFileExist()
        {
            return AtlasFile.FileExists(ConfigFilename());
        }
        public static void IndexFileDelete()
        {
            AtlasFile.Delete(ConfigFilename());
        }

        /// <summary>
        /// Builds the default profile used to seed an empty local store; only LocalCustomPath and
        /// SharedPath come from the user settings, and the port is kept as a string.
        /// </summary>
        public static AtlasUserConfig GetLocalApplicationSetting()
        {

            var data = new AtlasUserConfig();

            var userSettings = ClientService.GetSettings();
            data.Title = "Original Installation";
            data.DataConnections.Add(new DataConnection
            {
                ConnectionName = "localhost",
                ServerName = "localhost",
                PortNumber = "9006",
                WebService = false,
                LoggingEnabled = false,
                LogPath = string.Empty,
                LocalCustomPath = userSettings.GeneralSettings.LocalCustomPath,
                SharedPath = userSettings.GeneralSettings.SharedPath
            });
            
            return data;
        }

        /// <summary>
        /// Get Local Connection Settings
        /// </summary>
        /// <returns>The local connection settings.</returns>

        public static AtlasUserConfigurations GetLocalConnectionSettings()
        {
            var data = new AtlasUserConfigurations();
            // On first run, the file is written with a default profile before reading, so the open
            // below finds a file; Save with a null path targets the index file.
            if (!IsIndexFileExist())
            {
                var userConfig = GetLocalApplicationSetting();
                data.AtlasUserConfigs.Add(userConfig);
                Save(data, null);
            }
            string filename = ConfigFilename();
            try
            {
                using (var stream = AtlasFile.OpenStream(filename, FileMode.Open, FileAccess.Read))
                {
                    // Replaces the object seeded above with what the loader produced from disk.
                    data = AtlasUserConfigurationsLoader.Load(stream);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                // Any open or parse failure is rethrown with the file name, and the original error
                // is kept as the inner exception.
                throw new Exception(string.Format("Invalid connection config file '{0}'", filename), ex);
            }
            // A file that parses but holds no profiles is reseeded and written back, so callers
            // always get at least the default profile.
            if (data.AtlasUserConfigs.Count == 0)
            {
                var userConfig = GetLocalApplicationSetting();
                data.AtlasUserConfigs.Add(userConfig);
                Save(data, null);
            }

            // Local profiles are always editable, unlike shared ones, which
            // GetSharedConnectionSettings marks read-only.
            foreach (var config in data.AtlasUserConfigs)
                config.ReadOnly = false;

            return data;
        }


        public static void Save(AtlasUserConfigurations entries, string path)
        {
            // An empty collection is not written at all, so the existing file stays as it was.
            if (entries.AtlasUserConfigs.Count >= 1)
            {
                foreach (var config in entries.AtlasUserConfigs.SelectMany(config => config.DataConnections))
                {
                    // Logging is forced off for any connection with an empty LogPath:
                    // LoggingEnabled true with LogPath "" becomes false, while with LogPath "logs"
                    // it stays true. This changes the caller's objects before they are serialized.
                    config.LoggingEnabled = !config.LogPath.Length.Equals(0) && config.LoggingEnabled;
                }
                // A null path means the local index file; export passes its own target path.
                AtlasFile.SaveWithBak(entries.Serialize(), path ?? ConfigFilename());
            }
        }

        /// <summary>
        /// Wraps one profile in a new collection and saves it to path, reporting any failure as
        /// false instead of throwing.
        /// </summary>
        public static bool ExportConfig(AtlasUserConfig entry, string path)
        {
            bool status = false;
            try
            {
                var data = new AtlasUserConfigurations();
                data.AtlasUserConfigs.Add(entry);
                Save(data, path);
                status = true;
            }
            catch (Exception)
            {
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Has three outcomes: a missing file gives an empty collection, a successful load gives
        /// the loader's result, and any exception gives null, which GetSharedConnectionSettings
        /// treats as a reason to try the next file.
        /// </summary>
        public static AtlasUserConfigurations ImportConfig(string path)
        {
            var data=new AtlasUserConfigurations();
            if (File.Exists(path))
            { 
                try
                {
                    AtlasUserConfigurations tempdata = null;
                    using (var stream = File.OpenRead(path))
                    {
                        tempdata = AtlasUserConfigurationsLoader.Load(stream);
                    }

                    return tempdata;
                }
                catch (Exception)
                {
                    data = null;
                }
            }
            return data;
        }


        /// <summary>
        /// Returns null when there is no settings object, no folder, no matching files, or no file
        /// that imports; errors are logged to the event log rather than thrown.
        /// </summary>
        public static AtlasUserConfigurations GetSharedConnectionSettings()
        {
            AtlasUserConfigurations data = null;
            try
            {
                var client = ClientService.GetSettings();
                if (client != null)
                {
                    var folderpath = client.SharedConfigFilePath;
                    if (!string.IsNullOrEmpty(folderpath))
                    {
                        var directoryInfo = new DirectoryInfo(folderpath);
                        if (directoryInfo.Exists)
                        {
                            var fileInfos = directoryInfo.GetFiles("*." + AtlasConfigFileExtension);
                            if (fileInfos.Length > 0)
                            {
                                foreach (var fileInfo in fileInfos)
                                {
                                    if (fileInfo.Exists)
                                    {
                                        // ImportConfig returns an empty collection, not null, if
                                        // the file has vanished since it was listed, and that
                                        // still ends the search below.
                                        data = ImportConfig(fileInfo.FullName);
                                        if (data != null)
                                        {
                                            foreach (var atlasUserConfig in data.AtlasUserConfigs)
                                            {
                                                atlasUserConfig.ReadOnly = true;
                                            }
                                            // The first file that imports wins, and later files in
                                            // the folder are ignored.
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
                AtlasEventLog.Write("Failed to GetSharedConnectionSettings()", ex);
            }
            return data;
        }

        /// <summary>
        /// Same as IndexFileDelete, except the delete runs only when the index file exists.
        /// </summary>
        public static void DeleteAll()
        {
            if (IsIndexFileExist())
            {
                AtlasFile.Delete(ConfigFilename());
            }
        }

        private static string ConfigFilename()
        {
            return string.Format(P0_SLASH_P1_DOT_P2, CLIENTCONFIG, "Index", AtlasConfigFileExtension);
        }

        public static AtlasConnectionSettings GetConnectionSettings()
        {
            // The shared-folder settings provide the base, and the server list is then replaced
            // entirely by the active profile's connections.
            var connectionSettings = GetServiceConnectionSettings();

            var config = GetActiveConnection();

            if (config != null)
            {
                connectionSettings.Servers = new Dictionary<string, ConnectionSettingsServer>(StringComparer.OrdinalIgnoreCase);
                foreach (var dataConnection in config.DataConnections)
                {
                    // Keys ignore case, so two connections named "Main" and "main" make Add throw
                    // an ArgumentException.
                    connectionSettings.Servers.Add(dataConnection.ConnectionName, new ConnectionSettingsServer
                    {
                        Name = dataConnection.ConnectionName,
                        ServerName = dataConnection.ServerName,
                        Port = dataConnection.PortNumber,
                        IsWebService = dataConnection.WebService
                    });
                }
                return connectionSettings;
            }
            
        
            // Reached only when the active-profile lookup returns null.
            throw new Exception("No configuration found");
        }

        public static AtlasConnectionSettings GetServiceConnectionSettings()
        {
            var userSettings = ClientService.GetSettings();
            // LoadClientSettings never returns null; with no usable file it returns a new default
            // instance.
            var clientSettings = LoadClientSettings(userSettings.SharedConfigFilePath);
            return clientSettings.ConnectionSettings;
        }

        /// <summary>
        /// Titles are compared without regard to case, shared profiles first and then local ones.
        /// Profiles without a title are skipped and the first match is taken.
        /// </summary>
        public static bool ConnectionConfigExist(string title)
        {
            AtlasUserConfig config = null;
            var shared = GetSharedConnectionSettings();
            if (shared != null)
            {
                config =
                    shared.AtlasUserConfigs.Where(
                        c => c != null && !string.IsNullOrEmpty(c.Title) && c.Title.ToLower().Equals(title.ToLower())).FirstOrDefault();
            }

            // The local lookup runs only when no shared profile matched; reading local settings
            // can create the index file as a side effect.
            if (config == null)
            {
                config =
                   GetLocalConnectionSettings().AtlasUserConfigs.Where(
                       c => c != null && !string.IsNullOrEmpty(c.Title) && c.Title.ToLower().Equals(title.ToLower())).FirstOrDefault();
            }

            return config != null;
        }

        public static AtlasUserConfig GetActiveConnection()
        {
            // Reads the login settings again on every call, so changes from SetActiveConnection
            // show up on the next call.
            return GetActiveConnection(LoginSettings.Load());
        }

        public static AtlasUserConfig GetActiveConnection(LoginSettings loginSettings)
        {
            // Local settings are loaded first, which seeds the index file if needed; the shared
            // result may be null.
            var localConfigs = GetLocalConnectionSettings();
            var sharedConfigs = GetSharedConnectionSettings();

            return SelectActiveConnectionConfig(loginSettings, sharedConfigs, localConfigs);
        }

        /// <summary>
        /// Clear the cache stored on client side
        /// </summary>
        /// <param name="userConfig"></param>
        public static void ClearCache(AtlasUserConfig userConfig)
        {
            // Deletes one cache file per data connection, with each name derived from the profile
            // and the connection.
            foreach (var dataConnection in userConfig.DataConnections)
            {
                AtlasFile.Delete(AtlasClientService.CacheClearFileName(userConfig, dataConnection));                
            }
        }
        #region Helper methods
        /// <summary>
        /// Load AtlasClientSettings from the search path
        /// </summary>
        /// <param name="searchPath"></param>
        /// <returns></returns>
        private static AtlasClientSettings LoadClientSettings(string searchPath)
        {
            // The first *.AtlasClientSettings file that loads non-null wins. Because the try
            // surrounds the whole loop, an exception on any file ends the search and falls through
            // to the default.
            AtlasClientSettings data = null;
            try
            {
                if (!string.IsNullOrEmpty(searchPath))
                {
                    var directoryInfo = new DirectoryInfo(searchPath);
                    if (directoryInfo.Exists)
                    {
                        var fileInfos = directoryInfo.GetFiles("*.AtlasClientSettings");
                        if (fileInfos.Length > 0)
                        {
                            foreach (var fileInfo in fileInfos)
                            {
                                if (fileInfo.Exists)
                                {
                                    using (var stream = fileInfo.OpenRead())
                                    {
                                        data = AtlasClientSettings.Load(stream);
                                    }
                                    if (data != null) break;
                                }

                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to load client settings", ex);
            }
            // An empty or missing folder, or a failed load, still yields a settings object so
            // callers can read ConnectionSettings.
            if (data == null)
            {
                data = new AtlasClientSettings();
            }
            return data;
        }

        private static AtlasUserConfig SelectActiveConnectionConfig(LoginSettings loginSettings,
                                                                           AtlasUserConfigurations sharedConfigs,
                                                                           AtlasUserConfigurations localConfigs)
        {

            bool userConfigNotfound = false;
            AtlasUserConfig userConfig = null;
            // Treats a null loginSettings the same as an empty active name.
            var activeConfigName = loginSettings != null ? loginSettings.ActiveConfigName : string.Empty;
            if (string.IsNullOrEmpty(activeConfigName))
            {
                userConfigNotfound = true;
            }
            else
            {
                // Lowercased once here and compared against lowercased titles, so an active name
                // "Prod" matches a title "PROD".
                activeConfigName = activeConfigName.ToLower();
                if (sharedConfigs != null)
                {
                    userConfig = sharedConfigs.AtlasUserConfigs.Where(
                        config => config !=null && !string.IsNullOrEmpty(config.Title) && config.Title.ToLower().Equals(activeConfigName)).
                        FirstOrDefault();

                }

                // When both sets hold the same title, the shared profile wins because local is
                // searched only after a miss.
                if (userConfig == null)
                {
                    userConfig = localConfigs.AtlasUserConfigs.Where(
                        config => config != null && !string.IsNullOrEmpty(config.Title) && config.Title.ToLower().Equals(activeConfigName)).
                        FirstOrDefault();
                }

                if (userConfig == null)
                {
                    userConfigNotfound = true;
                }
            }

            // For example, with active name "Test", no profile titled Test and local profiles
            // [Original Installation], the first local profile is chosen and its title is saved,
            // so the next call matches it directly.
            if (userConfigNotfound)
            {
                if (localConfigs.AtlasUserConfigs.Count > 0)
                {
                    userConfig = localConfigs.AtlasUserConfigs.FirstOrDefault();
                    loginSettings.ActiveConfigName = userConfig.Title;
                    loginSettings.Save();
                }
                else if (sharedConfigs != null && sharedConfigs.AtlasUserConfigs.Count > 0)
                {
                    userConfig = sharedConfigs.AtlasUserConfigs.FirstOrDefault();
                    loginSettings.ActiveConfigName = userConfig.Title;
                    loginSettings.Save();
                }
                else
                {
                    // Thrown only when the name did not match and neither set has any profile.
                    throw new Exception("No connection configuration to use.");
                }
            }

            return userConfig;

        }

        /// <summary>
        /// The name is not checked here; an unknown name is later replaced by the fallback in
        /// SelectActiveConnectionConfig.
        /// </summary>
        public static void SetActiveConnection(string activeConfiguration)
        {
            var loginSettings = LoginSettings.Load();
            loginSettings.ActiveConfigName = activeConfiguration;
            loginSettings.Save();
        }
        #endregion
    }
}
