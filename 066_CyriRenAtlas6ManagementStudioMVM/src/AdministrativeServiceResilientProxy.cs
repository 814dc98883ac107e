/*
 * Lets callers use IAdministrativeService and ICommonServerService through one object built on
 * ResilientProxy over AdministrativeServiceClient. The constructor keeps the server name, port,
 * domain, user name and password in readonly fields and creates the client from them straight
 * away. When the base class's fault hook runs, the current client is closed and a new one is built
 * from those same stored values. Because the fields are readonly, the connection settings cannot
 * change for the life of the object. The forwarding members read Proxy each time they are called,
 * so they reach whichever instance Proxy returns at that moment.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;

namespace CyriRen.Atlas6.ManagementStudio.MVM
{
    public class AdministrativeServiceResilientProxy : ResilientProxy<AdministrativeServiceClient, IAdministrativeService>,
        IAdministrativeService, ICommonServerService
    {
        /// <summary>
        /// Connection settings kept so HandleFaultedInstance can rebuild the client with the same
        /// values. A proxy aimed at another server or account needs a new instance of this class.
        /// </summary>
        readonly string _serverName;
        readonly string _portNumber;
        readonly string _domain;
        readonly string _userName;
        readonly string _password;

        public AdministrativeServiceResilientProxy(string serverName, string portNumber, string domain, string userName, string password)
        {
            _serverName = serverName;
            _portNumber = portNumber;
            _domain = domain;
            _userName = userName;
            _password = password;

            // Builds the first client at once, so a failure in InitializeAtlasServerClient
            // surfaces from the constructor. Server and port come from the fields and the rest
            // from the parameters, which hold the same values at this point.
            InitializeAtlasServerClient(_serverName, _portNumber, domain, userName, password);
        }

        /// <summary>
        /// Order matters here: the faulted client is closed before its replacement is created, and
        /// ShieldInstance is called only after InitializeAtlasServerClient has run. Every rebuild
        /// uses the values captured at construction, so the new client targets the same server,
        /// port and account.
        /// </summary>
        protected override void HandleFaultedInstance()
        {
            CloseProxy();
            InitializeAtlasServerClient(_serverName, _portNumber, _domain, _userName, _password);
            ShieldInstance();
        }

        #region Services

        public List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            throw new NotImplementedException();
        }

        public List<Entity> EnumList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public List<Entity> ExtendedDataTypesList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            throw new NotImplementedException();
        }

        public Entity Enum(Guid sessionId, int enumId)
        {
            throw new NotImplementedException();
        }

        public Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            throw new NotImplementedException();
        }

        public Entity View(Guid sessionId, string viewName, bool refresh)
        {
            throw new NotImplementedException();
        }

        public Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            throw new NotImplementedException();
        }

        public int EnumNameToId(Guid sessionId, string enumName)
        {
            throw new NotImplementedException();
        }

        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            throw new NotImplementedException();
        }

        public int TypeNameToId(Guid sessionId, string typeName)
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            throw new NotImplementedException();
        }
        public Session Logon(string machineUserName, string userName, string domain, string password, Guid clientSessionId)
        {
            throw new NotImplementedException();
        }

        public void Logoff(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public string GetLabelByLanguage(Guid sessionId, string labelIdentifier, string language)
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier,
            string language)
        {
            throw new NotImplementedException();
        }

        public string GetDefaultLanguageCode(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public string CompanyDefaultGet(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IServerService
        
        public IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            throw new NotImplementedException();
        }

        public List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
        {
            throw new NotImplementedException();
        }

        public string SharedDataPath()
        {
            throw new NotImplementedException();
        }

        public IQueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            throw new NotImplementedException();
        }

        public IQueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate)
        {
            throw new NotImplementedException();
        }

        public DateTime GetSystemDate(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public void SetSystemDate(Guid sessionId, DateTime systemDate)
        {
            throw new NotImplementedException();
        }

        public void SaveServerCache()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Passes straight through to the wrapped client and returns its result unchanged, with no
        /// caching; each call reaches Proxy again.
        /// </summary>
        public DataPlatform GetDataPlatform()
        {
            return Proxy.GetDataPlatform();
        }

        #endregion

        #region Other
        public License ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain,
            string proxyPassword, Guid clientSessionId)
        {
            throw new NotImplementedException();
        }

        public bool LicenseExist(string userName)
        {
            throw new NotImplementedException();
        }

        public License ValidateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain,
            string proxyPassword, Guid clientSessionId)
        {
            throw new NotImplementedException();
        }

        public void MarkUserAsInvalid(Guid clientSessionId)
        {
            throw new NotImplementedException();
        }

        public List<LicenseSession> GetValidUsers()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Like the other forwarding members below, this evaluates Proxy at call time and adds no
        /// handling of its own, so any exception from the client reaches the caller.
        /// </summary>
        public string GetServiceName ()
        {
            return Proxy.GetServiceName();
        }

        /// <summary>
        /// Server name and port are passed through as given; here the port is an int, while the
        /// constructor takes it as a string.
        /// </summary>
        public void SetManagementService (string serverName, int port)
        {
            Proxy.SetManagementService (serverName, port);
        }

        /// <summary>
        /// The config object is handed to the client as is; this method neither copies nor
        /// validates it.
        /// </summary>
        public void UpdateConfig (IServiceConfig config)
        {
            Proxy.UpdateConfig (config);
        }

        public IServiceConfig GetServerConfig ()
        {
            return Proxy.GetServerConfig();
        }

        /// <summary>
        /// Forwards with no arguments, so what gets cleared is decided entirely by the client.
        /// </summary>
        public void ClearCache()
        {
            Proxy.ClearCache();
        }

        #endregion
    }
}
