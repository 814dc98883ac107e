/*
 * Generic OK/Cancel dialog shell. The Close command and the Cancel button both just call Close.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CyriRen.Atlas6.Common.Interfaces;

namespace CyriRen.Atlas6.ManagementStudio.Windows
{
  // View shell (generic) to display OK and CANCEL button..

  public partial class OkOrCancelEditWnd
  {
    public OkOrCancelEditWnd()
    {
      InitializeComponent();
    }

    public void Window_Close(object sender, ExecutedRoutedEventArgs e)
    {
      Close();
    }

    private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      var wnd = DataContext as IWindowSupport;
      if (wnd != null)
      {
        // A DataContext implementing IWindowSupport can veto any close by returning false from
        // RequestClose; any other DataContext never blocks it.
        e.Cancel = !wnd.RequestClose();
      }
    }
  }
}
