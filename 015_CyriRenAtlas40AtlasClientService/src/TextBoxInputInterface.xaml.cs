using System.Windows;

namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    /// <summary>
    /// Asks for a configuration name, showing the current one when there is one.
    /// </summary>
    public partial class TextBoxInputInterface : Window
    {
        public TextBoxInputInterface()
        {
            InitializeComponent();
        }

        private void Event_OK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
