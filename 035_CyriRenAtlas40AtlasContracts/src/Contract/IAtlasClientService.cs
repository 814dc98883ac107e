using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Type;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;
namespace CyriRen.Atlas40.AtlasContracts.Contract
{
  #region IAtlasClientService Interface


  /// <summary>
  /// Client-facing contract for logon, data and metadata queries, and licensing. Most operations
  /// carry PreserveReferences, so shared or cyclic objects in queries and results are serialized
  /// once and then referenced. Operations without that attribute use the default serializer.
  /// </summary>
  [ServiceContract]
  public interface IAtlasClientService
  {

    /// <summary>
    /// Used to Login to Dynamics AX
    /// </summary>
    /// <param name="machineUserName">For Named User mode - User name of the machine currently logged in</param>
    /// <param name="username">For AD Group mode - name of the AD Group user is a member of</param>
    /// <param name="domain">Domain of AD Group user is a member of</param>
    /// <param name="isNamedUser">Is the user currently logged in a named user or AD Group User</param>
    /// <param name="locale">Unused, (Dynamics AX supports languages instead.)</param>
    /// <param name="password">Password used to login. Only works with PasswordGroup Mode</param>
    /// <param name="config">Extra configuration data for the user</param>
    [OperationContract]
    [PreserveReferences]
    [FaultContract(typeof(ServiceConnectionException))]
    void Logon(string machineUserName, string username, string domain, bool isNamedUser, CultureInfo locale, string password, AtlasUserConfig config);

    /// <summary>
    /// returns the label text of the specified label identifier and language from the Dynamics AX Server.
    /// </summary>
    /// <param name="labelIdentifier">Label Id</param>
    /// <param name="language">Language</param>
    [OperationContract]
    [PreserveReferences]
    [FaultContract(typeof(ServiceConnectionException))]
    string GetLabelByLanguage(string labelIdentifier, string language);

    /// <summary>
    /// returns the label text of the specified label identifier and language from the Dynamics AX Server.
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="labelIdentifier">Label Id</param>
    /// <param name="language">Language</param>
    [OperationContract]
    [PreserveReferences]
    [FaultContract(typeof(ServiceConnectionException))]
    Dictionary<string, string> GetLabelsByLanguage(string connectionName, List<string> labelIdentifier, string language);

    /// <summary>
    /// computes the aggregation specified in the query. These aggregations are limited to max, min, count and avg
    /// </summary>
    /// <param name="query">Query to be evaluated on the server</param>
    /// <returns>aggregation value</returns>
    [OperationContract]
    [PreserveReferences]
    double Balance(Query query);

    /// <summary>
    /// Queries the Dynamics AX Database
    /// </summary>
    /// <param name="query">Query to be evaluated on the server.</param>
    /// <returns>result of the query.</returns>
    [OperationContract]
    [PreserveReferences]
    QueryResult QueryGet(Query query);

    /// <summary>
    /// Queries the Dynamics AX Database
    /// </summary>
    /// <param name="query">Query to be evaluated on the server.</param>
    /// <returns>result of the query.</returns>
    [OperationContract]
    [PreserveReferences]
    QueryResult QueryGetOverload(Query query, bool resolveEnum);


    /// <summary>
    /// Retrieves a list of table data with their meta information
    /// </summary>
    /// <returns>List of table data</returns>
    [OperationContract]
    [PreserveReferences]
    List<Aot> AotTableList(string connectionName);

    /// <summary>
    /// Searches for table(s) someTableName* or someTableName or *someTableName or *someTableName*
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="criteria">Search criteria</param>
    /// <returns>returns a list of tables matching the search criteria with their meta information</returns>
    [OperationContract]
    [PreserveReferences]
    List<Aot> AotTableSearch(string connectionName, string criteria);

    /// <summary>
    /// Retrieves a list of enum data with their meta information
    /// </summary>
    /// <returns>List of enum data</returns>
    [OperationContract]
    [PreserveReferences]
    List<Aot> AotEnumList(string connectionName);

