/*
 * Code-behind for the view paired with EditFieldViewModel. It focuses itself once loaded and maps
 * Page Up and Page Down to the view model's previous and next commands.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Inspectors.Cache;

namespace CyriRen.Atlas6.Controls.Inspectors.CacheInspector
{
    /// <summary>
    /// Interaction logic for EditFieldView.xaml
    /// </summary>
    [ViewModelDataType(typeof(EditFieldViewModel))]
    public partial class EditFieldView : UserControl
    {
        public EditFieldView()
        {
            InitializeComponent();
            Focusable = true;
            Loaded += (d, e) => Focus();
            PreviewKeyDown += OnUserKeyDown;
        }

        /// <summary>
        /// The key is never marked handled, so even after a step it still travels on to child
        /// controls. A step the command refuses is simply skipped.
        /// </summary>
        void OnUserKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = DataContext as EditFieldViewModel;
            if (viewModel != null)
            {
                if (e.Key == Key.PageUp && viewModel.PreviousCommand.CanExecute(null))
                {
                    viewModel.PreviousCommand.Execute(null);
                }
                else if (e.Key == Key.PageDown && viewModel.NextCommand.CanExecute(null))
                {
                    viewModel.NextCommand.Execute(null);
                }
            }
        }
    }
}
