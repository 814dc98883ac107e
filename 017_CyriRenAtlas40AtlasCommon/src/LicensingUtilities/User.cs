/*
 * Data contract describing either a licensed user's session or the outcome of a license check,
 * serialized through its private fields. One constructor records a logged-in session with server,
 * port, login time and client session id. The other records a validation result with a reason and
 * an expiry date. Fields the chosen constructor does not set keep their defaults: null,
 * DateTime.MinValue or Guid.Empty. Valid is derived from ReasonForInvalidity rather than stored.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.LicensingUtilities
{
    [DataContract]
    public class User
    {
        /// <summary>
        /// Session form. ReasonForInvalidity stays null, so Valid is true, and ExpiryDate stays
        /// null.
        /// </summary>
        public User(string userName, string serverName,
            string serverPort, DateTime loginDateTime, string licenseKey, bool concurrentUser, Guid clientSessionId)
        {
            _userName = userName;
            _serverName = serverName;
            _serverPort = serverPort;
            _loginDateTime = loginDateTime;
            _licenseKey = licenseKey;
            _concurrentUser = concurrentUser;
            _clientSessionId = clientSessionId;
        }

        /// <summary>
        /// Result form. ServerName and ServerPort are null, LoginDateTime is DateTime.MinValue and
        /// ClientSessionId is Guid.Empty. A null or empty reason still yields Valid == true.
        /// </summary>
        public User(string userName, string licenseKey, string reasonForInvalidity, bool concurrentUser, DateTime? expiryDate)
        {
            _userName = userName;
            _licenseKey = licenseKey;
            _reasonForInvalidity = reasonForInvalidity;
            _concurrentUser = concurrentUser;
            _expiryDate = expiryDate;
        }

        public string UserName
        {
            get { return _userName; }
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
        /// Computed on each read from the serialized reason, so it stays consistent after
        /// deserialization.
        /// </summary>
        public bool Valid
        {
            get
            {
                return String.IsNullOrEmpty(ReasonForInvalidity);
            }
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

        /// <summary>
        /// DataContractSerializer writes these private fields directly, so the wire format comes
        /// from the fields and not from the read-only properties.
        /// </summary>
        [DataMember]
        private readonly string _userName;
        [DataMember]
        private readonly string _serverName;
        [DataMember]
        private readonly string _serverPort;
        [DataMember]
        private readonly DateTime _loginDateTime;
        [DataMember]
        private readonly string _licenseKey;
        [DataMember]
        private readonly bool _valid;
        [DataMember]
        private readonly string _reasonForInvalidity;
        [DataMember]
        private bool _concurrentUser;
        [DataMember]
        private readonly Guid _clientSessionId;
        [DataMember]
        private DateTime? _expiryDate;
    }
}
