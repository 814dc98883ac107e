/*
 * Client proxy for the Atlas client service. It covers logon and logoff, label lookup, metadata
 * for entities, enums, extended data types and views, query execution, system-date handling, data
 * upload and configuration reads. Each member passes its arguments unchanged through the channel
 * ClientBase opens for the endpoint, so faults and exceptions from the service reach the caller
 * directly. IsEndPointRunning is the only member that throws locally without contacting the
 * service.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Contracts.Contract;
using Service = CyriRen.Atlas6.Common.PCL.ServiceType.Service;

namespace CyriRen.Atlas6.Contracts.Proxy
{
    #region AtlasClientServiceClient Class
    /// <summary>
    /// It both derives from a ClientBase of IAtlasClientService and implements it, so a caller can
    /// swap this proxy for any other IAtlasClientService without changing call sites.
    /// </summary>
    public class AtlasClientServiceClient : ClientBase<IAtlasClientService>, IAtlasClientService
    {
        #region Constructors

        /// <summary>
        /// The parameterless and endpoint-name constructors take binding and address from the
        /// application configuration file; the binding-and-address constructor needs neither.
        /// </summary>
        public AtlasClientServiceClient()
        {
        }

        public AtlasClientServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        public AtlasClientServiceClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        #endregion

        #region AtlasClientService Members

        /// <summary>
        /// The dictionary comes back as the service built it, with one LogonResult per Guid key;
        /// nothing here checks the results for failures.
        /// </summary>
        public Dictionary<Guid, LogonResult> Logon(CultureInfo locale, ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            return Channel.Logon(locale, applicationConfig, clientConfig);
        }

        public String GetLabelByLanguage(String labelIdentifier, String language)
        {
            return Channel.GetLabelByLanguage(labelIdentifier, language);
        }

        public Dictionary<String, String> GetLabelsByLanguage(String connectionName, List<String> labelIdentifier, String language)
        {
            return Channel.GetLabelsByLanguage(connectionName, labelIdentifier, language);
        }

        /// <summary>
        /// The union query is an interface-typed argument, so its concrete type must be one the
        /// contract's serializer knows; the formula string goes through unchanged.
        /// </summary>
        public Double BalanceUnion(IUnionQuery query, String formula)
        {
            return Channel.BalanceUnion(query, formula);
        }

        /// <summary>
        /// resolveEnum is forwarded as given, and what it changes in the result is decided by the
        /// service.
        /// </summary>
        public IQueryResult RunUnionQuery(IUnionQuery query, Boolean resolveEnum)
        {
            return Channel.RunUnionQuery(query, resolveEnum);
        }

        /// <summary>
        /// RunQuery takes a single master query, while RunUnionQuery, BalanceUnion, RunCacheQuery
        /// and TableUnion take an IUnionQuery; all of them are forwarded without local validation.
        /// </summary>
        public IQueryResult RunQuery(IMasterQuery query,Boolean resolveEnum)
        {
            return Channel.RunQuery(query, resolveEnum);
        }

        public List<Entity> EntityList(String connectionName)
        {
            return Channel.EntityList(connectionName);
        }

        public List<Entity> EntitySearch(String connectionName, String criteria)
        {
            return Channel.EntitySearch(connectionName, criteria);
        }

        public List<Entity> EnumList(String connectionName)
        {
            return Channel.EnumList(connectionName);
        }

        public List<Entity> ExtendedDataTypesList(String connectionName)
        {
            return Channel.ExtendedDataTypesList(connectionName);
        }

        public Entity Entity(String connectionName, String tableName, Boolean refresh)
        {
            return Channel.Entity(connectionName, tableName, refresh);
        }

        public Entity Enum(String connectionName, Int32 enumId)
        {
            return Channel.Enum(connectionName, enumId);
        }

        public Entity ExtendedDataType(String connectionName, Int32 edtId)
        {
            return Channel.ExtendedDataType(connectionName, edtId);
        }

        public Entity View(String connectionName, String viewName, Boolean refresh)
        {
            return Channel.View(connectionName, viewName, refresh);
        }

        public Entity MainTable(String connectionName, String tableName, String fieldName)
        {
            return Channel.MainTable(connectionName, tableName, fieldName);
        }

        public String FieldNameToLabel(String connectionName, DataSource dataSource, String fieldName)
        {
            return Channel.FieldNameToLabel(connectionName, dataSource, fieldName);
        }

        public String FieldNameToType(String connectionName, DataSource dataSource, String fieldName)
        {
            return Channel.FieldNameToType(connectionName, dataSource, fieldName);
        }

        public Int32 EnumNameToId(String connectionName, String enumName)
        {
            return Channel.EnumNameToId(connectionName, enumName);
        }

        public Int32 EnumValueNameToId(String connectionName, String enumName, String enumValueName)
        {
            return Channel.EnumValueNameToId(connectionName, enumName, enumValueName);
        }

        public Int32 TypeNameToId(String connectionName, String typeName)
        {
            return Channel.TypeNameToId(connectionName, typeName);
        }

        public Dictionary<String, String> LabelSearch(String connectionName, String language, String searchCriteria)
        {
            return Channel.LabelSearch(connectionName, language, searchCriteria);
        }

        public Entity EntityDataSourceGet(String connectionName, DataSource dataSource)
        {
            return Channel.EntityDataSourceGet(connectionName, dataSource);
        }

        public Entity EntityByName(String connectionName, String aotName)
        {
            return Channel.EntityByName(connectionName, aotName);
        }

        public String RunCacheQuery(IUnionQuery query)
        {
            return Channel.RunCacheQuery(query);
        }

        public String TableUnion(IUnionQuery unionQuery, String formula)
        {
            return Channel.TableUnion(unionQuery, formula);
        }

        public IQueryResult GetDateInterval(String connectionName, String dataAreaId)
        {
            return Channel.GetDateInterval(connectionName, dataAreaId);
        }

        /// <summary>
        /// Unlike GetDateInterval, this call takes the system date from the caller; SetSystemDate
        /// below sends a date to the service instead of passing one with each call.
        /// </summary>
        public IQueryResult GetDateIntervalWithNewSystemDate(String connectionName, String dataAreaId, DateTime systemDate)
        {
            return Channel.GetDateIntervalWithNewSystemDate(connectionName, dataAreaId, systemDate);
        }

        public DateTime GetSystemDate(String connectionName)
        {
            return Channel.GetSystemDate(connectionName);
        }

        public void SetSystemDate(String connectionName, DateTime systemDate)
        {
            Channel.SetSystemDate(connectionName, systemDate);
        }

        public Boolean IsLoggedOn()
        {
            // Each call asks the service, so the answer reflects the service's state and not any
            // flag kept in this proxy.
            return Channel.IsLoggedOn();
        }

        public void Logoff()
        {
            Channel.Logoff();
        }

        public Boolean LogoffServerServiceConnection(Guid serviceId)
        {
            return Channel.LogoffServerServiceConnection(serviceId);
        }

        /// <summary>
        /// The whole list is sent in one message, so its serialized size is bounded by the
        /// binding's message-size quotas; the service returns a list of TransactionLog entries.
        /// </summary>
        public List<TransactionLog> UploadData(List<IQueryResult> data)
        {
            return Channel.UploadData(data);
        }

        public TransactionLog PerformClientSideValidation(IQueryResult data)
        {
            return Channel.PerformClientSideValidation(data);
        }

        public List<int> ResolveEnum(String connectionName, List<String> enumValue, String enumType)
        {
            return Channel.ResolveEnum(connectionName, enumValue, enumType);
        }

        public DataPlatform GetDataPlatform(String connectionName)
        {
            return Channel.GetDataPlatform(connectionName);
        }

        public String GetDataPlatforms()
        {
            return Channel.GetDataPlatforms();
        }

        public String GetShortDatePattern(String connectionName)
        {
            return Channel.GetShortDatePattern(connectionName);
        }

        public String GetServerVersionNumber()
        {
            return Channel.GetServerVersionNumber();
        }

        /// <summary>
        /// The license object is produced by the service and nothing here caches it, so each call
        /// is a round trip.
        /// </summary>
        public License GetLicense()
        {
            return Channel.GetLicense();
        }

        public IList<Service> DataConnections()
        {
            return Channel.DataConnections();
        }

        public ClientConfig GetClientConfig()
        {
            return Channel.GetClientConfig();
        }

        public ApplicationConfig GetApplicationConfig()
        {
            return Channel.GetApplicationConfig();
        }

        /// <summary>
        /// The optional argument defaults to null, and that null is sent to the service as it is;
        /// the returned string is the service's reply.
        /// </summary>
        public string UserLanguage(string userLanguage = null)
        {
            return Channel.UserLanguage(userLanguage);
        }

        /// <summary>
        /// This is the only member that does not use the channel. It throws NotSupportedException
        /// on every call, so callers must not rely on it through this proxy.
        /// </summary>
        public bool IsEndPointRunning()
        {
            throw new NotSupportedException();
        }

        public ConnectionSettings GetConnectionSettings()
        {
            return Channel.GetConnectionSettings();
        }

        public Service GetDataConnection(string connectionName)
        {
            return Channel.GetDataConnection(connectionName);
        }

        public string GetAtlasRibbonText()
        {
            return Channel.GetAtlasRibbonText();
        }

        /// <summary>
        /// The entity and every row array in data are serialized and sent in one call, so each
        /// object[] element must be a type the serializer can carry.
        /// </summary>
        public void CreateCache(Entity entity, List<object[]> data)
        {
            Channel.CreateCache(entity, data);
        }

        /// <summary>
        /// Logs on to a single Service with its own details and returns one LogonResult, rather
        /// than the per-Guid dictionary that Logon gives.
        /// </summary>
        public LogonResult LogonService(Service service, ServicesLogonDetails servicesLogonDetails)
        {
            return Channel.LogonService(service, servicesLogonDetails);
        }
        #endregion
    }
    #endregion

}
