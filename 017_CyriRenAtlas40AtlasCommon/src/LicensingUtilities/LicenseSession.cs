/*
 * Immutable, data-contract-serializable record of a licensed logon. The client session id is
 * passed to the base Session with a null second argument, and the user name, server session id and
 * logon time are kept here and exposed read-only.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.LicensingUtilities
{
    [DataContract]
    public class LicenseSession : Session
    {
        /// <summary>
        /// There are no setters, so the DataMember marks on these private readonly fields are what
        /// let the data-contract serializer write and restore them.
        /// </summary>
        [DataMember] private readonly string _userName;
        [DataMember] private readonly Guid _serverSessionId;
        [DataMember] private readonly DateTime _logonDateTime;

        public LicenseSession(Guid clientSessionId, string userName, Guid serverSessionId,
                              DateTime logonDateTime) : base(clientSessionId, null)
        {
            _userName = userName;
            _serverSessionId = serverSessionId;
            _logonDateTime = logonDateTime;
        }

        public Guid ServerSessionId
        {
            get { return _serverSessionId; }
        }

        public string UserName
        {
            get { return _userName; }
        }

        public DateTime LogonDateTime
        {
            get { return _logonDateTime; }
        }
    }
}
