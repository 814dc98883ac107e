using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// <para>
    /// Use the <strong>mvvmlocatorproperty</strong> snippet to add ViewModel properties to this locator.
    /// </para>
    /// <para>
    /// You can also use Blend to do all this with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm/getstarted
    /// </para>
    /// </summary>
    public class ViewModelLocator
    {
        static ViewModelLocator()
        {
            // The static constructor runs before the first member access, so the locator provider
            // is set before MainViewModelStatic resolves.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            
            // Registered as a SimpleIoc singleton, so every caller shares the same MainViewModel
            // instance.
            SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel MainViewModel
        {
            get {
                return MainViewModelStatic;
            }
        }

        public static MainViewModel MainViewModelStatic
        {
            get {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }
    }
}