    /// <summary>
    /// Gets the Extended DataType Object from the Dynamics AX Server
    /// </summary>
    /// <returns>List of extended data types</returns>
    [OperationContract]
    [PreserveReferences]
    List<Aot> AotExtendedDataTypesList(string connectionName);

    /// <summary>
    /// returns with a table with its meta information
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="tableName">name of the table</param>
    /// <param name="refresh">true will refresh local database</param>
    /// <returns>table with its meta information in aot class</returns>
    [OperationContract]
    [PreserveReferences]
    Aot AotTable(string connectionName, string tableName, bool refresh);

    /// <summary>
    /// returns with a enum with its meta information
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="enumId">id of the enum</param>
    /// <returns>enum with its meta information in aot class</returns>
    [OperationContract]
    [PreserveReferences]
    Aot AotEnum(string connectionName, int enumId);

    /// <summary>
    /// returns with an extended data type with its meta information
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="edtId">id of the extended data type</param>
    /// <returns>extended data type with its meta information in aot class</returns>
    [OperationContract]
    [PreserveReferences]
    Aot AotExtendedDataType(string connectionName, int edtId);

    /// <summary>
    /// returns with a view with its meta information
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="viewName">name of the view</param>
    /// <param name="refresh">true will refresh local database</param>
    /// <returns>view with its meta information in aot class</returns>
    [OperationContract]
    [PreserveReferences]
    Aot AotView(string connectionName, string viewName, bool refresh);

    /// <summary>
    /// returns with a table with its meta information including additional information of the datasource
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="tableName">name of the table</param>
    /// <param name="fieldName">name of the field</param>
    /// <returns>the table with its meta information including the additional information of the datasource</returns>
    [OperationContract]
    [PreserveReferences]
    Aot AotMainTable(string connectionName, string tableName, string fieldName);

    /// <summary>
    /// Retrieves a list of display menu items data with their meta information
    /// </summary>
    /// <returns>List of display menu items data</returns>
    [OperationContract]
    [PreserveReferences]
    List<Aot> AotDisplayMenuItemsList(string connectionName);

    /// <summary>
    /// Retrieves a display menu item with its meta information
    /// </summary>
    /// <param name="menuItemName">name of the display menu item</param>
    /// <returns>display menu item with its meta information</returns>
    [OperationContract]
    [PreserveReferences]
    Aot AotDisplayMenuItem(string connectionName, string menuItemName);

    /// <summary>
    /// Retrieves a list of output menu items data with their meta information
    /// </summary>
    /// <returns>List of output menu items data</returns>
    [OperationContract]
    [PreserveReferences]
    List<Aot> AotOutputMenuItemsList(string connectionName);

    /// <summary>
    /// Retrieves an output menu item with its meta information
    /// </summary>
    /// <param name="menuItemName">name of the output menu item</param>
    /// <returns>output menu item with its meta information</returns>
    [OperationContract]
    [PreserveReferences]
    Aot AotOutputMenuItem(string connectionName, string menuItemName);

    /// <summary>
    /// Retrieves a list of action menu items data with their meta information
    /// </summary>
    /// <returns>List of action menu items data</returns>
    [OperationContract]
    [PreserveReferences]
    List<Aot> AotActionMenuItemsList(string connectionName);

    /// <summary>
    /// Retrieves an action menu item with its meta information
    /// </summary>
    /// <param name="menuItemName">name of the action menu item</param>
    /// <returns>action menu item with its meta information</returns>
    [OperationContract]
    [PreserveReferences]
    Aot AotActionMenuItem(string connectionName, string menuItemName);

    /// <summary>
    /// Gets the label for the particular field
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="dataSource">datasource defintion in aot class</param>
    /// <param name="fieldName">field identifier</param>
    /// <returns>returns the label in string</returns>
    [OperationContract]
    [PreserveReferences]
    string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName);

