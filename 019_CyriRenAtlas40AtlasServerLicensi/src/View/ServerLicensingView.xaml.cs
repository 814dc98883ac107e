namespace CyriRen.Atlas40.AtlasServerLicensingApp.View
{
    using CyriRen.Atlas40.AtlasCommonClient.WPF;

    /// <summary>
    /// Interaction logic for ServerLicensingView.xaml
    /// </summary>
    public partial class ServerLicensingView : ViewBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerLicensingView" /> class.
        /// </summary>
        public ServerLicensingView()
        {
            // Builds the tabs and named grids and buttons declared in the markup; they exist only
            // after this call.
            this.InitializeComponent();
        }
    }
}
