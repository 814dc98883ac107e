namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for LoadedProjectView.xaml
    /// </summary>
    public partial class LoadedProjectView
    {
        /// <summary>
        /// Only loads the markup; this file adds no behaviour.
        /// </summary>
        public LoadedProjectView()
        {
            InitializeComponent();
        }
    }
}
