using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Public members
        /// <summary>
        /// A static constructor runs before any window exists, so the dispatcher helper is set up
        /// on the UI thread first.
        /// </summary>
        static App()
        {
            DispatcherHelper.Initialize();
        }
        #endregion
        #region Private members

        /// <summary>
        /// Applies the command line; a command or a changed setting ends the program, otherwise
        /// the main window opens.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CommandLineProcess commandLineProcess = new CommandLineProcess(e.Args);
            if (commandLineProcess.Shutdown)
            {
                Shutdown();
                return;
            }
            new AtlasClientView().Show();
        }

        #endregion

    }
}
