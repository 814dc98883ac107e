/*
 * Code-behind for the view paired with EditParameterViewModel. Once loaded, it takes keyboard
 * focus. It turns Page Up and Page Down into the view model's previous and next commands, and
 * other keys pass through untouched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas6.Controls.Common;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.DocumentProperties.Parameters;

namespace CyriRen.Atlas6.Controls.DocumentProperties.Parameters
{
    [ViewModelDataType(typeof(EditParameterViewModel))]
    public partial class EditParameterView : UserControl
    {
        public EditParameterView()
        {
            InitializeComponent();
            // Keyboard.Focus only succeeds on a focusable element, so this must be set before the
            // Loaded handler runs. Holding focus lets tunnelling key events reach the override
            // below.
            Focusable = true;
            Loaded += (d, e) => Keyboard.Focus(this);
        }

        /// <summary>
        /// Page Up/Page Down step to the previous or next parameter when allowed. A step skips the
        /// base handler and marks the key handled, so it does not reach children.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Without an EditParameterViewModel as DataContext, no step happens and every key goes
            // to the base handler.
            var viewModel = DataContext as EditParameterViewModel;
            bool handled = false;
            if (viewModel != null)
            {
                if (e.Key == Key.PageUp)
                {
                    if (viewModel.PreviousCommand.CanExecute(null))
                    {
                        viewModel.PreviousCommand.Execute(null);
                        handled = true;
                    }
                }
                else if (e.Key == Key.PageDown && viewModel.NextCommand.CanExecute(null))
                {
                    viewModel.NextCommand.Execute(null);
                    handled = true;
                }
            }

            if (!handled)
            {
                base.OnPreviewKeyDown(e);
            }
            else
            {
                e.Handled = true;
            }
        }

    }
}
