/*
 * Starts the scheduler shell as a single instance per unique key. Main installs a crash handler
 * and registers a show-window message keyed by a fixed id plus the user name. It then prepends the
 * working directory to the arguments and either shows help, defers to an already running instance,
 * or runs the main window. The window is kept in SchedulerWindow so that arguments later handed
 * over through SignalExternalCommandLineArgs reach it. Both unhandled-exception paths show an
 * error window and end the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyriRen.Atlas6.CommonClient.Common;
using CyriRen.Atlas6.CommonClient.Scheduler;

namespace CyriRen.Atlas6.Scheduler.Shell
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ISingleInstanceApp
    {
        #region uniq data
        private const string Unique = "BC7B891F-1BCF-4315-B050-95B7DC3C82A6";
        private const string ShowFirstInstanceArgGuid = "24D38EA3-6EBE-4ABB-BCD2-F9EB7A61518F";
        #endregion 

        #region {get-set}
        private SchedulerMainWindow SchedulerWindow { get; set; }
        #endregion

        #region entry point
        [STAThread]
        public static void Main(string[] args)
        {
            // Registered before anything else so that failures during parsing or startup still
            // reach the error window.
            AppDomain.CurrentDomain.UnhandledException += OnAppDomainException;

            //register GUID for signaling to already started instance to display itself 
            ProgramInfo.WM_SHOWFIRSTINSTANCE = ProgramInfo.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|{0}", ShowFirstInstanceArgGuid + Environment.UserName);

            //command line processing
            List<string> commandArgs = Environment.GetCommandLineArgs().ToList();
            // Index 1 keeps the program path first, so ["app.exe", "-x"] becomes ["app.exe",
            // "-working", dir, "-x"]; this same list goes to the parser, the instance check and
            // the window.
            commandArgs.InsertRange(1, new [] {"-working", Environment.CurrentDirectory});
            CommandLineOptions argOptions = CommandLineOptions.Parse(commandArgs);

            if (argOptions.ShowHelp)
            {
                MessageBox.Show(
                    CommandLineOptions.GetHelp(),
                    "Help",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // check if not the first instance
            if (!SingleInstance<App>.InitializeAsFirstInstance(Unique, commandArgs))
                return;

            // nothing to start for shut-down option
            if (argOptions.ShutDown)
                return;

            var app = new App();

            SchedulerMainWindow schedulerWindow = new SchedulerMainWindow(commandArgs);
            schedulerWindow.InitializeComponent();           
            // Stored before Run so that arguments arriving while the app runs can be handed to
            // this window.
            app.SchedulerWindow = schedulerWindow;

            app.Run(schedulerWindow);

            // Runs only after Run returns, once the application has shut down.
            SingleInstance<App>.Cleanup();

        }
        #endregion

        #region overrides
        protected override void OnStartup(StartupEventArgs e)
        {
            Dispatcher.UnhandledException += OnDispatcherException;
            base.OnStartup(e);            
        }
        #endregion

        #region exception handling

        private static void OnAppDomainException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception ex = (Exception)args.ExceptionObject;
            ErrorWindow.Show(ex.Message, "AppDomain error", ex.ToString());
            // Exit code -2 marks an AppDomain failure, as opposed to -1 from the dispatcher
            // handler.
            Environment.Exit(-2);
        }

        private void OnDispatcherException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            ErrorWindow.Show(args.Exception.Message, "Dispatcher error", args.Exception.ToString());
            Environment.Exit(-1);

        }
        #endregion



        //Get arguments from second instance and than load them       
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            CommandLineOptions argOptions = CommandLineOptions.Parse(args);
            // Forwards to the window stored in Main, and the method then always reports true.
            SchedulerWindow.LoadCommandOptions(argOptions);

            return true;
        }

    }
}
