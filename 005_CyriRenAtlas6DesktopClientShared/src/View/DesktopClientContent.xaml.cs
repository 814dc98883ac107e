using System.Windows.Controls;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// The desktop client's content: its menu of presentation, version, page and workspace
    /// commands, the workspace and recent lists, the three panes and the tabs of the main view
    /// model.
    /// </summary>
    public partial class DesktopClientContent : UserControl
    {
        public DesktopClientContent()
        {
            InitializeComponent();
        }
    }
}
