/*
 * Applies command-line arguments to the client service's stored configuration and records whether
 * the process should stop afterwards. The constructor loads the local connection settings and the
 * user settings once, then walks the arguments in order. A bare word runs a command, and a
 * name=value pair edits one field in memory. Only field edits mark the data as changed, and after
 * the loop all changed data is written back in one pass. Switching the named configuration is
 * saved at once through LoginSettings instead. The caller reads Shutdown once construction has
 * finished.
 */
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasClientServiceAppShared.Registration;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommonClient;
using System;

namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    public class CommandLineProcess : AtlasCommon.CommandLineProcess
    {

        //COMMANDS
        const string CommandClientSettingsWrite = "clientsettingswrite";
        const string CommandUnregisterAddins = "unregisteraddins";

        //CONFIG SETTINGS
        public const string SettingConfig = "config";
        public const string SettingConfiguration = "configuration";
        const string SettingConfigurationFile = "configurationfile";
        const string SettingDatasourceNameDefault = "datasourcenamedefault";
        const string SettingLocalPath = "localpath";
        const string SettingPortNumber = "portnumber";
        const string SettingServerName = "servername";
        const string SettingSharedConfigPath = "sharedconfigpath";
        const string SettingSharedPath = "sharedpath";
        const string SettingWebService = "webservice";

        /// <summary>
        /// Every command except cacheclear, every config switch and every field edit writes this,
        /// so the last of those arguments decides its value: 'servername=x config=y' ends with
        /// false, while 'config=y servername=x' ends with true.
        /// </summary>
        bool _shutdown;

        public CommandLineProcess(string[] arguments)
        { 
            int argumenCount =arguments.Length;
            // With no arguments nothing is loaded or saved, and Shutdown stays false.
            if(!argumenCount.Equals(0))
            {
                //GET CONNECTION CONFIGURATION
                AtlasUserConfigurations atlasUserConfigurations = ClientServiceIO.GetLocalConnectionSettings();
                // Assumes at least one configuration holding at least one connection; only that
                // first connection is edited here and written by writesetupini.
                DataConnection atlasUserConfig = atlasUserConfigurations.AtlasUserConfigs[0].DataConnections[0];

                //GET USER SETTINGS CONFIGURATIONS
                AtlasUserSettings atlasUserSettings = ClientService.GetSettings();
                bool settingsChanged=false;
                   
                //PROCESS ARGUMENTS AND 
                foreach(string argument in arguments)
                {
                    AtlasCommon.AtlasEventLog.Write(String.Format("ClientServiceApp.CommandLineProcess '{0}'", argument));
                    // Names are matched case-insensitively through ToLower, while values keep
                    // their case. Unknown names fall through both switches silently. An argument
                    // with two or more '=' splits into three or more parts and matches neither
                    // branch, so 'localpath=a=b' is ignored.
                    string[] parameters = argument.Split('=');

                    if(parameters.Length.Equals(1))
                    {
                        switch (parameters[0].ToLower())
                        {
                            case "cacheclear":
                                 // Every cache file the client service wrote for the active
                                 // configuration's connections.
                                 ClientServiceIO.ClearCache(ClientServiceIO.GetActiveConnection());
                                break;
                            case CommandClientSettingsWrite:
                                // The whole argument array is passed because the file path is read
                                // from the second argument, as in 'clientsettingswrite C:\x.xml'.
                                // That path argument has no '=', so it also reaches this switch
                                // and matches no case.
                                ClientSettingsWrite(arguments);
                                _shutdown=true;
                                break;
                            case CommandUnregisterAddins:
                                Register.AddInsAndAutomationUnRegister();
                                _shutdown=true;
                                break;
                            case "writesetupini" :
                                // Writes values as they stand at this point in the loop, so
                                // settings that come after writesetupini in the same argument list
                                // are not reflected in the ini.
                                WriteSetupIni(atlasUserConfig, atlasUserSettings);
                                _shutdown=true;
                                break;
                        }

                    }
                    else if(parameters.Length.Equals(2))
                    {
                        switch (parameters[0].ToLower())
                        {
                            case SettingConfig:
                            case SettingConfiguration:
                                // Only an existing named configuration becomes active; an unknown
                                // name is logged and leaves the active one unchanged. Either way
                                // Shutdown is cleared, and settingsChanged is left alone because
                                // LoginSettings saves itself.
                                if(ClientServiceIO.ConnectionConfigExist(parameters[1]))
                                {
                                    LoginSettings loginSettings = LoginSettings.Load();
                                    loginSettings.ActiveConfigName = parameters[1];
                                    loginSettings.Save();
                                }
                                else
                                {
                                    AtlasEventLog.Write(String.Format("ClientServiceApp.CommandLineProcess.{0} Named config not found '{1}'", parameters[0], parameters[1]));
                                }
                                _shutdown = false;
                                break;
                            case SettingConfigurationFile:
                                AtlasEventLog.Write(String.Format("ClientServiceApp.CommandLineProcess.{0} has been depreciated. Consider using shared configs rather than import configs for each user'", parameters[0], parameters[1]));
                                break;
                            case SettingDatasourceNameDefault:
                                atlasUserSettings.DataSource.DatasourceNameDefault = parameters[1].Trim();
                                _shutdown = settingsChanged = true;
                                break;
                            case SettingLocalPath:
                                atlasUserConfig.LocalCustomPath = parameters[1].Trim();
                                _shutdown = settingsChanged = true;
                                break;
                            case SettingPortNumber:
                                atlasUserConfig.PortNumber = parameters[1];
                                _shutdown = settingsChanged = true;
                                break;
                            case SettingServerName:
                                atlasUserConfig.ServerName = parameters[1];
                                _shutdown = settingsChanged = true;
                                break;
                            case SettingSharedPath:
                                atlasUserConfig.SharedPath = parameters[1].Trim();
                                _shutdown = settingsChanged = true;
                                break;
                            case SettingSharedConfigPath:
                                atlasUserSettings.SharedConfigFilePath = parameters[1].Trim();
                                _shutdown = settingsChanged=true;
                                break;
                            case SettingWebService:
                                // Only the text 'true', in any letter case, enables the web
                                // service; any other value, including '1' or 'yes', sets it to
                                // false.
                                atlasUserConfig.WebService = parameters[1].ToLower().Equals("true");
                                _shutdown = settingsChanged = true;
                                break;
                        }
                    }
                }

                // Nothing is written when the arguments held only commands or config switches.
                if(settingsChanged)
                {

                    AtlasClientServiceAppConfigIO.Save(atlasUserConfig.LoggingEnabled, atlasUserConfig.LogPath, atlasUserConfig.WebService, true);
                    ClientServiceIO.Save(atlasUserConfigurations, null);
                    // The shared and local paths are copied into the user settings' general
                    // section, so both stores hold the same paths when the user settings are
                    // written.
                    atlasUserSettings.GeneralSettings.SharedPath = atlasUserConfig.SharedPath;
                    atlasUserSettings.GeneralSettings.LocalCustomPath = atlasUserConfig.LocalCustomPath;
                    ClientService.SaveSettings(atlasUserSettings);
                }
            }
        }

        /// <summary>
        /// Marks the setup section as a client install, then fills the client section with the
        /// connection's server, port, web-service flag and query folders, the shared config folder
        /// and the default datasource. Bool values go through ToString and are written as 'True' or
        /// 'False'.
        /// </summary>
        static void WriteSetupIni(DataConnection atlasUserConfig, AtlasUserSettings atlasUserSettings)
        {
            AtlasSetupIni atlasSetupIni = new AtlasSetupIni();
            atlasSetupIni.IniWriteValue(AtlasSetupIni.SectionSetup, AtlasSetupIni.KeyClient, true.ToString());
            atlasSetupIni.IniWriteValue(AtlasSetupIni.SectionClient, AtlasSetupIni.KeyAtlasServerName, atlasUserConfig.ServerName);
            atlasSetupIni.IniWriteValue(AtlasSetupIni.SectionClient, AtlasSetupIni.KeyAtlasServerPort, atlasUserConfig.PortNumber);
            atlasSetupIni.IniWriteValue(AtlasSetupIni.SectionClient, AtlasSetupIni.KeyAtlasServerWebServer, atlasUserConfig.WebService.ToString());
            atlasSetupIni.IniWriteValue(AtlasSetupIni.SectionClient, AtlasSetupIni.KeyLocalSavedQueryFolder, atlasUserConfig.LocalCustomPath);
            atlasSetupIni.IniWriteValue(AtlasSetupIni.SectionClient, AtlasSetupIni.KeySharedSavedQueryFolder, atlasUserConfig.SharedPath);
            atlasSetupIni.IniWriteValue(AtlasSetupIni.SectionClient, AtlasSetupIni.KeySharedConfigFolder, atlasUserSettings.SharedConfigFilePath);
            atlasSetupIni.IniWriteValue(AtlasSetupIni.SectionClient, AtlasSetupIni.KeyDataSourceNameDefault, atlasUserSettings.DataSource.DatasourceNameDefault);
 
        }

        /// <summary>
        /// Creates a default client settings file at options[1] only when that path is non-empty
        /// and no file exists there. An existing file is left as it is and logged as information.
        /// Any exception, such as one from an invalid path, is logged as an error and not rethrown,
        /// so argument processing carries on.
        /// </summary>
        void ClientSettingsWrite(string[] options)
        {
            if(options.Length > 1)
            {
                if (!options[1].Length.Equals(0))
                {
                    try
                    {
                        if (!System.IO.File.Exists(options[1]))
                        {
                            // Write a default settings file
                            AtlasClientSettings settings = new AtlasClientSettings();
                            settings.Save(options[1]);
                        }
                        else
                        {
                            AtlasCommon.AtlasEventLog.Write(
                                String.Format(
                                    "CyriRen.Atlas40.AtlasClientServiceApp.CommandLineProcess.ClientSettingsWrite: File '{0}' already exists and was NOT over written'", options[1]),
                                System.Diagnostics.EventLogEntryType.Information);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        AtlasCommon.AtlasEventLog.Write(
                            String.Format(
                                "CyriRen.Atlas40.AtlasClientServiceApp.CommandLineProcess.ClientSettingsWrite: {0} '{1}'", ex.Message, options[1]),
                            System.Diagnostics.EventLogEntryType.Error);
                    }
                }
            }  
        }

        /// <summary>
        /// False when no arguments were given or when the last command or setting that wrote the
        /// flag was a config switch.
        /// </summary>
        public bool Shutdown
        {
            get{return _shutdown;}
        }
    }
}
