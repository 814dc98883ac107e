using System.Windows;

namespace CyriRen.Atlas6.DocumentationBuilder
{
    /// <summary>
    /// The documentation builder's start: opens the main window.
    /// </summary>
    public partial class App : Application
    {
        private void OnAppStartup(object sender, StartupEventArgs e)
        {
            new MainWindow().Show();
        }
    }
}
