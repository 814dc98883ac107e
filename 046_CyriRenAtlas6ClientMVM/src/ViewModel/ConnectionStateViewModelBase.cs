/*
 * Shared base for the view models that show connection state, holding the title, the logon button
 * content, the client configuration and the directory logon status.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.Config;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    public abstract class ConnectionStateViewModelBase : ViewModelBase
    {
        private string _titleStatusTxt;
        private string _logOnOffButtonTxt;
        private object _logOnOffButtonContext;
        /// <summary>
        /// Protected so derived constructors can assign it directly, which skips the change
        /// notification the AdLogonStatus setter raises.
        /// </summary>
        protected ServicesLogonStatusViewModel _adLogonStatus;

        /// <summary>
        /// Auto property, so changing the title after binding raises no notification.
        /// </summary>
        public string TitleStatusTxt { get; set; }

        public object LogOnOffButtonContext
        {
            get { return _logOnOffButtonContext; }
            set
            {
                Set(() => LogOnOffButtonContext, ref _logOnOffButtonContext, value);
            }
        }

        public ClientConfig ClientConfig { get; set; }

        public ServicesLogonStatusViewModel AdLogonStatus
        {
            get { return _adLogonStatus; }
            set
            {
                Set(() => AdLogonStatus, ref _adLogonStatus, value);
            }
        }
    }
}
