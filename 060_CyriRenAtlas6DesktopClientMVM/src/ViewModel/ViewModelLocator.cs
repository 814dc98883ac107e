using CyriRen.Atlas6.DesktopClient.MVM.ViewModel;
using CommonServiceLocator;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    /// <summary>
    /// Provides an entry point for the bindings to the main view model.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Resolves from the global service locator each time, so the container must be set up
        /// before any binding reads it.
        /// </summary>
        public static MainViewModel MainViewModelStatic
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }
    }
}
