using System.Windows;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared
{
    /// <summary>
    /// The desktop client's window: it shows the main view model's content and is the owner of
    /// the dialogs the view opens.
    /// </summary>
    public partial class MainWindow : Window, IMainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public void CloseWindow()
        {
            Close();
        }

        public void SetWindowOwner(object childOwner)
        {
            var child = childOwner as Window;
            if (child != null)
            {
                child.Owner = this;
            }
        }
    }
}
