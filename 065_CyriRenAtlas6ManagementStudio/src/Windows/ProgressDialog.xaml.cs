/*
 * Progress dialog that asks the shared progress view model to cancel its work whenever the window
 * closes.
 */
using System.ComponentModel;
using System.Windows;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel;

namespace CyriRen.Atlas6.ManagementStudio.Windows
{
  /// <summary>
  /// Interaction logic for ProgressDialog.xaml
  /// </summary>
  public partial class ProgressDialog  : Window
  {
    public ProgressDialog()
    {
      InitializeComponent();
    }

    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
      // The close itself is never cancelled here. Cancel runs only when the command currently
      // allows it.
      if (ViewModelLocator.ProgressDialogViewModelStatic.CancelCommand.CanExecute(null))
      {
        ViewModelLocator.ProgressDialogViewModelStatic.CancelCommand.Execute(null);
      }
    }

  }
}
