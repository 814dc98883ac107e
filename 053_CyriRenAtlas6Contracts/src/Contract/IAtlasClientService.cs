using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.Config;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Contracts.Contract
{
    /// <summary>
    /// Contract the client-side host exposes to the add-in; calls name a connection by its name,
    /// whereas the server contract takes a session id instead. MasterQuery and QueryResult are
    /// declared as known types because operations pass IMasterQuery and IQueryResult, and the
    /// serializer needs the concrete types to exchange them.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(MasterQuery))]
    [ServiceKnownType(typeof(QueryResult))]
    public interface IAtlasClientService
    {
        /// <summary>
        /// Logon to client service
        /// </summary>
        /// <param name="locale">Locale</param>
        /// <returns>Returns logon result of all connections in Dictionary</returns>
        [OperationContract]
        [FaultContract(typeof(ServiceConnectionException))]
        Dictionary<Guid, LogonResult> Logon(CultureInfo locale, ApplicationConfig applicationConfig, ClientConfig clientConfig);

        /// <summary>
        /// Signs on to a single service with its own logon details, unlike Logon, which returns one
        /// result per connection keyed by service id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceConnectionException))]
        LogonResult LogonService(Service service, ServicesLogonDetails servicesLogonDetails);

        /// <summary>
        /// Get label by language
        /// </summary>
        /// <param name="labelIdentifier">label eg. @WDS123 </param>
        /// <param name="language">Language </param>
        [OperationContract]
        [FaultContract(typeof(ServiceConnectionException))]
        string GetLabelByLanguage(string labelIdentifier, string language);

        /// <summary>
        /// Get label by language
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceConnectionException))]
        Dictionary<string, string> GetLabelsByLanguage(string connectionName, List<string> labelIdentifier, string language);

        /// <summary>
        /// Balances query
        /// </summary>
        /// <param name="query">Union Query</param>
        /// <param name="formula">Formula</param>
        [OperationContract]
        double BalanceUnion(IUnionQuery query, string formula);

        /// <summary>
        /// Runs a union query; resolveEnum is passed straight through, so the same query can return
        /// enum values either resolved or raw.
        /// </summary>
        [OperationContract]
        IQueryResult RunUnionQuery(IUnionQuery query, bool resolveEnum);

        /// <summary>
        /// Run Query
        /// </summary>
        /// <param name="query">Master Query</param>
        [OperationContract]
        IQueryResult RunQuery(IMasterQuery query, bool resolveEnum);

        /// <summary>
        /// Get a list of tables in AX
        /// </summary>
        /// <returns>List of tables</returns>
        [OperationContract]
        List<Entity> EntityList(string connectionName);

        /// <summary>
        /// Entity search based on criteria
        /// </summary>
        /// <param name="criteria">Input search criteria</param>
        [OperationContract]
        List<Entity> EntitySearch(string connectionName, string criteria);

        /// <summary>
        /// Get a list of enums in AX
        /// </summary>
        /// <returns>List of enums</returns>
        [OperationContract]
        List<Entity> EnumList(string connectionName);

        /// <summary>
        /// Get a list of extended data types in AX
        /// </summary>
        /// <returns>List of extended data types</returns>
        [OperationContract]
        List<Entity> ExtendedDataTypesList(string connectionName);

        /// <summary>
        /// Get a specified table with its metadata
        /// </summary>
        /// <param name="tableName">Input table name</param>
        /// <returns>Table with properties</returns>
        [OperationContract]
        Entity Entity(string connectionName, string tableName, bool refresh);

        /// <summary>
        /// Get a specified enum
        /// </summary>
        /// <param name="enumId">Input enum Id</param>
        /// <returns>Enum</returns>
        [OperationContract]
        Entity Enum(string connectionName, int enumId);

        /// <summary>
        /// Get a specified extended data type(Edt) with its metadata
        /// </summary>
        /// <param name="edtId">Input Edt name</param>
        /// <returns>Edt with properties</returns>
        [OperationContract]
        Entity ExtendedDataType(string connectionName, int edtId);

        /// <summary>
        /// Gets a specified view with its metadata
        /// </summary>
        /// <param name="viewName">Input View name</param>
        /// <returns>View with properties</returns>
        [OperationContract]
        Entity View(string connectionName, string viewName, bool refresh);

        /// <summary>
        /// Gets a specid field's data sources
        /// </summary>
        /// <param name="tableName">the name of the table containing the field</param>
        /// <param name="fieldName">the name of the field </param>
        [OperationContract]
        Entity MainTable(string connectionName, string tableName, string fieldName);

        /// <summary>
        /// Get a field's label by its field name
        /// </summary>
        /// <param name="fieldName">the field name which the user wants the label of</param>
        [OperationContract]
        string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName);

        /// <summary>
        /// Looks up the type of a field within the given data source, the counterpart of
        /// FieldNameToLabel.
        /// </summary>
        [OperationContract]
        string FieldNameToType(string connectionName, DataSource dataSource, string fieldName);

        /// <summary>
        /// Returns the enum ID value for a given enum by looking up it's enum name
        /// </summary>
        /// <param name="enumName">Name of the enum </param>
        [OperationContract]
        int EnumNameToId(string connectionName, string enumName);

        /// <summary>
        /// Resolves a named value of a named enum to its id on the given connection.
        /// </summary>
        [OperationContract]
        int EnumValueNameToId(string connectionName, string enumName, string enumValueName);

        /// <summary>
        /// Returns the extended data type ID value for a given enum by looking up it's extended data type name
        /// </summary>
        /// <param name="typeName">Name of the extended data type</param>
        [OperationContract]
        int TypeNameToId(string connectionName, string typeName);

        /// <summary>
        /// Searches labels in one language, returning matches keyed by string.
        /// </summary>
        [OperationContract]
        Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria);

        /// <summary>
        /// Searches for a given datasource by the given name parameter
        /// </summary>
        [OperationContract]
        Entity EntityDataSourceGet(string connectionName, DataSource dataSource);

        /// <summary>
        /// Searches for a given AOT object by the given name parameter
        /// </summary>
        [OperationContract]
        Entity EntityByName(string connectionName, string aotName);

        /// <summary>
        /// Runs a union query as a cache query and returns the result as a string rather than an
        /// IQueryResult.
        /// </summary>
        [OperationContract]
        string RunCacheQuery(IUnionQuery query);

        /// <summary>
        /// Combines the union query with a formula and returns a string, whereas BalanceUnion
        /// returns a double.
        /// </summary>
        [OperationContract]
        string TableUnion(IUnionQuery unionQuery, string formula);

        /// <summary>
        /// Returns the date interval for one company (dataAreaId) on the given connection.
        /// </summary>
        [OperationContract]
        IQueryResult GetDateInterval(string connectionName, string dataAreaId);

        /// <summary>
        /// Same as GetDateInterval, but computed against the supplied system date instead of the
        /// current one.
        /// </summary>
        [OperationContract]
        IQueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataAreaId, DateTime systemDate);

        /// <summary>
        /// Reads the system date held for the connection; SetSystemDate changes it.
        /// </summary>
        [OperationContract]
        DateTime GetSystemDate(string connectionName);

        /// <summary>
        /// Changes the connection's system date; later date-interval calls on that connection may
        /// depend on it.
        /// </summary>
        [OperationContract]
        void SetSystemDate(string connectionName, DateTime systemDate);

        /// <summary>
        /// Reports whether a logon has been done on this client service.
        /// </summary>
        [OperationContract]
        bool IsLoggedOn();

        /// <summary>
        /// Ends all connections made by Logon; LogoffServerServiceConnection closes just one.
        /// </summary>
        [OperationContract]
        void Logoff();

        /// <summary>
        /// Closes the connection for one service id; the bool gives the outcome.
        /// </summary>
        [OperationContract]
        bool LogoffServerServiceConnection(Guid serviceId);

        /// <summary>
        /// Uploads several result sets in one call and returns transaction logs for them.
        /// </summary>
        [OperationContract]
        List<TransactionLog> UploadData(List<IQueryResult> data);

        /// <summary>
        /// Validates one result set on the client side and returns a single log.
        /// </summary>
        [OperationContract]
        TransactionLog PerformClientSideValidation(IQueryResult data);

        /// <summary>
        /// Turns enum value names of one enum type into their ids, returned as a list of ints.
        /// </summary>
        [OperationContract]
        List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType);

        /// <summary>
        /// Returns the data platforms as one string; GetDataPlatform returns the platform for a
        /// single connection.
        /// </summary>
        [OperationContract]
        string GetDataPlatforms();

        [OperationContract]
        DataPlatform GetDataPlatform(string connectionName);

        /// <summary>
        /// Short date pattern used by the named connection.
        /// </summary>
        [OperationContract]
        string GetShortDatePattern(string connectionName);

        [OperationContract]
        string GetServerVersionNumber();

        [OperationContract]
        License GetLicense();

        [OperationContract]
        IList<Service> DataConnections();

        [OperationContract]
        ClientConfig GetClientConfig();

        [OperationContract]
        ApplicationConfig GetApplicationConfig();

        /// <summary>
        /// The default null lets callers omit the argument; what a null value does is decided by
        /// the implementation.
        /// </summary>
        [OperationContract]
        string UserLanguage(string userLanguage = null);

        /// <summary>
        /// Checks whether the client endpoint responds.
        /// </summary>
        [OperationContract]
        bool IsEndPointRunning();

        [OperationContract]
        ConnectionSettings GetConnectionSettings();

        /// <summary>
        /// Returns the service entry for the connection name.
        /// </summary>
        [OperationContract]
        Service GetDataConnection(string connectionName);

        [OperationContract]
        string GetAtlasRibbonText();

        /// <summary>
        /// Builds a cache for the entity from raw rows, where each object array is one row.
        /// </summary>
        [OperationContract]
        void CreateCache(Entity entity, List<object[]> data);
    }
}
