/*
 * WPF control whose one handler keeps the selected item of the list lst, defined in XAML, scrolled
 * into view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager;

namespace CyriRen.Atlas6.Controls.Wizards.SnippetsManager
{
    /// <summary>
    /// Interaction logic for WorkspaceFolderSelectorView.xaml
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.SnippetsManager.WorkspaceFolderSelectorViewModel))]
    public partial class WorkspaceFolderSelectorView : UserControl
    {
        public WorkspaceFolderSelectorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the selection from lst itself rather than from the event args.
        /// </summary>
        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = lst.SelectedItem;
            // SelectedItem is null when nothing is selected, and scrolling is skipped in that
            // case.
            if (selectedItem != null)
                lst.ScrollIntoView(selectedItem);
        }
    }
}
