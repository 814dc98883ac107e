/*
 * Parses command-line arguments into a publish command and three name/value settings, then drives
 * the publish wizard's view model without a user interface. All the work happens in the
 * constructor. The constructor first reads every argument, then publishes only if the publish
 * command was given together with both a project and a service path. Publishing loads the project
 * properties and builds the wizard view model. It then picks the target service configs and
 * registers Messenger handlers that run the publish callback and write output to the console.
 * Finally it sends the service list, executes the publish command and blocks on EventCompleted
 * until the background publish signals or a timeout runs out.
 */
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Interfaces;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using DbConstants = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Constants;

namespace CyriRen.Atlas6.Designer.DB.MVM
{
    public class CommandLineProcess : Common.CommandLineProcess
    {
        #region Constants

        /// <summary>
        /// Command and setting names are matched by exact, case-sensitive switch comparison, so
        /// "Publish" or "PROJECT" is logged as not recognised.
        /// </summary>
        private const string CommandPublish = "publish";

        private const string SettingProject = "project";
        private const string SettingServicePath = "servicepath";
        private const string SettingGeneratedCodePath = "generatedcodepath";

        #endregion Constants

        /// <summary>
        /// Settings may appear in any order and before or after the command, because they are only
        /// collected in the loop and acted on after it. A repeated setting keeps its last value.
        /// </summary>
        public CommandLineProcess(IEnumerable<string> arguments) : base(arguments)
        {
            var project = string.Empty;
            var servicePath = string.Empty;
            var generatedCodePath = string.Empty;
            var command = string.Empty;

            foreach (var arg in Arguments)
            {
                // Every argument is written to the event log before it is interpreted, including
                // the ones later rejected.
                AtlasEventLog.Write(string.Format("{0}.CommandLineProcess '{1}'",
                    Assembly.GetEntryAssembly().FullName, arg));

                // A one-part argument is a command and a two-part argument is a name and value.
                // Arguments with any other number of parts are skipped without a log entry.
                switch (arg.Parameter.Length)
                {
                    case 1:
                        switch (arg.Parameter[0]) // Should be only 1 index here
                        {
                            case CommandPublish:
                                command = CommandPublish;
                                break;

                            default:
                                AtlasEventLog.Write(
                                    string.Format("{0}.CommandLineProcess: Command '{1}' not recognised!",
                                        Assembly.GetEntryAssembly().FullName, arg),
                                    EventLogEntryType.Warning);
                                break;
                        }
                        break;

                    case 2:
                        switch (arg.Parameter[0]) // Parameter
                        {
                            case SettingProject:
                                // Values are trimmed, so a value made only of spaces becomes empty
                                // and fails the check before publishing.
                                project = arg.Parameter[1].Trim();
                                break;

                            case SettingServicePath:
                                servicePath = arg.Parameter[1].Trim();
                                break;

                            case SettingGeneratedCodePath:
                                generatedCodePath = arg.Parameter[1].Trim();
                                break;

                            default:
                                AtlasEventLog.Write(
                                    string.Format("{0}.CommandLineProcess: Parameter '{1}' not recognised!",
                                        Assembly.GetEntryAssembly().FullName, arg),
                                    EventLogEntryType.Warning);
                                break;
                        }
                        break;
                }
            }

            // Settings given without the publish command are parsed but have no effect.
            if (command == CommandPublish)
            {
                // The generated code path is optional; when empty, the location stored in the
                // project file is kept.
                if (!string.IsNullOrEmpty(project) && !string.IsNullOrEmpty(servicePath))
                {
                    PublishProject(project, servicePath, generatedCodePath);
                }
                else
                {
                    AtlasEventLog.Write(
                        string.Format(
                            "{0}.CommandLineProcess: To publish a project, you must supply a project and service path. Project '{1}' and Service Path '{2}' are not acceptable.",
                            Assembly.GetEntryAssembly().FullName, project, servicePath),
                        EventLogEntryType.Warning);
                }
            }
        }

        /// <summary>
        /// Left empty, so this process reads no INI settings.
        /// </summary>
        protected override void SetupIniRead(string iniFilename)
        {
        }

        protected override void SetupIniWrite(string iniFilename = null)
        {
        }

        protected override void CacheClear()
        {
        }

        #region Publish project

        private void PublishProject(string projectFile, string servicePath, string generatedCodePath)
        {
            try
            {
                // A missing project file is reported on the console only and not in the event log.
                if (File.Exists(projectFile))
                {
                    IList<string> dataServiceLanguages;
                    var projectProperties = FileIO.LoadProjectProperties(projectFile, out dataServiceLanguages);

                    // Set to the argument supplied
                    projectProperties.AtlasProjectFileName = projectFile;

                    // Might be needed when the (compiled) project has been deployed on another machine 
                    // so that the project takes the generated code location from the command line,
                    // other than what has been saved on publishing for the machine that has generated the code
                    if (!string.IsNullOrEmpty(generatedCodePath))
                    {
                        projectProperties.GeneratedCodeLocation = generatedCodePath;
                    }

                    var vm = new DbConfigWizardViewModel(null, null)
                    {
                        ProjectProperties = projectProperties
                    };
                    var publishAssemblyModel = vm.PublishAssemblyPageVm;
                    List<IServiceConfig> cachedDbServices;

                    // If the service path holds no .atlasproj file, every known service config is
                    // targeted; otherwise one config is loaded from that path. A path that does
                    // not exist makes GetFiles throw, which ends in the catch below.
                    if (Directory.GetFiles(servicePath, "*.atlasproj").Length.Equals(0))
                    {
                        cachedDbServices = ServiceUtils.ServiceConfigs.ToList();
                    }
                    else
                    {
                        cachedDbServices = new List<IServiceConfig>();
                        cachedDbServices.Add(Config.Load(servicePath));
                    }

                    // Any Action sent on the PublishProject token is invoked at once, so the
                    // page's publish callback runs here in the caller's thread instead of waiting
                    // on a user interface.
                    Messenger.Default.Register<Action>(this, DbConstants.MessageToken.PublishProject,
                        actionCallback => { actionCallback.Invoke(); });

                    // Output messages go straight to the console. The page's final null message
                    // prints an empty line.
                    Messenger.Default.Register<string>(this, DbConstants.MessageToken.Output, Console.WriteLine);

                    // The page view model is fetched above before this send, so its
                    // UpdateServiceList registration already exists and it takes this list as its
                    // selection.
                    Messenger.Default.Send(cachedDbServices, DbConstants.MessageToken.UpdateServiceList);

                    // Publish the assembly
                    publishAssemblyModel.PublishAssemblyCommand.Execute(null);
                    // The timeout is 90 seconds per targeted service, so two services allow 180000
                    // ms. With zero services the wait is 0 ms and returns at once. The return
                    // value is not checked, so a timeout just ends the method.
                    publishAssemblyModel.EventCompleted.WaitOne(90000*cachedDbServices.Count);
                }
                else
                {
                    Console.WriteLine(@"Project file does not exist:  " + projectFile);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged as an error with its message and inner exception and is
                // not rethrown, so the constructor completes normally.
                AtlasEventLog.Write(
                    string.Format("{0}.CommandLineProcess: Exception {1}\n\r{2}.",
                        Assembly.GetEntryAssembly().FullName, ex.Message, ex.InnerException), EventLogEntryType.Error);
            }
        }

        #endregion Publish project
    }
}
