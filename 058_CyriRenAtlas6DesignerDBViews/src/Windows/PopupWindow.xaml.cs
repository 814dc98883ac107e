using System.ComponentModel;
using System.Windows.Input;
using CyriRen.Atlas6.Common.Interfaces;

namespace CyriRen.Atlas6.Designer.DB.Views.Windows
{
    /// <summary>
    /// Modal host for the designer's editor views (WindowsManager.CreateWindow); its data context
    /// may veto closing through IWindowSupport.
    /// </summary>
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
