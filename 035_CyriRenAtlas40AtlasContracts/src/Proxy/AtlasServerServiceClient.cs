/*
 * Proxies the server-side Atlas contract over WCF. Each IAtlasServerService operation forwards its
 * arguments to Channel and returns the result untouched. Logon takes credentials with a
 * clientSessionId and returns a Session. Most other operations take a sessionId Guid as their
 * first argument, while a few, such as SharedDataPath, GetDataPlatform and the licensing calls,
 * take none. Many operations mirror the client proxy's, keyed by a session Guid instead of a
 * connection name. Name is the only state this class adds to its base.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Type;
using static CyriRen.Atlas40.AtlasCommon.Type.Dataview;
using CyriRen.Atlas40.AtlasContracts.Contract;

namespace CyriRen.Atlas40.AtlasContracts.Proxy
{
    public class AtlasServerServiceClient : System.ServiceModel.ClientBase<IAtlasServerService>, IAtlasServerService
    {
        /// <summary>
        /// Relies on the single endpoint for IAtlasServerService in the application configuration;
        /// the base class throws when none, or several, are found.
        /// </summary>
        public AtlasServerServiceClient()
        {
        }

        public AtlasServerServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Leaves Name null; only the four-argument constructor sets it.
        /// </summary>
        public AtlasServerServiceClient(System.ServiceModel.Channels.Binding binding,
            System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Never passed to any operation, so it stays local to this proxy instance and is null
        /// unless the four-argument constructor or a caller assigns it.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Same channel setup as the binding and address constructor, plus a label stored in Name.
        /// </summary>
        public AtlasServerServiceClient(System.ServiceModel.Channels.Binding binding,
            System.ServiceModel.EndpointAddress remoteAddress, string name)
            : base(binding, remoteAddress)
        {
            Name = name;
        }

        #region IAtlasServerService Members

        public List<Aot> AotTableList(Guid sessionId)
        {
            return Channel.AotTableList(sessionId);
        }

        public List<Aot> AotEnumList(Guid sessionId)
        {
            return Channel.AotEnumList(sessionId);
        }

        public List<Aot> AotExtendedDataTypesList(Guid sessionId)
        {
            return Channel.AotExtendedDataTypesList(sessionId);
        }

        /// <summary>
        /// Each call reaches the service whatever refresh holds; the proxy keeps no results between
        /// calls.
        /// </summary>
        public Aot AotTable(Guid sessionId, string tableName, bool refresh)
        {
            return Channel.AotTable(sessionId, tableName, refresh);
        }

        public Aot AotEnum(Guid sessionId, int enumId)
        {
            return Channel.AotEnum(sessionId, enumId);
        }

        public Aot AotExtendedDataType(Guid sessionId, int edtId)
        {
            return Channel.AotExtendedDataType(sessionId, edtId);
        }

        public Aot AotView(Guid sessionId, string viewName, bool refresh)
        {
            return Channel.AotView(sessionId, viewName, refresh);
        }

        public Aot AotMainTable(Guid sessionId, string tableName, string fieldName)
        {
            return Channel.AotMainTable(sessionId, tableName, fieldName);
        }

        public List<Aot> AotDisplayMenuItemsList(Guid sessionId)
        {
            return Channel.AotDisplayMenuItemsList(sessionId);
        }

        public Aot AotDisplayMenuItem(Guid sessionId, string menuItemName)
        {
            return Channel.AotDisplayMenuItem(sessionId, menuItemName);
        }

        public List<Aot> AotOutputMenuItemsList(Guid sessionId)
        {
            return Channel.AotOutputMenuItemsList(sessionId);
        }

        public Aot AotOutputMenuItem(Guid sessionId, string menuItemName)
        {
            return Channel.AotOutputMenuItem(sessionId, menuItemName);
        }

        public List<Aot> AotActionMenuItemsList(Guid sessionId)
        {
            return Channel.AotActionMenuItemsList(sessionId);
        }

        public Aot AotActionMenuItem(Guid sessionId, string menuItemName)
        {
            return Channel.AotActionMenuItem(sessionId, menuItemName);
        }

        public int EnumNameToId(Guid sessionId, string enumName)
        {
            return Channel.EnumNameToId(sessionId, enumName);
        }

        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            return Channel.EnumValueNameToId(sessionId, enumName, enumValueName);
        }

        public int TypeNameToId(Guid sessionId, string typeName)
        {
            return Channel.TypeNameToId(sessionId, typeName);
        }

        public Dictionary<string, string> LabelSearch(Guid sessionId, string language,
            string searchCriteria)
        {
            return Channel.LabelSearch(sessionId, language, searchCriteria);
        }

        /// <summary>
        /// Unlike the client proxy's Balance, the session Guid is sent beside the Query instead of
        /// the query carrying the connection.
        /// </summary>
        public double Balance(Guid sessionId, Query query)
        {
            return Channel.Balance(sessionId, query);
        }

        /// <summary>
        /// Returns a Session where the client proxy's Logon returns nothing; clientSessionId is
        /// supplied by the caller, whereas the later operations take a sessionId parameter.
        /// </summary>
        public Session Logon(string machineUserName, string userName, string domain, 
            bool isNamedUser, string password, Guid clientSessionId)
        {
            return Channel.Logon(machineUserName, userName, domain, isNamedUser, password, clientSessionId);
        }

        /// <summary>
        /// Only the Guid identifies which logon to end.
        /// </summary>
        public void Logoff(Guid sessionId)
        {
            Channel.Logoff(sessionId);
        }

        public string GetLabelByLanguage(Guid sessionId, string labelIdentifier, string language)
        {
            return Channel.GetLabelByLanguage(sessionId, labelIdentifier, language);
        }

        public Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier,
            string language)
        {
            return Channel.GetLabelsByLanguage(sessionId, labelIdentifier, language);
        }

        public string GetDefaultLanguageCode(Guid sessionId)
        {
            return Channel.GetDefaultLanguageCode(sessionId);
        }

        public string CompanyDefaultGet(Guid sessionId)
        {
            return Channel.CompanyDefaultGet(sessionId);
        }

        public QueryResult QueryGet(Guid sessionId, Query query)
        {
            return Channel.QueryGet(sessionId, query);
        }

        /// <summary>
        /// The whole list travels in one message, so the binding's message size quota bounds the
        /// batch.
        /// </summary>
        public List<TransactionLog> UploadData(Guid sessionId, List<QueryResult> dataList)
        {
            return Channel.UploadData(sessionId, dataList);
        }

        /// <summary>
        /// Takes no session, so the path does not depend on who is logged on.
        /// </summary>
        public string SharedDataPath()
        {
            return Channel.SharedDataPath();
        }

        public QueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            return Channel.GetDateInterval(sessionId, dataareaId);
        }

        public QueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataAreaId,
            DateTime systemDate)
        {
            return Channel.GetDateIntervalWithNewSystemDate(sessionId, dataAreaId, systemDate);
        }

        public DateTime GetSystemDate(Guid sessionId)
        {
            return Channel.GetSystemDate(sessionId);
        }

        public void SetSystemDate(Guid sessionId, DateTime systemDate)
        {
            Channel.SetSystemDate(sessionId, systemDate);
        }

        /// <summary>
        /// Takes no arguments and returns nothing; failure shows only as an exception from the
        /// channel.
        /// </summary>
        public void SaveServerCache()
        {
            Channel.SaveServerCache();
        }

        public DataPlatform GetDataPlatform()
        {
            return Channel.GetDataPlatform();
        }

        /// <summary>
        /// Server name and port are strings here, the same shape the licensing proxy's
        /// ActivateLicense and ValidateLicense take.
        /// </summary>
        public void NotifyServerLicensingExistence(string licensingServerName, string licensingServerPort)
        {
            Channel.NotifyServerLicensingExistence(licensingServerName, licensingServerPort);
        }

        public bool IsServerBasedLicensing()
        {
            return Channel.IsServerBasedLicensing();
        }

        /// <summary>
        /// Unlike the licensing proxy's ActivateLicense, this one takes no server name or port.
        /// </summary>
        public License ActivateLicense(License licenseDetails, string userName, string proxyUserName, 
            string proxyDomain, string proxyPassword, ConcurrentLicenseType concurrentLicenseType, Guid clientSessionId)
        {
            return Channel.ActivateLicense(licenseDetails, userName,proxyUserName, proxyDomain, proxyPassword, concurrentLicenseType, clientSessionId);
        }

        public bool LicenseExist(string userName)
        {
            return Channel.LicenseExist(userName);
        }

        public License ValidateLicense(License licenseDetails, 
            string userName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return Channel.ValidateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, clientSessionId);
        }

        /// <summary>
        /// Takes a single session Guid, where the licensing proxy's removal calls take a list.
        /// </summary>
        public void MarkUserAsInvalid(Guid clientSessionId)
        {
            Channel.MarkUserAsInvalid(clientSessionId);
        }

        /// <summary>
        /// Returns LicenseSession entries rather than the User list that the licensing proxy's
        /// GetOnlineUsers gives.
        /// </summary>
        public List<LicenseSession> GetValidUsers()
        {
            return Channel.GetValidUsers();
        }

        #endregion
    }
}
