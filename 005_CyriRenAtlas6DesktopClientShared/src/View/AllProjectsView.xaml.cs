/*
 * Shows an application-wide wait cursor while the view is built, then clears the override once it
 * has loaded.
 */
using System.Windows.Input;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for AllProjectsView.xaml
    /// </summary>
    public partial class AllProjectsView
    {
        public AllProjectsView()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            this.InitializeComponent();
            Loaded += (s,e)=>Mouse.OverrideCursor = null;
        }
    }
}
