/*
 * Wraps one LicensePoolLicense for display. Allocated and AllocatedTo read from and write to the
 * wrapped object without raising PropertyChanged. IsActivated is held locally and does raise it.
 * UserName and DomainName are split out of AllocatedTo on every read.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class LicenseViewModel : ViewModelBase
    {
        private readonly LicensePoolLicense _license;
        private bool? _isActivated;

        /// <summary>
        /// With this constructor _license stays null, so only IsActivated and LicenseType can be
        /// used without reading it.
        /// </summary>
        public LicenseViewModel()
        {
        }


        public LicenseViewModel(LicensePoolLicense license)
        {
            _license = license;
        }

        public string LicenseKey => License.License.LicenseKey;
        public bool Allocated
        {
            get { return License.Allocated; }
            set { License.Allocated = value; }
        }
        public bool? IsActivated
        {
            get { return _isActivated; }
            set
            {
                if (_isActivated != value)
                {
                    _isActivated = value;
                    RaisePropertyChanged(() => IsActivated);
                }
            }
        }
        public string AllocatedTo
        {
            get { return License.AllocatedTo; }
            set { License.AllocatedTo = value; }
        }

        public string UserName
        {
            get
            {
                string u, d;
                // The split is done on each read and nothing is cached, so the result always
                // follows the current AllocatedTo.
                Helpers.GetUserNameAndDomainFromString(AllocatedTo, out u, out d);
                return u;
            }
        }

        public string DomainName
        {
            get
            {
                string u, d;
                Helpers.GetUserNameAndDomainFromString(AllocatedTo, out u, out d);
                return d;
            }
        }
        /// <summary>
        /// Returns the pool entry's LicenseType string. The settable LicenseType property below is
        /// a separate value.
        /// </summary>
        public string LicenseCapabilities => License.LicenseType;
        public string LicenseType { get; set; }
        public LicensePoolLicense License => _license;
        public bool DisableUpload => License.License.DisableUpload;
        /// <summary>
        /// Returns the license's DisableAutomation flag unchanged.
        /// </summary>
        public bool Scheduler => License.License.DisableAutomation;
    }
}
