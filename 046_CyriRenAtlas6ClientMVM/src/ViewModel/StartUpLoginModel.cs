/*
 * Supplies the pre-login state for the start screen: a "Get Started" title, a "Login" button and
 * the directory logon status.
 */
using CyriRen.Atlas6.Common.Config;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    public class StartUpLoginModel : ConnectionStateViewModelBase
    {
        public StartUpLoginModel(ServicesLogonStatusViewModel adLogonStatus, ClientConfig clientConfig)
        {
            // Setting the field first means the later AdLogonStatus assignment sees the same
            // value, so Set raises no change notification.
            _adLogonStatus = adLogonStatus;
            TitleStatusTxt = "Get Started";
            LogOnOffButtonContext = "Login";
            AdLogonStatus = adLogonStatus;
            ClientConfig = clientConfig;
        }

        public static StartUpLoginModel CreateSample()
        {
            // Sample data for the designer, built with a null status and a null configuration.
            return new StartUpLoginModel(null,null);
        }
    }
}
