/*
 * Starts the licensing app. EntryPoint.Main first applies any command-line settings through
 * CommandLineProcess and stops there if that asks for shutdown. Otherwise SingleInstanceManager,
 * built on the Visual Basic single-instance base, lets only one process run. The first launch
 * creates a SingleInstanceApplication that shows the ServerLicensingWindow. Later launches are
 * passed to that running process, where a lone "shutdown" argument ends it and anything else
 * brings its window to the front.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasServerLicensingApp
{
    public class App : System.Windows.Application
    {
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            CyriRen.Atlas40.AtlasServerLicensingApp.App app = new CyriRen.Atlas40.AtlasServerLicensingApp.App();
            app.Run();
        }

        public class EntryPoint
        {
            [STAThread]
            public static void Main(string[] args)
            {
                CommandLineProcess commandLine = new CommandLineProcess(args);
                if (!commandLine.Shutdown)
                {
                    SingleInstanceManager manager = new SingleInstanceManager();
                    manager.Run(args);
                }
            }
        }

        public class SingleInstanceManager : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
        {
            SingleInstanceApplication app = null;
         
            public SingleInstanceManager()
            {
                // Makes later launches call OnStartupNextInstance in the running process instead
                // of starting a second copy.
                IsSingleInstance = true;
            }
         
            protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
            {
                // First time app is launched
                if (!ShutdownCommand(eventArgs.CommandLine))
                {
                    app = new SingleInstanceApplication();
                    app.Run();
                }
                // Run blocks until the WPF app shuts down; returning false then tells the base
                // class not to go on with its own startup.
                return false;
            }
         
            protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs eventArgs)
            {
                base.OnStartupNextInstance(eventArgs);
                if (ShutdownCommand(eventArgs.CommandLine))
                {
                    app.Shutdown(0);    // Runtime shutdown
                }
                else
                {
                    app.Activate(); // Just activate
                }
            }
         
            static bool ShutdownCommand(ReadOnlyCollection<string> commandLine)
            {
                // True only for exactly one argument equal to "shutdown" in any case: "Shutdown"
                // matches, but "shutdown" followed by another argument does not.
                return (commandLine.Count.Equals(1) && commandLine[0].ToLower().Equals("shutdown"));
            }
        }

        public class SingleInstanceApplication : System.Windows.Application
        {
            public SingleInstanceApplication()
            {
                // Captures the dispatcher of the thread that will own the window, so MvvmLight
                // code can marshal work back to it; it runs before OnStartup creates the window.
                GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
                ResourceDictionary dict = new ResourceDictionary();
                dict.Source = new Uri("Resources/Resources.xaml", UriKind.Relative);
                System.Windows.Application.Current.Resources = dict;
            }

            protected override void OnStartup(StartupEventArgs e)
            {
                base.OnStartup(e);
                // With explicit shutdown, closing or hiding the window does not end the process;
                // only a Shutdown call does, such as the one made for a later "shutdown" launch.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                MainWindow = new ServerLicensingWindow();
                MainWindow.Show();
            }
         
            public void Activate()
            {
                MainWindow.Activate();
            }
        }
    }
}
