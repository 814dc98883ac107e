/*
 * Code-behind for the rename dialog view tied to RenameProjectViewModel. On load it puts the
 * keyboard focus in the file name box.
 */
using System.Windows;
using System.Windows.Controls;
using Controls=CyriRen.Atlas6.Controls;

using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for RenameProjectView.xaml
    /// </summary>
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.Dialog.RenameProjectViewModel))]
    public partial class RenameProjectView : UserControl
    {
        public RenameProjectView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Selecting all after focusing means the first keystroke replaces the whole current name
        /// instead of adding to it.
        /// </summary>
        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            FileNameTextBox.Focus();
            FileNameTextBox.SelectAll();
        }
    }
}
