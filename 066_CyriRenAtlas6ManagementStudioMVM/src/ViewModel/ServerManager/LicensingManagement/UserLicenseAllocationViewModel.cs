/*
 * A bindable record of one license allocation: the key, allocation and activation flags, license
 * kind flags, the allocated-to account, the person's names, a capabilities text and a groups text.
 * Every settable property except LicenseType stores into its field and raises PropertyChanged only
 * when the value differs, so assigning the same value again is silent. UserName and DomainName
 * have no fields; they split AllocatedTo through Helpers on each read. Because the AllocatedTo
 * setter raises only its own name, bindings to those two derived properties are not told when it
 * changes. The class fills no values itself; callers set them.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class UserLicenseAllocationViewModel : ViewModelBase
    {
        /// <summary>
        /// All fields start at their defaults, with null strings and false flags, until a caller
        /// assigns them.
        /// </summary>
        private string _licenseKey;
        private bool _isAllocated;
        private bool _isActivated;
        private bool _isServer;
        private bool _isConcurrent;
        private bool _isDesigner;
        private string _allocatedTo;
        private string _firstName;
        private string _lastName;
        private string _displayName;
        private string _licenseCapabilities;
        private string _userGroups;



        /// <summary>
        /// Strings are compared by value, so assigning equal text from a different string instance
        /// raises no notification.
        /// </summary>
        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                if (_licenseKey != value)
                {
                    _licenseKey = value;
                    RaisePropertyChanged(() => LicenseKey);
                }
            }
        }

        public bool IsAllocated
        {
            get { return _isAllocated; }
            set
            {
                if (_isAllocated != value)
                {
                    _isAllocated = value;
                    RaisePropertyChanged(()=>IsAllocated);
                }
            }
        }

        public bool IsActivated
        {
            get { return _isActivated; }
            set
            {
                if (_isActivated != value)
                {
                    _isActivated = value;
                    RaisePropertyChanged(()=>IsActivated);
                }
            }
        }

        /// <summary>
        /// IsServer, IsConcurrent and IsDesigner are independent flags. Nothing here keeps them
        /// exclusive of each other, so more than one can be true.
        /// </summary>
        public bool IsServer
        {
            get { return _isServer; }
            set
            {
                if (_isServer != value)
                {
                    _isServer = value;
                    RaisePropertyChanged(()=>IsServer);
                }
            }
        }

        public bool IsConcurrent
        {
            get { return _isConcurrent; }
            set
            {
                if (_isConcurrent != value)
                {
                    _isConcurrent = value;
                    RaisePropertyChanged(()=>IsConcurrent);
                }
            }
        }

        public bool IsDesigner
        {
            get { return _isDesigner; }
            set
            {
                if (_isDesigner != value)
                {
                    _isDesigner = value;
                    RaisePropertyChanged(()=>IsDesigner);
                }
            }
        }

        /// <summary>
        /// The only source for UserName and DomainName. Changing it notifies under AllocatedTo
        /// alone.
        /// </summary>
        public string AllocatedTo
        {
            get { return _allocatedTo; }
            set
            {
                if (_allocatedTo != value)
                {
                    _allocatedTo = value;
                    RaisePropertyChanged(()=>AllocatedTo);
                }
            }
        }

        /// <summary>
        /// Computed on every read from the current AllocatedTo. How a null or undivided value is
        /// split is left to Helpers.GetUserNameAndDomainFromString.
        /// </summary>
        public string UserName
        {
            get
            {
                string u, d;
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
        /// FirstName and LastName are stored separately and never combined into DisplayName here.
        /// </summary>
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    RaisePropertyChanged(()=> FirstName);
                }
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    RaisePropertyChanged(()=> LastName);
                }
            }
        }

        /// <summary>
        /// A plain stored value. Unlike LicenseUserViewModel, it has no fallback to UserName when
        /// unset.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    RaisePropertyChanged(()=>DisplayName);
                }
            }
        }

        /// <summary>
        /// Stored as already formatted text; nothing in this class builds it from the IsServer,
        /// IsConcurrent or IsDesigner flags.
        /// </summary>
        public string LicenseCapabilities
        {
            get { return _licenseCapabilities; }
            set {
                if (_licenseCapabilities != value)
                {
                    _licenseCapabilities = value;
                    RaisePropertyChanged(()=>LicenseCapabilities);
                }
            }
        }

        /// <summary>
        /// An auto-property without notification, so a value changed after the view has bound to it
        /// is not pushed to the view.
        /// </summary>
        public string LicenseType { get; set; }

        /// <summary>
        /// Kept as a single string. Any joining of several groups into it is done by whoever sets
        /// it.
        /// </summary>
        public string UserGroups
        {
            get { return _userGroups; }
            set
            {
                if (_userGroups != value)
                {
                    _userGroups = value;
                    RaisePropertyChanged(() => UserGroups);
                }
            }
        }
    }
}
