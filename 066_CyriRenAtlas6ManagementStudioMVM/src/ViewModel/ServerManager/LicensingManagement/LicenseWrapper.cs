/*
 * Wraps a pool license so a list can show its key, capabilities and type as strings and track a
 * selection flag. Each text property reads through License.License on every get, and IsSelected
 * raises no change notification.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class LicenseWrapper
    {
        /// <summary>
        /// Internal, so instances can only be created inside this assembly.
        /// </summary>
        internal LicenseWrapper(LicensePoolLicense license)
        {
            License = license;
        }

        public bool IsSelected
        {
            get;
            set;
        }

        public LicensePoolLicense License { get; set; }

        public string LicenseKey
        {
            get { return License.License.LicenseKey; }
        }

        public string LicenseCapabilities
        {
            get { return Helpers.GetLicenseCapabilitiesString(License.License.LicenseCapabilities); }
        }

        public string LicenseType
        {
            get { return License.License.LicenseType.ToString(); }
        }
    }
}
