/*
 * Holds one service's row in a license-allocation view: its identity, names, platform, assigned
 * license key and activation state, with change notification for data binding. HasLicense,
 * CanActivate, CanClear and ServiceTypeName are computed from backing fields, so the setters that
 * change those fields also raise notifications for the computed properties. Setters that store a
 * value compare first and notify only when it changes.
 */
using GalaSoft.MvvmLight;
using System;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class ServerLicenseAllocationViewModel : ViewModelBase
    {
        /// <summary>
        /// Three-state activation flag; null counts as not activated wherever CanActivate reads it.
        /// </summary>
        private bool? _activated;
        private bool _isChecked;
        private string _licenseKey;

        private string _serviceName;
        private DataPlatform _serviceType;
        private string _serviceTypeDescription;
        private string _licenseType;
        private DataPlatform _dataPlatform;

        public Guid ServiceId { get; set; }

        public string LicenseKey
        {
            get { return _licenseKey; }
            // A new key changes every key-derived flag, so all three are re-announced along with
            // the key itself.
            set
            {
                if (_licenseKey != value)
                {
                    _licenseKey = value;
                    RaisePropertyChanged(() => LicenseKey);
                    RaisePropertyChanged(() => HasLicense);
                    RaisePropertyChanged(() => CanActivate);
                    RaisePropertyChanged(() => CanClear);
                }
            }
        }

        public bool HasLicense
        {
            // False for both a null and an empty key.
            get { return !string.IsNullOrEmpty(_licenseKey); }
            // The assigned value is discarded; setting it only re-raises the notification so
            // bindings re-read the computed getter. The CanActivate and CanClear setters work the
            // same way.
            set
            {
                RaisePropertyChanged(() => HasLicense);
            }
        }

        public bool CanActivate
        {
            // Example: key "A" with IsActivated null or false gives true; with IsActivated true,
            // or with no key, it gives false.
            get { return HasLicense && !(IsActivated ?? false); }
            set
            {
                RaisePropertyChanged(() => CanActivate);
            }
        }

        public bool? IsActivated
        {
            get { return _activated; }
            set
            {
                if (_activated != value)
                {
                    _activated = value;
                    // Changing activation can flip CanActivate for a row with a key, so the
                    // dependent flags are re-announced after the value is stored.
                    RaisePropertyChanged(() => IsActivated);
                    RaisePropertyChanged(() => CanActivate);
                    RaisePropertyChanged(() => CanClear);
                }
            }
        }

        public bool CanClear
        {
            get { return HasLicense; }
            set
            {
                RaisePropertyChanged(() => CanClear);
            }
        }

        public string ServiceTypeName
        {
            // Enum name of the platform, recomputed on each get; the DataPlatform setter raises
            // its notification.
            get { return _dataPlatform.ToString(); }
        }

        public string ServiceTypeDescription
        {
            get { return _serviceTypeDescription; }
            set
            {
                if (_serviceTypeDescription != value)
                {
                    _serviceTypeDescription = value;
                    RaisePropertyChanged(() => ServiceTypeDescription);
                }
            }
        }

        public string LicenseType
        {
            get { return _licenseType; }
            set
            {
                if (_licenseType != value)
                {
                    _licenseType = value;
                    RaisePropertyChanged(() => LicenseType);
                }
            }
        }

        public DataPlatform DataPlatform
        {
            get { return _dataPlatform; }
            set
            {
                if (_dataPlatform != value)
                {
                    _dataPlatform = value;
                    RaisePropertyChanged(() => DataPlatform);
                    RaisePropertyChanged(() => ServiceTypeName);
                }
            }
        }

        public string ServiceName
        {
            get { return _serviceName; }
            set
            {
                if (_serviceName != value)
                {
                    _serviceName = value;
                    RaisePropertyChanged(() => ServiceName);
                }
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged(() => IsChecked);
                }
            }
        }

        /// <summary>
        /// Shows the service name, which is null until ServiceName is set.
        /// </summary>
        public override string ToString()
        {
            return _serviceName;
        }
    }
}
