/*
 * Window for editing preferences. The constructor loads the XAML layout, and closing the window
 * clears the shared preferences view model through ViewModelLocator.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel;


namespace CyriRen.Atlas.DBDesigner.View
{
    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>
    public partial class Preferences : Window
    {
        public Preferences()
        {
            InitializeComponent();
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ViewModelLocator.ClearPreferencesViewModel();
        }
    }
}
