/*
 * Picks the startup mode from the command-line arguments: with none it shows the wizard, and with
 * any it runs the command-line processor and then ends the process.
 */
namespace CyriRen.Atlas6.Designer.DB
{

    public partial class App
    {
        #region Private Methods

        /// <summary>
        /// Handles the Startup event of the application.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.StartupEventArgs"/> instance containing the event data.</param>
        void ApplicationStartup(object sender, System.Windows.StartupEventArgs e)
        {
            if (e.Args.Length.Equals(0))
            {
                CyriRen.Atlas6.Designer.DB.Views.DbConfigWizard.ShowWizard(this);
            }
            else
            {
                try
                {
                    // The constructor does all the work, and the created instance is discarded.
                    new CyriRen.Atlas6.Designer.DB.MVM.CommandLineProcess(e.Args);
                }
                catch (System.Exception ex)
                {
                    // The exception is not rethrown. Its message, plus the inner exception's
                    // message when there is one, is logged as an error entry.
                    Common.AtlasEventLog.Write(
                        string.Format("Designer.DB.CommandLine exception : {0} \r\n {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty),
                        System.Diagnostics.EventLogEntryType.Error);
                }
                finally
                {
                    // The process exits with code 0 whether processing succeeded or failed, so
                    // callers cannot tell the two apart by the exit code.
                    System.Environment.Exit(0);
                }
            }
        }

        #endregion
    }
}
