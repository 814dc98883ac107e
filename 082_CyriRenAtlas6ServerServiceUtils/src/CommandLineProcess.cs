/*
 * Parses the server service utility's command-line arguments and carries out each one inside the
 * constructor, so creating the object is the whole run. The service configuration is loaded first,
 * from the path given by a servicepath argument or from the current path. Each argument is then
 * logged and dispatched by its part count: one-part commands such as install or serviceslist, and
 * two-part settings such as setupini or removeclean. Handlers append failures to ErrorMsg instead
 * of throwing, and the collected text is written to the event log at the end. Installer picks the
 * platform-specific installer for each service configuration.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ManagementServiceLibrary;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CyriRen.Atlas6.ServerServiceUtils
{
    public class CommandLineProcess : Common.CommandLineProcess
    {
        /// <summary>
        /// Loaded from the config path at the start of the constructor and saved back only when a
        /// setupini argument was handled; still null while the base constructor runs.
        /// </summary>
        private IServiceConfig ServiceConfig { get; set; }
        /// <summary>
        /// Set by a removeclean argument and read by servicesremove and uninstall, so removeclean
        /// only takes effect when it comes before those commands in the argument list.
        /// </summary>
        private Boolean RemoveClean { get; set; }

        /// <summary>
        /// Returns false for anything Boolean.TryParse rejects, so "yes" or a misspelled value
        /// leaves clean removal off; "true" and "True" both give true.
        /// </summary>
        private static Boolean BoolParse(String value)
        {
            Boolean parsed;
            Boolean.TryParse(value, out parsed);
            return parsed;
        }

        public CommandLineProcess(IEnumerable<String> arguments)
           : base(arguments)
        {
            // The base constructor has already parsed Arguments, so the servicepath value can be
            // read before the loop; with no such argument the current path is used.
            var configPath = this.ConfigPath() ?? ServiceUtils.CurrentPath();

            var setupIniUpdated = false;
            var serverInstalled = false;
            this.RemoveClean = false;

            try
            {
                ServiceConfig = Config.Load(configPath);
                foreach (Common.CommandLineProcess.Argument argument in this.Arguments)
                {
                    AtlasEventLog.Write(string.Format("CyriRen.Atlas6.ServerServiceUtils.CommandLineProcess '{0}'", argument.ToString()), EventLogEntryType.Information);
                    // Arguments are handled in the order given. The part count separates commands
                    // (one part) from key/value settings (two parts), and anything else, including
                    // unknown names, is ignored.
                    switch (argument.Parameter.Length)
                    {
                        case 1:
                            switch (argument.Parameter[0])
                            {
                                case "builddbproject":
                                    // Runs only when exactly two arguments were given. It passes
                                    // the second raw argument string as the project to build and
                                    // prints the result.
                                    if (this.Arguments.Count().Equals(2))
                                    {
                                        Console.WriteLine(Designer.DB.MVM.Utils.DataAccess.ProjectBuild(arguments.ToList()[1]));
                                    }
                                    break;
                                case "managementservicebackuppath":
                                    this.ManagementServiceBackupPathCreateDirectory();
                                    break;
                                case "serviceslist":
                                    ServicesList();
                                    break;
                                case "serviceregister":
                                    this.ServicesRegister(arguments);
                                    break;
                                case "servicesremove":
                                    ServicesRemove(this.RemoveClean);
                                    break;
                                case "install":
                                    this.Install(arguments);
                                    serverInstalled = true;
                                    break;
                                case "uninstall":
                                    this.Uninstall(arguments);
                                    serverInstalled = true;
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case 2:
                            switch (argument.Parameter[0])
                            {
                                case "setupini":
                                    this.SetupIniRead(configPath, argument.Parameter[1]);
                                    setupIniUpdated = true;
                                    break;
                                case "removeclean":
                                    this.RemoveClean = BoolParse(argument.Parameter[1]);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    // Once install or uninstall has run, the remaining arguments are not
                    // processed; both read the whole argument list themselves through
                    // ServiceConfig.Create.
                    if (serverInstalled)
                    {
                        break;
                    }
                }
                // The loaded config is written back only after a setupini argument, and only if
                // loading produced one.
                if (setupIniUpdated && ServiceConfig != null)
                {
                    Config.Save(ServiceConfig);
                }
                // Errors collected in ErrorMsg are logged once as a single error entry; Program
                // also uses the length of this text as the exit code.
                if (!this.ErrorMsg.Length.Equals(0))
                {
                    AtlasEventLog.Write(this.ErrorMsg.ToString(),EventLogEntryType.Error);
                }
            }
            catch (Exception ex)
            {
                // Reached when Config.Load or an unguarded step throws, for example an exception
                // from ServicesRemove that is not an InvalidOperationException. The remaining
                // arguments are skipped and the message is added to ErrorMsg.
                String msg = String.Format("ServerServiceUtils.CommandLineProcess Exception:{0}", ex.Message);
                AtlasEventLog.Write(msg, ex, EventLogEntryType.Error);
                this.ErrorMsg.Append(msg);
            }
        }

        private void ManagementServiceBackupPathCreateDirectory()
        {
            ManagementService.BackupPathCreateDirectory();
        }

        private void ServicesRegister(IEnumerable<String> arguments)
        {
            try
            {
                // Builds the service configuration from the full argument list, not only from the
                // current argument.
                var serviceConfig = Common.ServiceConfig.ServiceConfig.Create(arguments);
                Installer.ServiceInstaller(serviceConfig).ServiceRegister(serviceConfig);
                // Only Generic-platform services get their diagnostics settings written into the
                // platform's XML config file in the service path, and only if that file already
                // exists.
                if (serviceConfig.DataPlatform.Equals(DataPlatform.Generic.ToString()))
                {
                    var dataPlatformConfig = ServerServiceLibrary.Resources.Install.DataPlatformConfig(ServerServiceLibrary.Resources.Install.ConfigDataPlatform(serviceConfig));
                    var filename = Path.Combine(serviceConfig.ServicePath, dataPlatformConfig.ConfigFilename);
                    if (File.Exists(filename))
                    {
                        var doc = XDocument.Load(filename);
                        Config.SaveDiagnostics(doc, serviceConfig);
                        doc.Save(filename);
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrorMsg.Append(ex.Message);
            }
        }

        private void Uninstall(IEnumerable<String> arguments)
        {
            try
            {
                var serviceConfig = Common.ServiceConfig.ServiceConfig.Create(arguments);
                // RemoveClean reflects only removeclean arguments that appeared earlier in the
                // list.
                Installer.ServiceInstaller(serviceConfig).UninstallService(serviceConfig, RemoveClean);
            }
            catch (Exception ex)
            {
                this.ErrorMsg.Append(ex.Message);
            }
        }

        private void Install(IEnumerable<String> arguments)
        {
            try
            {
                this.InstallService(Common.ServiceConfig.ServiceConfig.Create(arguments));
            }
            catch (Exception ex)
            {
                this.ErrorMsg.Append(ex.Message);
            }
        }

        /// <summary>
        /// First migrates old key names in the INI file and in the management server list. It then
        /// reads server sections numbered from 0 and installs each one; all sections are parsed
        /// before any install starts.
        /// </summary>
        protected void SetupIniRead(String configPath, String iniFilename)
        {
            new Update.FileUpdateIni(iniFilename).Process();
            new Update.FileUpdateServerList().Process();

            var setupIini = new AtlasSetupIni { Filename = iniFilename };
            List<IServiceConfig> serverConfigList = new List<IServiceConfig>();
            var id = 0;
            var sectionInstall = AtlasSetupIni.SectionServer + id;
            var instanceName = setupIini.IniReadValue(sectionInstall, "InstanceName");
            var dataPlatform = setupIini.IniReadValue(sectionInstall, "DataPlatform");
            DataPlatform dataPlatformEnum;
            // Stops at the first section that lacks InstanceName or DataPlatform, or whose
            // DataPlatform is not an exact, case-sensitive DataPlatform name; sections after such
            // a gap are never read.
            while(!String.IsNullOrEmpty(instanceName) && !String.IsNullOrEmpty(dataPlatform) && Enum.TryParse(dataPlatform,false, out dataPlatformEnum))
            {
                var serverConfig = Common.ServiceConfig.ServiceConfig.Create(dataPlatformEnum);
                serverConfig.IniRead(setupIini, sectionInstall);
                serverConfigList.Add(serverConfig);
                // The prefix increment advances id before it is appended, so after section 0 the
                // next read is section 1.
                sectionInstall = AtlasSetupIni.SectionServer + ++id;
                instanceName = setupIini.IniReadValue(sectionInstall, "InstanceName");
                dataPlatform = setupIini.IniReadValue(sectionInstall, "DataPlatform");
            }

            foreach (var serverConfig in serverConfigList)
            {
                // Each install catches its own exception, so one failing server section does not
                // stop the later ones.
                InstallService(serverConfig);
            }
        }

        /// <summary>
        /// Installs the service, saves the config, then starts the service, in that order. If any
        /// step throws, the later steps are skipped for this service and the message goes to
        /// ErrorMsg.
        /// </summary>
        private void InstallService(IServiceConfig serviceConfig)
        {
            try
            {
                Installer.ServiceInstaller(serviceConfig).InstallService(serviceConfig);
                Config.Save(serviceConfig);
                ServiceUtils.ServiceStart(serviceConfig);
            }
            catch (Exception ex)
            {
                ErrorMsg.Append(ex.Message);
            }
        }

        /// <summary>
        /// Empty override; the INI is read through the two-argument overload, which is called for
        /// the setupini argument.
        /// </summary>
        protected override void SetupIniRead(String iniFilename)
        {
        }
        /// <summary>
        /// Builds the per-machine id key, for example "HOST.Sales.Id" for machine HOST and instance
        /// Sales. FileUpdateIni reads the same key format back into the section's Id value.
        /// </summary>
        private static string IniIdKey(string instanceName)
        {
            return string.Format("{0}.{1}.Id", Environment.MachineName, instanceName);
        }

        /// <summary>
        /// Marks the setup section as a server setup and writes every known service configuration
        /// into numbered server sections starting at 0. It then blanks the InstanceName of any
        /// leftover higher-numbered sections.
        /// </summary>
        protected override void SetupIniWrite(String iniFilename = null)
        {
            Console.WriteLine("SetupIniWrite");
            var setupIni = new AtlasSetupIni();
            if (!String.IsNullOrEmpty(iniFilename))
            {
                setupIni.Filename = iniFilename;
            }
            setupIni.IniWriteValue(AtlasSetupIni.SectionSetup, AtlasSetupIni.KeyServer, AtlasSetupIni.ValueTrue);

            Int32 id = 0;
            // The count covers all configurations, including services on other machines, and each
            // of them is written.
            Console.WriteLine(String.Format("{0} services", ServiceUtils.ServiceConfigs.Count()));
            foreach (var serviceConfig in ServiceUtils.ServiceConfigs)
            {
                var serverSection = AtlasSetupIni.SectionServer + id;
                setupIni.IniWriteValue(serverSection, IniIdKey(serviceConfig.InstanceName), serviceConfig.Id.ToString());
                serviceConfig.IniWrite(setupIni, serverSection);
                id++;

            }

            var installSection = AtlasSetupIni.SectionServer + id;
            String value = setupIni.IniReadValue(installSection, "InstanceName");
            // Blanking InstanceName ends the section list where the written services end, because
            // the readers stop at the first empty InstanceName. With 2 services written over an
            // INI that had 4 sections, sections 2 and 3 are blanked and the loop stops at the
            // empty section 4.
            while(!value.Length.Equals(0))
            {
                setupIni.IniWriteValue(installSection, "InstanceName", String.Empty);
                id++;
                installSection = AtlasSetupIni.SectionServer + id;
                value = setupIni.IniReadValue(installSection, "InstanceName");
            }
        }
        /// <summary>
        /// The printed count covers all known configurations, but only those whose ServerName
        /// matches this machine are listed, so the count can exceed the number of listed lines.
        /// </summary>
        private static void ServicesList()
        {
            try
            {
                Console.WriteLine(String.Format("{0} services", ServiceUtils.ServiceConfigs.Count()));
                foreach (var serviceConfig in ServiceUtils.ServiceConfigs.Where(s => s.ServerName.Equals(Environment.MachineName)))
                {
                    Console.WriteLine(String.Format("{0} {1}", serviceConfig.InstanceName, serviceConfig.ServicePath));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(String.Format("{0}", ex.Message));
            }
        }
        /// <summary>
        /// Uninstalls every configuration that belongs to this machine, then deletes the Labels
        /// directory under the current path; a failure while deleting labels is only logged, at
        /// information level.
        /// </summary>
        private static void ServicesRemove(Boolean removeClean = false)
        {
            foreach (var serviceConfig in ServiceUtils.ServiceConfigs.Where(s => s.ServerName.Equals(Environment.MachineName)))
            {
                ServicesRemoveConfig(serviceConfig, removeClean);
            }
            try
            {
                Installer.LabelsRemove(ServiceUtils.CurrentPath());
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(String.Format("ServerServiceApp.ServicesRemove Error removing labels: {0}", ex.Message), EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Only InvalidOperationException is caught and logged, letting the loop in ServicesRemove
        /// continue. Any other exception ends ServicesRemove and reaches the constructor's handler.
        /// </summary>
        private static void ServicesRemoveConfig(IServiceConfig serviceConfig, Boolean removeClean = false)
        {
            try
            {
                Installer.ServiceInstaller(serviceConfig).UninstallService(serviceConfig, removeClean);
            }
            catch (InvalidOperationException ex)
            {
                AtlasEventLog.Write(String.Format("ServerServiceApp.ServicesRemoveConfig Error: {0}", ex.Message), EventLogEntryType.Information);
            }
        }

        protected override void CacheClear()
        {
            // The base constructor runs this before ServiceConfig is loaded, so the config is read
            // here from the same path.
            ServiceUtils.CacheDelete(ServiceConfig ?? Config.Load(this.ConfigPath() ?? ServiceUtils.CurrentPath()));
        }

        /// <summary>
        /// Returns the value of the first two-part servicepath argument, or null when there is
        /// none; the name match is case-sensitive.
        /// </summary>
        private String ConfigPath()
        {
            return this.Arguments.Where(argument => argument.Parameter.Length.Equals(2) && argument.Parameter[0].Equals("servicepath")).Select(argument => argument.Parameter[1]).FirstOrDefault();
        }
    }
}
