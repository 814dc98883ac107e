/*
 * Backs a modal dialog that asks for an email address for a given user name. OK is enabled only
 * for a non-empty address that passes Helpers.IsEmailValidFormat, and running it just sends true
 * under CloseModalWindow, leaving the entered address on Eddress.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class EnterEmailViewModel : ViewModelBase
    {
        private string _username;
        private string _eddress = "";

        public EnterEmailViewModel(string username)
        {
            _username = username;

            OkCommand = new RelayCommand(() => MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow),
                () => !string.IsNullOrEmpty(Eddress) && Helpers.IsEmailValidFormat(_eddress));
        }

        public RelayCommand OkCommand { get; private set; }

        public string Eddress
        {
            get { return _eddress; }
            set
            {
                if (_eddress != value)
                {
                    _eddress = value == null ? "" : value.Trim();
                    RaisePropertyChanged(() => Eddress);
                }
            }
        }

        public string Usersname
        {
            get { return _username; }
        }
    }
}
