/*
 * Window for creating a new project. The constructor loads the XAML layout, and closing the window
 * clears the shared new-project view model through ViewModelLocator.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel;


namespace CyriRen.Atlas.DBDesigner.View
{
    /// <summary>
    /// Interaction logic for NewProject.xaml
    /// </summary>
    public partial class NewProject : Window
    {
        public NewProject()
        {
            InitializeComponent();
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ViewModelLocator.ClearNewProjectViewModel();
        }
    }
}