    /// <summary>
    /// Gets the enum value of the value of the field. This usually denotes a kind of status.
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="dataSource">datasource defintion in aot class</param>
    /// <param name="fieldName">field identifier</param>
    /// <returns>returns the enum value in string</returns>
    [OperationContract]
    [PreserveReferences]
    string FieldNameToType(string connectionName, DataSource dataSource, string fieldName);

    /// <summary>
    /// returns the id of the enum with this name
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="enumName">name of the enum</param>
    /// <returns>id of the enum with this name</returns>
    [OperationContract]
    [PreserveReferences]
    int EnumNameToId(string connectionName, string enumName);

    /// <summary>
    /// returns the enum value of the enum with this name
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="enumName">name of the enum</param>
    /// <param name="enumValueName">value of the enum as string</param>
    /// <returns>id of the enum</returns>
    [OperationContract]
    [PreserveReferences]
    int EnumValueNameToId(string connectionName, string enumName, string enumValueName);

    /// <summary>
    /// Gets the TypeId of a Dynamics AX Base type
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="typeName">Base Enum Type such as Int, String</param>
    [OperationContract]
    [PreserveReferences]
    int TypeNameToId(string connectionName, string typeName);

    /// <summary>
    /// Searches for the label with the particular criteria in a specific language.
    /// The criteria may be in the form of label*, label or *label
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="language">language of label</param>
    /// <param name="searchCriteria">criteria</param>
    /// <returns>returns the label in the language with the search criteria</returns>
    [OperationContract]
    [PreserveReferences]
    Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria);

    /// <summary>
    /// returns with a datasource with its meta information including additional information
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    /// <param name="dataSource">datasource definition with additional information such as table name, field name and label</param>
    /// <returns>the datasource with its meta information including the additional information</returns>
    [OperationContract]
    [PreserveReferences]
    Aot AotDataSourceGet(string connectionName, DataSource dataSource);

    /// <summary>
    /// Retrieves a AOT Named Object such as: Tables, Views and DataSource
    /// </summary>
    /// <param name="aotName">Name of Object</param>
    [OperationContract]
    [PreserveReferences]
    Aot AotByName(string connectionName, string aotName);

    /// <summary>
    /// New Query designed to run over the Dynamics AX Database to get and set user settings cached in the AX Database
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    string RunCacheQuery(Query query);

    /// <summary>
    /// Get Cached Data from AX Database
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    [OperationContract]
    [PreserveReferences]
    QueryResult GetCacheData(string connectionName, string cacheName);

    /// <summary>
    /// Return Server Default Snapshot Path
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    string SharedDataPath();

    /// <summary>
    /// Return Data Path for Snapshot
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    string DataPath(Dataview.SnapshotLocation snapshotLocation);

    /// <summary>
    /// Queries the Financial Reporting Log Database that Resides on Dynamics AX Server
    /// </summary>
    /// <param name="query">Query to be evaluated on the server.</param>
    /// <returns>result of the query.</returns>
    [OperationContract]
    [PreserveReferences]
    string[] Table(Query query);

    /// <summary>
    /// Get Cached Query Criteria
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    [OperationContract]
    [PreserveReferences]
    Query GetCacheQuery(string connectionName, string cacheName);

    /// <summary>
    /// Returns the date interval for the company given by dataAreaId on the named connection,
    /// packed as a query result.
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    QueryResult GetDateInterval(string connectionName, string dataAreaId);

    /// <summary>
    /// Same as GetDateInterval, but computed against the supplied system date instead of the
    /// current one.
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    QueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataAreaId, DateTime systemDate);

    /// <summary>
    /// Reads the system date held for the named connection.
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    DateTime GetSystemDate(string connectionName);

    /// <summary>
    /// Sets the system date for the named connection. Later date-interval calls on that connection
    /// depend on this value.
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    void SetSystemDate(string connectionName, DateTime systemDate);

    /// <summary>
    /// Reports whether a Logon has succeeded for this session. It returns a plain bool, so it needs
    /// no reference preservation.
    /// </summary>
    [OperationContract]
    bool IsLoggedOn();

    /// <summary>
    /// Ends the session opened by Logon.
    /// </summary>
    [OperationContract]
    void Logoff();

    /// <summary>
    /// Sends a batch of query results to the server and returns the transaction logs produced by
    /// the upload.
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    List<TransactionLog> UploadData(List<QueryResult> data);

    /// <summary>
    /// Checks one result set without uploading it and returns the findings as a transaction log.
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    TransactionLog PerformClientSideValidation(QueryResult data);

    /// <summary>
    /// Maps enum value names of the given enum type to their integer ids on the named connection.
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType);

    /// <summary>
    /// Check for Available Plugins
    /// </summary>
    [OperationContract]
    string GetDataPlatforms();

    /// <summary>
    /// Get DataPlatform Model
    /// </summary>
    /// <param name="connectionName">Name of dataconnection as configured in the configuration file</param>
    [OperationContract]
    DataPlatform GetDataPlatform(string connectionName);

    /// <summary>
    /// Returns the short date pattern used by the named connection. Use it to format dates sent to
    /// that connection.
    /// </summary>
    [OperationContract]
    string GetShortDatePattern(string connectionName);

    /// <summary>
    /// Returns the server's version number as a string.
    /// </summary>
    [OperationContract]
    string GetServerVersionNumber();

    /// <summary>
    /// Tells whether licensing for the named connection is handled by a licensing server. The proxy
    /// credentials are passed so the check can reach that server.
    /// </summary>
    [OperationContract]
    bool IsServerBasedLicensing(string connectionName, string proxyUserName, string proxyDomain, string proxyPassword);

    /// <summary>
    /// This returns a string, unlike the licensing service's ActivateLicense, which returns a
    /// License. It also takes no server name, port or client session id.
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    string ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, ConcurrentLicenseType concurrentLicenseType);

    /// <summary>
    /// Checks whether a licence exists for the user on the named connection, reaching it through
    /// the given proxy credentials.
    /// </summary>
    [OperationContract]
    bool LicenseExist(string connectionName, string userName, string proxyUserName, string proxyDomain, string proxyPassword);

    /// <summary>
    /// Returns the licence currently held by this client session.
    /// </summary>
    [OperationContract]
    License GetLicense();

    /// <summary>
    /// Validates the licence for the user on the named connection and returns the outcome as a
    /// string.
    /// </summary>
    [OperationContract]
    [PreserveReferences]
    string ValidateLicense(string connectionName, License licenseDetails, string userName, string proxyUserName,
      string proxyDomain, string proxyPassword);

    /// <summary>
    /// Get Client Data Connections List
    /// </summary>
    /// <returns>Returns List of Data Connections Configured in the client side configuration file or in Application Server</returns>
    [OperationContract]
    IList<DataConnection> DataConnections();

    /// <summary>
    /// Name of the data connection used when a caller does not name one.
    /// </summary>
    [OperationContract]
    string ConnectionNameDefault();

    /// <summary>
    /// Name of the configuration in use.
    /// </summary>
    [OperationContract]
    string ConfigName();

    /// <summary>
    /// Checks if connection exist in config file and initialized and connected to dynamics server
    /// </summary>
    [OperationContract]
    bool DataConnectionAvailable(string connectionName);

    /// <summary>
    /// Set or Get User Language
    /// </summary>
    [OperationContract]
    string UserLanguage(string userLanguage = null);

    /// <summary>
    /// The null default applies only to callers compiled against this interface. WCF does not
    /// transmit parameter defaults, so a generated client must pass a value.
    /// </summary>
    [OperationContract]
    string LabelPathDefault(string LabelPathDefault = null);
    /// <summary>
    /// A lightweight probe that tells whether the endpoint answers.
    /// </summary>
    [OperationContract]
    bool IsEndPointRunning();
  }
  #endregion
}
