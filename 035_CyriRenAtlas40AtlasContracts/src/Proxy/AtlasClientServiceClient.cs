/*
 * Exposes the client-facing Atlas operations as a WCF proxy. The class derives from ClientBase of
 * IAtlasClientService and also implements that interface, so callers can hold either type. Every
 * operation hands its arguments unchanged to Channel and returns whatever the channel returns;
 * nothing is checked, cached or converted here. The constructors only choose where the channel's
 * endpoint comes from. Operations name a connection or carry a Query rather than a session
 * identifier. All calls share one channel, so once it faults, later calls on the same instance
 * fail and a new proxy is needed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Type;
using static CyriRen.Atlas40.AtlasCommon.Type.Dataview;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;
using CyriRen.Atlas40.AtlasContracts.Contract;

namespace CyriRen.Atlas40.AtlasContracts.Proxy
{
    public partial class AtlasClientServiceClient : System.ServiceModel.ClientBase<IAtlasClientService>, IAtlasClientService
    {
        /// <summary>
        /// Relies on the single client endpoint for IAtlasClientService in the application
        /// configuration; the base class throws when no such endpoint, or more than one, is
        /// configured.
        /// </summary>
        public AtlasClientServiceClient()
        {
        }

        /// <summary>
        /// endpointConfigurationName selects a named client endpoint element, which supplies both
        /// the binding and the address.
        /// </summary>
        public AtlasClientServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Builds the channel from the given binding and address alone, so no configuration entry
        /// is needed for this form.
        /// </summary>
        public AtlasClientServiceClient(System.ServiceModel.Channels.Binding binding,
            System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Returns nothing, so a failed logon shows only as an exception from the channel;
        /// IsLoggedOn is the separate call that reports the state afterwards.
        /// </summary>
        public void Logon(string machineUserName, string username, string domain, bool isNamedUser,
            CultureInfo locale, string password, AtlasUserConfig config)
        {
            Channel.Logon(machineUserName, username, domain, isNamedUser,
            locale, password, config);
        }

        public string GetLabelByLanguage(string labelIdentifier, string language)
        {
            return Channel.GetLabelByLanguage(labelIdentifier, language);
        }

        public Dictionary<string, string> GetLabelsByLanguage(string connectionName,
            List<string> labelIdentifier, string language)
        {
            return Channel.GetLabelsByLanguage(connectionName, labelIdentifier, language);
        }

        public double Balance(Query query)
        {
            return Channel.Balance(query);
        }

        public QueryResult QueryGet(Query query)
        {
            return Channel.QueryGet(query);
        }

        /// <summary>
        /// Takes the same Query as QueryGet plus resolveEnum, but under its own operation name,
        /// because service operations in one contract are told apart by name, not by parameter
        /// list.
        /// </summary>
        public QueryResult QueryGetOverload(Query query, bool resolveEnum)
        {
            return Channel.QueryGetOverload(query, resolveEnum);
        }

        public List<Aot> AotTableList(string connectionName)
        {
            return Channel.AotTableList(connectionName);
        }

        public List<Aot> AotTableSearch(string connectionName, string criteria)
        {
            return Channel.AotTableSearch(connectionName, criteria);
        }

        public List<Aot> AotEnumList(string connectionName)
        {
            return Channel.AotEnumList(connectionName);
        }

        public List<Aot> AotExtendedDataTypesList(string connectionName)
        {
            return Channel.AotExtendedDataTypesList(connectionName);
        }

        /// <summary>
        /// The proxy holds no cache, so every call is a round trip whatever refresh says; refresh
        /// only travels to the service.
        /// </summary>
        public Aot AotTable(string connectionName, string tableName, bool refresh)
        {
            return Channel.AotTable(connectionName, tableName, refresh);
        }

        public Aot AotEnum(string connectionName, int enumId)
        {
            return Channel.AotEnum(connectionName, enumId);
        }

        public Aot AotExtendedDataType(string connectionName, int edtId)
        {
            return Channel.AotExtendedDataType(connectionName, edtId);
        }

        public Aot AotView(string connectionName, string viewName, bool refresh)
        {
            return Channel.AotView(connectionName, viewName, refresh);
        }

        public Aot AotMainTable(string connectionName, string tableName, string fieldName)
        {
            return Channel.AotMainTable(connectionName, tableName, fieldName);
        }

        public List<Aot> AotDisplayMenuItemsList(string connectionName)
        {
            return Channel.AotDisplayMenuItemsList(connectionName);
        }

        public Aot AotDisplayMenuItem(string connectionName, string menuItemName)
        {
            return Channel.AotDisplayMenuItem(connectionName, menuItemName);
        }

        public List<Aot> AotOutputMenuItemsList(string connectionName)
        {
            return Channel.AotOutputMenuItemsList(connectionName);
        }

        public Aot AotOutputMenuItem(string connectionName, string menuItemName)
        {
            return Channel.AotOutputMenuItem(connectionName, menuItemName);
        }

        public List<Aot> AotActionMenuItemsList(string connectionName)
        {
            return Channel.AotActionMenuItemsList(connectionName);
        }

        public Aot AotActionMenuItem(string connectionName, string menuItemName)
        {
            return Channel.AotActionMenuItem(connectionName, menuItemName);
        }

        public string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName)
        {
            return Channel.FieldNameToLabel(connectionName, dataSource, fieldName);
        }

        public string FieldNameToType(string connectionName, DataSource dataSource, string fieldName)
        {
            return Channel.FieldNameToType(connectionName, dataSource, fieldName);
        }

        public int EnumNameToId(string connectionName, string enumName)
        {
            return Channel.EnumNameToId(connectionName, enumName);
        }

        public int EnumValueNameToId(string connectionName, string enumName, string enumValueName)
        {
            return Channel.EnumValueNameToId(connectionName, enumName, enumValueName);
        }

        public int TypeNameToId(string connectionName, string typeName)
        {
            return Channel.TypeNameToId(connectionName, typeName);
        }

        public Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria)
        {
            return Channel.LabelSearch(connectionName, language, searchCriteria);
        }

        public Aot AotDataSourceGet(string connectionName, DataSource dataSource)
        {
            return Channel.AotDataSourceGet(connectionName, dataSource);
        }

        public Aot AotByName(string connectionName, string aotName)
        {
            return Channel.AotByName(connectionName, aotName);
        }

        public string RunCacheQuery(Query query)
        {
            return Channel.RunCacheQuery(query);
        }

        public QueryResult GetCacheData(string connectionName, string cacheName)
        {
            return Channel.GetCacheData(connectionName, cacheName);
        }

        public string SharedDataPath()
        {
            return Channel.SharedDataPath();
        }

        public string DataPath(SnapshotLocation snapshotLocation)
        {
            return Channel.DataPath(snapshotLocation);
        }

        /// <summary>
        /// Returns a plain string array built by the service from the Query; the proxy adds no
        /// shape or column information.
        /// </summary>
        public string[] Table(Query query)
        {
            return Channel.Table(query);
        }

        public Query GetCacheQuery(string connectionName, string cacheName)
        {
            return Channel.GetCacheQuery(connectionName, cacheName);
        }

        public QueryResult GetDateInterval(string connectionName, string dataAreaId)
        {
            return Channel.GetDateInterval(connectionName, dataAreaId);
        }

        /// <summary>
        /// Sends its own systemDate with the call instead of depending on an earlier SetSystemDate,
        /// so the two can be used independently.
        /// </summary>
        public QueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataAreaId, DateTime systemDate)
        {
            return Channel.GetDateIntervalWithNewSystemDate(connectionName, dataAreaId, systemDate);
        }

        public DateTime GetSystemDate(string connectionName)
        {
            return Channel.GetSystemDate(connectionName);
        }

        public void SetSystemDate(string connectionName, DateTime systemDate)
        {
            Channel.SetSystemDate(connectionName, systemDate);
        }

        public bool IsLoggedOn()
        {
            return Channel.IsLoggedOn();
        }

        /// <summary>
        /// Takes no arguments, so which logon it ends is settled on the service side from the
        /// channel, not chosen by the caller here.
        /// </summary>
        public void Logoff()
        {
            Channel.Logoff();
        }

        /// <summary>
        /// The whole list goes out in a single message, so a large batch is limited by the
        /// binding's message size quota; one TransactionLog list comes back for the entire batch.
        /// </summary>
        public List<TransactionLog> UploadData(List<QueryResult> data)
        {
            return Channel.UploadData(data);
        }

        /// <summary>
        /// Despite the name, this validation goes through the channel like every other operation in
        /// the class; nothing is checked locally before sending.
        /// </summary>
        public TransactionLog PerformClientSideValidation(QueryResult data)
        {
            return Channel.PerformClientSideValidation(data);
        }

        /// <summary>
        /// Sends the list of value names together with the enum type and receives a list of ints;
        /// pairing each result with its input is left to the service's ordering.
        /// </summary>
        public List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType)
        {
            return Channel.ResolveEnum(connectionName, enumValue, enumType);
        }

        public DataPlatform GetDataPlatform(string connectionName)
        {
            return Channel.GetDataPlatform(connectionName);
        }

        public string GetDataPlatforms()
        {
            return Channel.GetDataPlatforms();
        }

        public string GetShortDatePattern(string connectionName)
        {
            return Channel.GetShortDatePattern(connectionName);
        }

        public string GetServerVersionNumber()
        {
            return Channel.GetServerVersionNumber();
        }

        /// <summary>
        /// The proxy credentials travel as plain string arguments, so their protection depends
        /// entirely on the binding's transport or message security.
        /// </summary>
        public bool IsServerBasedLicensing(string connectionName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Channel.IsServerBasedLicensing(connectionName, proxyUserName, proxyDomain, proxyPassword);
        }

        /// <summary>
        /// Unlike the other licensing calls here, this one takes no connectionName, only the
        /// License, the user, the proxy credentials and the concurrent license type.
        /// </summary>
        public string ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, ConcurrentLicenseType concurrentLicenseType)
        {
            return Channel.ActivateLicense(licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword, concurrentLicenseType);
        }

        public bool LicenseExist(string connectionName, string userName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Channel.LicenseExist(connectionName, userName, proxyUserName, proxyDomain, proxyPassword);
        }

        public License GetLicense()
        {
            return Channel.GetLicense();
        }

        public string ValidateLicense(string connectionName, License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Channel.ValidateLicense(connectionName, licenseDetails, userName, proxyUserName, proxyDomain, proxyPassword);
        }

        public IList<DataConnection> DataConnections()
        {
            return Channel.DataConnections();
        }

        public string ConnectionNameDefault()
        {
            return Channel.ConnectionNameDefault();
        }

        public string ConfigName()
        {
            return Channel.ConfigName();
        }

        public bool DataConnectionAvailable(string connectionName)
        {
            return Channel.DataConnectionAvailable(connectionName);
        }

        /// <summary>
        /// When a caller using this class omits the argument, C# supplies null at the call site and
        /// that null is sent to the service; a caller holding the interface type gets whatever
        /// default the interface declares.
        /// </summary>
        public string UserLanguage(string userLanguage = null)
        {
            return Channel.UserLanguage(userLanguage);
        }

        /// <summary>
        /// Follows the same optional-argument pattern as UserLanguage: an omitted argument reaches
        /// the service as null.
        /// </summary>
        public string LabelPathDefault(string labelPathDefault = null)
        {
            return Channel.LabelPathDefault(labelPathDefault);
        }
    }
}
