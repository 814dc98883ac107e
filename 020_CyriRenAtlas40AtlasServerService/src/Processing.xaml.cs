using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasServerServiceApp
{
    /// <summary>
    /// Interaction logic for Processing.xaml
    /// Show the user what's happening on their server
    /// </summary>
    public partial class Processing
    {
        public Processing()
        {
            InitializeComponent();
            // The XAML title holds a {0} placeholder, so the version number is filled in here
            // after InitializeComponent loads it.
            Title = string.Format(Title, AtlasVersion.VersionNumber());
        }

        /// <summary>
        /// Change the process description
        /// </summary>
        public string ProcessDescription
        {
            // Write-only; callers set the current step text and never read it back.
            set { txtProcess.Text = value; }
        }

        /// <summary>
        /// The progress bar's value has changed. Refresh the UI
        /// </summary>
        private void ProgressValueChanged(object sender, RoutedPropertyChangedEventArgs<double> routedPropertyChangedEventArgs)
        {
            // deal with any threading issues
            Progress.Refresh();

            // look somewhat async - server runs too fast for UI to keep up
            System.Threading.Thread.Sleep(500);
        }
    }


}
