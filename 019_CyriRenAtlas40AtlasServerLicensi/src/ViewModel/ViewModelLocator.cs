/*
 * Keeps one ServerLicensingViewModel in a static field, shared by every locator instance and
 * static caller, and creates it when a locator is constructed or on first access. The instance
 * property forwards to the static one for bindings. Cleanup calls the view model's Cleanup and
 * clears the field, so the next access builds a fresh instance.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
namespace CyriRen.Atlas40.AtlasServerLicensingApp.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        private static ServerLicensingViewModel _serverLicensingViewModel;

        public ViewModelLocator()
        {

            CreateServerLicensingViewModel();
        }

        public static ServerLicensingViewModel ServerLicensingViewModelStatic
        {
            get
            {
                // Recreates the view model after Cleanup has cleared it.
                if (_serverLicensingViewModel == null)
                {
                    CreateServerLicensingViewModel();
                }
                return _serverLicensingViewModel;
            }
        }
        public ServerLicensingViewModel ServerLicensingViewModel
        {
            get
            {
                return ServerLicensingViewModelStatic;
            }
        }

        public static void ClearServerLicensingViewModel()
        {
            _serverLicensingViewModel.Cleanup();
            _serverLicensingViewModel = null;
        }
        public static void CreateServerLicensingViewModel()
        {
            // The guard keeps repeated calls from replacing the existing instance.
            if (_serverLicensingViewModel == null)
            {
                _serverLicensingViewModel = new ServerLicensingViewModel();

            }
        }
        


        public static void Cleanup()
        {
            ClearServerLicensingViewModel();
        }
    }
}
