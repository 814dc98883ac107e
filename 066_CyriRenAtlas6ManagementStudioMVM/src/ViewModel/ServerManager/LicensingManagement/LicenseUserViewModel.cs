/*
 * Wraps one licensing User as a row in the users list. Most properties read straight through to
 * the wrapped User. DisplayName, LicenseCapabilities, LicenseType, ServiceName and IsChecked are
 * held here instead, and AllUsersViewModel fills all of them except ServiceName.
 */
using System;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.LicensingUtilities;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class LicenseUserViewModel : ViewModelBase
    {
        private readonly User _user;
        private string _displayName;

        public LicenseUserViewModel()
        {
            // Gives the read-through properties an empty User to read, so they do not meet a null
            // _user.
            _user = new User("", "", "", "", false, null);
        }


        public LicenseUserViewModel(User user)
        {
            _user = user;
        }

        /// <summary>
        /// Lets controls that show the object as text display the same name as the DisplayName
        /// binding.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        public string DisplayName
        {
            // Falls back to UserName while no name has been set, and again after null is assigned.
            get { return _displayName ?? UserName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    RaisePropertyChanged(()=>DisplayName);
                }
            }
        }

        public string UserName => _user.UserName;
        public string DomainName => _user.DomainName;
        public string ServerName => _user.ServerName;
        public string ServiceName { get; set; }
        public string ServerPort => _user.ServerPort;
        public DateTime LoginDateTime => _user.LoginDateTime;
        public string LicenseKey => _user.LicenseKey;
        public string LicenseCapabilities { get; set; }
        public string LicenseType { get; set; }
        public bool ConcurrentUser => _user.ConcurrentUser;
        public Guid ClientSessionId => _user.ClientSessionId;
        public bool Valid => _user.Valid;
        public string Reason => _user.ReasonForInvalidity;
        public DateTime? ExpiryDate => _user.ExpiryDate;

        public User User => _user;


        private bool _isChecked;
        public const string IsCheckedPropertyName = "IsChecked";
        /// <summary>
        /// AllUsersViewModel reads this flag to decide which rows to delete and whether
        /// DeleteCommand can run.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged(IsCheckedPropertyName);
                }
            }
        }
    }
}
