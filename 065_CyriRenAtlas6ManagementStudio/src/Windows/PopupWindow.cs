/*
 * Popup shell that WindowsManager creates. Every close, including the one from
 * WindowsManager.CloseWindow, passes through Window_Closing, where a view model implementing
 * IWindowSupport may veto it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CyriRen.Atlas6.Common.Interfaces;

namespace CyriRen.Atlas6.ManagementStudio.Windows
{
    public partial class PopupWindow
    {
        public PopupWindow()
        {
            InitializeComponent();
        }

        public void Window_Close(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var wnd = DataContext as IWindowSupport;
            if (wnd != null)
            {
                e.Cancel = !wnd.RequestClose();
            }
        }
    }
}
