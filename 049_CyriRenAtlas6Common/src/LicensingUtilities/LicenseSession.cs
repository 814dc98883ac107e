namespace CyriRen.Atlas6.Common.LicensingUtilities
{
    using System;
    using System.Runtime.Serialization;
    using CyriRen.Atlas6.Common.Exceptions;
    using CyriRen.Atlas6.Common.PCL;

    /// <summary>
    /// A session object describing a license use
    /// </summary>
    [DataContract(Name = "LicenseSession", Namespace = "http://schemas.vendor.example/Atlas6")]
    public class LicenseSession : Session
    {
        /// <summary>
        /// The user name the session is running under
        /// </summary>
        [DataMember]
        private readonly string _userName;
        /// <summary>
        /// The machine user's domain name the session is running under
        /// </summary>
        [DataMember]
        private readonly string _domainName;
        /// <summary>
        /// The service session the client session is piggybacking on
        /// </summary>
        [DataMember]
        private readonly Guid _serverSessionId;
        /// <summary>
        /// The date and time the client session logged on
        /// </summary>
        [DataMember]
        private readonly DateTime _logonDateTime;
        /// <summary>
        /// Whether this is a mobile session
        /// </summary>
        [DataMember]
        private readonly bool _mobile;
        /// <summary>
        /// The mobile client device name
        /// </summary>
        [DataMember]
        private readonly string _deviceName;
        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="clientSessionId">The client session id</param>
        /// <param name="userName">The user name of the client session</param>
        /// <param name="domainName">The domain name of the client session</param>
        /// <param name="serverSessionId">The actual service session id that the client session is piggybacking on</param>
        /// <param name="logonDateTime">The date and time the client session logged on</param>
        /// <param name="mobile">Mobile session</param>
        /// <param name="deviceName">The client device name</param>
        public LicenseSession(Guid clientSessionId, string userName, string domainName, Guid serverSessionId, 
            DateTime logonDateTime, bool mobile = false, string deviceName = null)
            : base(clientSessionId)
        {
            // The client session id goes to the Session base. serverSessionId is a separate id,
            // the one the client session shares.
            this._userName = userName;
            this._domainName = domainName;
            this._serverSessionId = serverSessionId;
            this._logonDateTime = logonDateTime;
            // The two optional values are independent. A device name may be set on a session that
            // is not marked mobile.
            this._mobile = mobile;
            this._deviceName = deviceName;
        }
        /// <summary>
        /// The actual service session id that the client session is piggybacking on
        /// </summary>
        public Guid ServerSessionId { get { return _serverSessionId; } }
        /// <summary>
        /// The machine user's user name the session is running under
        /// </summary>
        public string UserName { get { return _userName; } }
        /// <summary>
        /// The machine user's domain name the session is running under
        /// </summary>
        public string DomainName { get { return _domainName; } }
        /// <summary>
        /// The date and time the client session logged on
        /// </summary>
        public DateTime LogonDateTime { get { return _logonDateTime; } }
        /// <summary>
        /// Whether this is a mobile session
        /// </summary>
        public bool IsMobileSession { get { return _mobile; } }
        /// <summary>
        /// The client device name
        /// </summary>
        public string DeviceName { get { return _deviceName; } }

        /// <summary>
        /// Returns the user's account name with the domain appended
        /// </summary>
        public string UserNameWithDomain
        {
            get
            {
                // A whitespace-only domain counts as absent. "jsmith" with "CORP" gives
                // "jsmith@CORP". "jsmith" with "  " gives "jsmith". A null user name with "CORP"
                // gives "@CORP", because string.Format renders null as empty.
                if (!string.IsNullOrWhiteSpace(_domainName))
                {
                    return string.Format("{0}@{1}", _userName, _domainName);
                }
                // Returns null when the user name is null and there is no domain.
                return _userName;
            }
        }
    }
}
