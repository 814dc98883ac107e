/*
 * Holds one logged-on user's server-side state: the credential values copied at logon, the client
 * session id that links it to the license records, an inactivity-reset timestamp and a per-company
 * cache of table access levels. It produces a ClientSession for the caller and a LicenseSession
 * for the license map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonServer
{
    [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.atlas-services.example/Atlas6")]
    public class ServerSession : CyriRen.Atlas6.Common.Session
    {
        private readonly string _machineUserName;
        private readonly string _machineUserDomainName;
        private readonly string _username;
        private readonly string _password;
        private readonly string _domain;
        /// <summary>
        /// Access levels keyed first by upper-cased company name, then by table id.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, int>> _userRights;
        private readonly Guid _clientSessionId;
        private readonly bool _isMobileSession;
        private readonly string _deviceName;

        public ServerSession(LogonCredential logonCredential)
        {
            _machineUserName = logonCredential.MachineUserName;
            _machineUserDomainName = logonCredential.MachineUserDomainName;
            _username = logonCredential.UserName;
            _password = logonCredential.Password;
            _domain = logonCredential.Domain;
            _clientSessionId = logonCredential.ClientSessionId;
            _userRights = new Dictionary<string, Dictionary<int, int>>();
            _isMobileSession = logonCredential.Mobile;
            _deviceName = logonCredential.DeviceName;
            // Because the stamp starts at now, the first inactivity reset from GetServerSession
            // comes only after a minute has passed since logon.
            LastUpdatedInactivityTimeout = DateTime.Now;
        }

        public string MachineUserName => _machineUserName;

        public string MachineUserDomainName => _machineUserDomainName;

        public string Username => _username;

        public string Password => _password;

        public string Domain => _domain;

        /// <summary>
        /// When true, the removal methods in ServerServiceBase skip the management service call.
        /// </summary>
        public bool Invalid { get; set; }

        public Guid ClientSessionId => _clientSessionId;

        public bool IsMobileSession => _isMobileSession;

        public string DeviceName => _deviceName;

        public DateTime LastUpdatedInactivityTimeout { get; set; }

        /// <summary>
        /// Returns null when nothing is recorded for the company or table. The company is
        /// upper-cased with the current culture, so "abc" and "ABC" share an entry; a null company
        /// throws NullReferenceException.
        /// </summary>
        public int? GetUserRights(string company, int tableId)
        {
            company = company.ToUpper();

            int? accessLevel = null;
            if (_userRights.ContainsKey(company) && _userRights[company].ContainsKey(tableId))
            {
                accessLevel = _userRights[company][tableId];
            }

            return accessLevel;
        }

        /// <summary>
        /// Creates the company's table map on first use and overwrites any earlier level for the
        /// same table.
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
            return new ClientSession(Id,
                serverCulture);
        }

        /// <summary>
        /// Passes the inherited Id alongside the client session id, linking the license record back
        /// to this session, and stamps it with the current local time.
        /// </summary>
        public LicenseSession GenerateLicenseSession()
        {
            return new LicenseSession(ClientSessionId, MachineUserName, MachineUserDomainName, Id,
                DateTime.Now, IsMobileSession, DeviceName);
        }
    }
}
