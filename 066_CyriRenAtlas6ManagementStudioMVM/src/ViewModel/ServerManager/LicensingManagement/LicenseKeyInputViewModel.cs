/*
 * Backs a dialog for typing a license key by hand. OK is enabled only when the key is exactly 36
 * characters, with no other check on its content. Running it sends the key under
 * ManuallyAddLicenseKey and then true under CloseModalWindow, so listeners receive the key before
 * the dialog closes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class LicenseKeyInputViewModel : ViewModelBase
    {
        private NamedLicensesViewModel _namedLicensesVm;
        private string _licenseKey;

        public LicenseKeyInputViewModel(NamedLicensesViewModel namedLicensesVm)
        {
            _namedLicensesVm = namedLicensesVm;
            OkCommand = new RelayCommand(
                () =>
                {
                    MessengerInstance.Send(LicenseKey, Constants.MessageToken.ManuallyAddLicenseKey);
                    MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow);
                },
                () => !string.IsNullOrEmpty(LicenseKey) && LicenseKey.Length == 36);
        }

        public RelayCommand OkCommand { get; private set; }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set {
                // The value is stored as typed, without trimming, so surrounding spaces count
                // toward the 36 characters.
                if (_licenseKey != value)
                {
                    _licenseKey = value;
                    RaisePropertyChanged(() => LicenseKey);
                }
            }
        }
    }
}
