/*
 * Holds the server-side state of one logged-on user: identity strings, the linked client session
 * id, an invalid flag, and a table of access levels per company and table id. UpdateUserRights
 * fills that table and GetUserRights reads it. Both upper-case the company, so callers may pass it
 * in any case. GenerateClientSession and GenerateLicenseSession derive the client-facing and
 * licensing views of this session from its own fields and the base Id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;

namespace CyriRen.Atlas40.AtlasCommon.Server
{
    [DataContract]
    public class ServerSession : Session
    {
        /// <summary>
        /// None of these fields carry DataMember, so under the class's data contract they are not
        /// serialized; only base-class members can be.
        /// </summary>
        private readonly string _machineUserName;
        private readonly string _username;
        private readonly string _domain;
        /// <summary>
        /// Outer key is the upper-cased company, inner key is the table id, and the value is the
        /// stored access level.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, int>> _userRights;
        private readonly Guid _clientSessionId;
        private bool _invalid;

        public ServerSession(string machineUserName, string username, string domain, Guid clientSessionId)
        {
            _machineUserName = machineUserName;
            _username = username;
            _domain = domain;
            _clientSessionId = clientSessionId;
            _userRights = new Dictionary<string, Dictionary<int, int>>();
        }

        public string MachineUserName
        {
            get { return _machineUserName; }
        }

        public string Username
        {
            get { return _username; }
        }

        public string Domain
        {
            get { return _domain; }
        }

        public bool Invalid
        {
            get { return _invalid; }
            set { _invalid = value; }
        }

        public Guid ClientSessionId
        {
            get { return _clientSessionId; }
        }

        /// <summary>
        /// Returns null when no level was recorded, for example after UpdateUserRights("dat", 10,
        /// 3): GetUserRights("DAT", 10) gives 3 and GetUserRights("dat", 11) gives null. A null
        /// company throws at ToUpper.
        /// </summary>
        public int? GetUserRights(string company, int tableId)
        {
            company = company.ToUpper();

            int? userRights = null;

            if (_userRights.ContainsKey(company) && _userRights[company].ContainsKey(tableId))
            {
                userRights = _userRights[company][tableId];
            }

            return userRights;
        }

        /// <summary>
        /// Creates the company's inner table on first use. The indexer assignment then adds the
        /// table id or overwrites an earlier level for it.
        /// </summary>
        public void UpdateUserRights(string company, int tableId, int accessLevel)
        {
            company = company.ToUpper();

            if (!_userRights.ContainsKey(company))
            {
                _userRights.Add(company, new Dictionary<int, int>());
            }

            _userRights[company][tableId] = accessLevel;
        }

        public ClientSession GenerateClientSession(CultureInfo serverCulture)
        {
            // Id and Language come from the base Session, so the client session shares this
            // session's id.
            return new ClientSession(Id, serverCulture, Language);
        }

        public LicenseSession GenerateLicenseSession()
        {
            // Maps ClientSessionId to the client id, the machine user name (not Username) to the
            // user name, and this session's Id to the server id. The logon time is the local time
            // at the moment of the call.
            return new LicenseSession(ClientSessionId, MachineUserName, Id, DateTime.Now);
        }
    }
}
