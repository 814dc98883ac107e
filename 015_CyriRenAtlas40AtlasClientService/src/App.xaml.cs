using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace CyriRen.Atlas40.AtlasClientServiceApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Public members
        /// <summary>
        /// A static constructor runs before any window exists, so the dispatcher helper is set up
        /// on the UI thread first.
        /// </summary>
        static App()
        {
            DispatcherHelper.Initialize();
        }
        #endregion
        #region Private members

        #endregion

    }
}
