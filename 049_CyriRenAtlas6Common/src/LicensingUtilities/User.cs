using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.LicensingUtilities
{
    /// <summary>
    /// Record of a user's licence session or licence check result, exposed through read-only
    /// properties and serialized from its private fields. The four constructors fill different
    /// subsets of fields. Fields a constructor skips keep their defaults: null, Guid.Empty,
    /// DateTime.MinValue, false. Validity is worked out from ReasonForInvalidity, and
    /// UserNameWithDomain feeds ToString.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class User
    {
        /// <summary>
        /// DataMember on private fields lets the data contract serializer set them directly,
        /// readonly ones included, without running a constructor.
        /// </summary>
        [DataMember] private readonly string _userName;
        [DataMember] private string _domainName;
        [DataMember] private readonly string _serverName;
        [DataMember] private readonly string _serverPort;
        [DataMember] private readonly DateTime _loginDateTime;
        [DataMember] private readonly string _licenseKey;
        [DataMember] private readonly bool _valid;
        [DataMember] private readonly string _reasonForInvalidity;
        [DataMember] private bool _concurrentUser;
        [DataMember] private readonly Guid _clientSessionId;
        [DataMember] private readonly Guid _serviceId;
        [DataMember] private DateTime? _expiryDate;
        [DataMember] private readonly string _deviceName;

        [DataMember] private string _firstName;
        [DataMember] private string _lastName;
        [DataMember] private string _email;

        // Used by CyriRen.Atlas6.ManagementStudio.MVM (066): names a user whose licence keys are released.
        public User(string userName, string domainName)
        {
            _userName = userName;
            _domainName = domainName;
        }

        /// <summary>
        /// Session form: it sets no invalidity reason, so Valid is true. deviceName and expiryDate
        /// are optional and default to null.
        /// </summary>
        public User(string userName, string domainName, string serverName, string serverPort, DateTime loginDateTime,
            string licenseKey, bool concurrentUser, Guid clientSessionId, Guid serviceId, string deviceName = null, DateTime? expiryDate = null)
        {
            _userName = userName;
            _domainName = domainName;
            _serverName = serverName;
            _serverPort = serverPort;
            _loginDateTime = loginDateTime;
            _licenseKey = licenseKey;
            _concurrentUser = concurrentUser;
            _clientSessionId = clientSessionId;
            _serviceId = serviceId;
            _deviceName = deviceName;
            _expiryDate = expiryDate;
        }

        // Constructor for invalid users
        public User(string userName, string domainName, string licenseKey, string reasonForInvalidity, bool concurrentUser, DateTime? expiryDate)
        {
            // Leaves server, port, login time and both Guids at their defaults. Valid still
            // depends only on reasonForInvalidity, so a null or empty reason makes this user
            // valid.
            _userName = userName;
            _domainName = domainName;
            _licenseKey = licenseKey;
            _reasonForInvalidity = reasonForInvalidity;
            _concurrentUser = concurrentUser;
            _expiryDate = expiryDate;
        }

        /// <summary>
        /// Same as the previous invalid-user form, with first name, last name and email added.
        /// </summary>
        public User(string userName, string domainName, string licenseKey, string reasonForInvalidity, bool concurrentUser, DateTime? expiryDate, string firstName, string lastName, string email)
        {
            _userName = userName;
            _domainName = domainName;
            _licenseKey = licenseKey;
            _reasonForInvalidity = reasonForInvalidity;
            _concurrentUser = concurrentUser;
            _expiryDate = expiryDate;

            _firstName = firstName;
            _lastName = lastName;
            _email = email;
        }

        public string UserName
        {
            get { return _userName; }
        }

        public string DomainName
        {
            get { return _domainName; }
        }

        public string ServerName
        {
            get { return _serverName; }
        }

        public string ServerPort
        {
            get { return _serverPort; }
        }

        public DateTime LoginDateTime
        {
            get { return _loginDateTime; }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
        }

        /// <summary>
        /// True when ReasonForInvalidity is null or empty.
        /// </summary>
        public bool Valid
        {
            get { return String.IsNullOrEmpty(ReasonForInvalidity); }
        }

        public string ReasonForInvalidity
        {
            get { return _reasonForInvalidity; }
        }

        public bool ConcurrentUser
        {
            get { return _concurrentUser; }
        }

        public DateTime? ExpiryDate
        {
            get { return _expiryDate; }
        }

        public Guid ClientSessionId
        {
            get { return _clientSessionId; }
        }

        public Guid ServiceId
        {
            get { return _serviceId; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
        }

        /// <summary>
        /// Returns user@domain when the domain has non-whitespace text, otherwise the bare user
        /// name. For example, ("user1", "CORP") gives user1@CORP, and ("user1", " ") gives user1.
        /// </summary>
        public string UserNameWithDomain
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(DomainName))
                {
                    return String.Format("{0}@{1}", UserName, DomainName);
                }
                return UserName;
            }
        }

        public string FirstName
        {
            get { return _firstName; }
        }

        public string LastName
        {
            get { return _lastName; }
        }

        public string Email
        {
            get { return _email; }
        }

        /// <summary>
        /// String formatting of a User shows UserNameWithDomain.
        /// </summary>
        public override string ToString()
        {
            return UserNameWithDomain;
        }
    }
}
