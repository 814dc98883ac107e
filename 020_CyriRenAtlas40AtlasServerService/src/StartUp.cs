/*
 * Starts the program in one of two ways, chosen from the process arguments. With nothing beyond
 * the executable path it runs the WPF window frmMain. With any argument it hands the whole array
 * to CommandLineProcess, writing any exception to the event log and showing its message.
 * ConfigurationStatus lists the states a configuration entry can have.
 */
namespace CyriRen.Atlas40.AtlasServerServiceApp {
    using System;
    using System.Windows;
    using Atlas40.AtlasCommon;

    /// <summary>
    /// Startup
    /// </summary>
    internal class StartUp {
        /// <summary>
        /// Main entry point
        /// </summary>
        [STAThread]
        private static void Main() {
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            Application application;
            frmMain frmMain;

            // GetCommandLineArgs includes the program path as element 0, so a length of 1 means no
            // user arguments were given.
            if (commandLineArgs.Length.Equals(1)) {
                application = new Application();
                frmMain = new frmMain();
                application.Run(frmMain);
                return;
            }
            else {
                try {
                    new CommandLineProcess(commandLineArgs);
                }
                catch (Exception ex) {
                    AtlasEventLog.Write(string.Format("AtlasServerServiceApp.CommandLine exception : {0} /n/r {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty), System.Diagnostics.EventLogEntryType.Error);
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Collects info about Configuration
    /// </summary>
    public enum ConfigurationStatus {
        Active,
        Regular,
        NewEntry,
        Exported
    }
}
