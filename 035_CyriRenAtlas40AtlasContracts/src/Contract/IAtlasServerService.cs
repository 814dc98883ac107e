using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;

using Aot = CyriRen.Atlas40.AtlasCommon.AxType.Aot;

namespace CyriRen.Atlas40.AtlasContracts.Contract
{
    /// <summary>
    /// Only members marked [OperationContract] are exposed to clients. WCF builds each default
    /// action name from the contract and operation names, and each message element name from the
    /// parameter names. Renaming any of these, or reordering or retyping parameters, breaks clients
    /// built against the current contract. Add new operations rather than changing existing ones.
    /// Most operations take the session Guid returned inside the Session from Logon. Logon,
    /// SharedDataPath, SaveServerCache, GetDataPlatform and the licensing operations take no
    /// session id, so a client can call them before signing in. Only Logon declares a fault
    /// contract, so it is the only operation whose ExceptionDetail faults are part of the published
    /// contract.
    /// </summary>
    [ServiceContract]
    public interface IAtlasServerService
    {
        #region Atlas40 Specific

        #region Aot

        /// <summary>
        /// Gets the AOT for Tables available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <returns>
        /// The AOT for all of the Tables available in the ERP.
        /// </returns>
        [OperationContract]
        [PreserveReferences]
        List<Aot> AotTableList(Guid sessionId);

        /// <summary>
        /// Gets the AOT for Enums available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <returns>
        /// The AOT for all of the Enums available in the ERP.
        /// </returns>
        [OperationContract]
        [PreserveReferences]
        List<Aot> AotEnumList(Guid sessionId);

        /// <summary>
        /// Gets the AOT for Extended data types available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <returns>
        /// The AOT for all of the Extended data types available in the ERP.
        /// </returns>
        [OperationContract]
        [PreserveReferences]
        List<Aot> AotExtendedDataTypesList(Guid sessionId);

        /// <summary>
        /// Gets the AOT for the specified Table available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <param name="tableName">The name of the table for which we want to get the AOT definition.</param>
        /// <param name="refresh">Determines if the client cache should be refreshed.</param>
        /// <returns>
        /// The AOT for the passed Table available in the ERP.
        /// </returns>
        [OperationContract]
        [PreserveReferences]
        Aot AotTable(Guid sessionId, string tableName, bool refresh);

        /// <summary>
        /// Gets the AOT for specified Enum available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <param name="enumId">The enum id.</param>
        /// <returns>
        /// The AOT for the specified Enum.
        /// </returns>
        [OperationContract]
        [PreserveReferences]
        Aot AotEnum(Guid sessionId, int enumId);

        /// <summary>
        /// Gets the AOT for specified Extended data type available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <param name="edtId">The extended data type id.</param>
        /// <returns>
        /// The AOT for specified Extended data type.
        /// </returns>
        [OperationContract]
        [PreserveReferences]
        Aot AotExtendedDataType(Guid sessionId, int edtId);

        /// <summary>
        /// Gets the AOT for the specified View available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <param name="viewName">Name of the view.</param>
        /// <param name="refresh">if set to <c>true</c> [refresh].</param>
        /// <returns>
        /// The AOT for the specified View.
        /// </returns>
        [OperationContract]
        [PreserveReferences]
        Aot AotView(Guid sessionId, string viewName, bool refresh);

        /// <summary>
        /// Gets the main AOT for specific table and field name available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>
        /// The main AOT for a specified table and field name.
        /// </returns>
        [OperationContract]
        [PreserveReferences]
        Aot AotMainTable(Guid sessionId, string tableName, string fieldName);

        /// <summary>
        /// Gets the AOT for Display Menu Items available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns>The AOT for Display Menu Items</returns>
        [OperationContract]
        [PreserveReferences]
        List<Aot> AotDisplayMenuItemsList(Guid sessionId);

        /// <summary>
        /// Gets the specific AOT for Display Menu Item available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="menuItemName">Name of the menu item.</param>
        /// <returns>The AOT for the specific Display Menu Item</returns>
        [OperationContract]
        [PreserveReferences]
        Aot AotDisplayMenuItem(Guid sessionId, string menuItemName);

        /// <summary>
        /// Gets the AOT for Output Menu Items available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns>The AOT for Output Menu Items</returns>
        [OperationContract]
        [PreserveReferences]
        List<Aot> AotOutputMenuItemsList(Guid sessionId);

        /// <summary>
        /// Gets the specific AOT for Output Menu Item available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="menuItemName">Name of the menu item.</param>
        /// <returns>The AOT for the specific Output Menu Item</returns>
        [OperationContract]
        [PreserveReferences]
        Aot AotOutputMenuItem(Guid sessionId, string menuItemName);

        /// <summary>
        /// Gets the AOT for Action Menu Items available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns>The AOT for Action Menu Items</returns>
        [OperationContract]
        [PreserveReferences]
        List<Aot> AotActionMenuItemsList(Guid sessionId);

        /// <summary>
        /// Gets the specific AOT for Action Menu Item available in the ERP.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="menuItemName">Name of the menu item.</param>
        /// <returns>The AOT for the specific Action Menu Item</returns>
        [OperationContract]
        [PreserveReferences]
        Aot AotActionMenuItem(Guid sessionId, string menuItemName);

        /// <summary>
        /// Gets the Enum Id for the Enum name sent in the parameter.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <param name="enumName">Name of the enum.</param>
        /// <returns>
        /// The Enum Id for the Enum name sent in the parameter.
        /// </returns>
        [OperationContract]
        [PreserveReferences]
        int EnumNameToId(Guid sessionId, string enumName);

        /// <summary>
        /// This resolves a value by two names, the enum name and the value name within it, unlike
        /// AotEnum, which takes the numeric enum id. A client needs both strings. The int result
        /// sits in the same integer space as the ids used elsewhere in this region, so callers can
        /// pass it on without converting it.
        /// </summary>
        [OperationContract]
        [PreserveReferences]
        int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName);

        /// <summary>
        /// Type name to unique id.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <returns>Unique id.</returns>
        [OperationContract]
        [PreserveReferences]
        int TypeNameToId(Guid sessionId, string typeName);

        #endregion

        #region Label

        /// <summary>
        /// Searches the labels for specified language for specified search criteria.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="language">The language.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns>Search strings which match the search criteria.</returns>
        [OperationContract]
        [PreserveReferences]
        Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria);

        #endregion

        #region Query

        /// <summary>
        /// Gets the balance for the specified query.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        double Balance(Guid sessionId, Query query);

        #endregion

        #region Session

        /// <summary>
        /// This method must be called to starts-up a user session.
        /// </summary>
        /// <param name="machineUserName">The machine name of the user.</param>
        /// <param name="userName">The current user name.</param>
        /// <param name="domain">The domain name of the user.</param>
        /// <param name="isNamedUser">Determines if the connecting svc user/account is a named/windows user or not. 
        /// Svc user/account is required in case of active directory</param>
        /// <param name="password">The password of the user.</param>
        /// <param name="clientSessionId">The client session id.</param>
        /// <returns>
        /// The session Id.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        [PreserveReferences]
        Session Logon(string machineUserName, string userName, string domain, bool isNamedUser, string password, Guid clientSessionId);

        /// <summary>
        /// Logs off the specified session id.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        [OperationContract]
        void Logoff(Guid sessionId);

        #endregion

        #region Label

        /// <summary>
        /// Gets the label by language.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <param name="labelIdentifier">The label ID.</param>
        /// <param name="language">The language.</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        string GetLabelByLanguage(Guid sessionId, string labelIdentifier, string language);

        /// <summary>
        /// Gets the labels by language.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <param name="labelIdentifier">The label identifier.</param>
        /// <param name="language">The language.</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language);

        /// <summary>
        /// Gets the default language code.
        /// </summary>
        /// <param name="sessionId">The session Id.</param>
        /// <returns>The default language id in a string format.</returns>
        [OperationContract]
        [PreserveReferences]
        string GetDefaultLanguageCode(Guid sessionId);

        #endregion
        
        #region Company

        /// <summary>
        /// Companies the default get.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        string CompanyDefaultGet(Guid sessionId);

        /// <summary>
        /// Gets the result of the specified query.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        QueryResult QueryGet(Guid sessionId, Query query);

        #endregion

        #region Upload Data

        /// <summary>
        /// Uploads the data.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="dataList">The data list.</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        List<TransactionLog> UploadData(Guid sessionId, List<QueryResult> dataList);

        #endregion

        #region SharedDataPath

        /// <summary>
        /// Shareds the data path.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        string SharedDataPath();

        #endregion
        
        #region SystemDate

        /// <summary>
        /// Gets the date interval.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="dataareaId">The dataarea id.</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        QueryResult GetDateInterval(Guid sessionId, string dataareaId);
        
        /// <summary>
        /// Gets the date interval with new system date.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="dataareaId">The dataarea id.</param>
        /// <param name="systemDate">The system date.</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        QueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate);

        /// <summary>
        /// Gets the system date.
        /// </summary>
        /// <param name="sessionId">The session id</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        DateTime GetSystemDate(Guid sessionId);

        /// <summary>
        /// Sets the system date.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="systemDate">The system date.</param>
        [OperationContract]
        [PreserveReferences]
        void SetSystemDate(Guid sessionId, DateTime systemDate);

        #endregion

        #region Cache

        /// <summary>
        /// Saves the cache.
        /// </summary>
        [OperationContract]
        void SaveServerCache();

        #endregion
        #endregion
        
        #region Data platform(Changed in PU55) 

        /// <summary>
        /// Gets the type of the data platform.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataPlatform GetDataPlatform();
        
        /// <summary>
        /// This takes no session id, so it can be called before any Logon. The port travels as a
        /// string, not a number, so the service receives it without any range or format check at
        /// the contract level. Changing the port to an int would change the wire type and break
        /// existing callers.
        /// </summary>
        [OperationContract]
        void NotifyServerLicensingExistence(string licensingServerName, string licensingServerPort);
        
        /// <summary>
        /// This needs no session id and no arguments, so clients can ask for the licensing mode
        /// before signing in. They can then choose between the server-based and per-client
        /// licensing calls below.
        /// </summary>
        [OperationContract]
        bool IsServerBasedLicensing();
        
        /// <summary>
        /// Activates the license. Only for RAX (Only for AX, AXAOD).
        /// </summary>
        /// <param name="licenseDetails">The license details.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="proxyUserName"></param>
        /// <param name="proxyDomain"></param>
        /// <param name="proxyPassword"></param>
        /// <param name="concurrentLicenseType">Concurrrent license type for client or service sessions</param>
        /// <param name="clientSessionId">The client session id.</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        License ActivateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, ConcurrentLicenseType concurrentLicenseType, Guid clientSessionId);

        /// <summary>
        /// The lookup key is the user name alone. No session or client session id is passed, so the
        /// answer cannot depend on which client session is asking. Whatever casing or domain form
        /// the caller uses is sent to the service exactly as given.
        /// </summary>
        [OperationContract]
        bool LicenseExist(string userName);

        /// <summary>
        /// Validates the license. Only for RAX (Only for AX, AXAOD).
        /// </summary>
        /// <param name="licenseDetails">The license details.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="proxyUserName">Name of the proxy user.</param>
        /// <param name="proxyDomain">The proxy domain.</param>
        /// <param name="proxyPassword">The proxy password.</param>
        /// <param name="clientSessionId">The client session id.</param>
        /// <returns></returns>
        [OperationContract]
        [PreserveReferences]
        License ValidateLicense(License licenseDetails, string userName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId);

        /// <summary>
        /// Marks user as invalid. Only for RAX (Only for AX, AXAOD).
        /// </summary>
        /// <param name="clientSessionId">The client session id.</param>
        [OperationContract]
        void MarkUserAsInvalid(Guid clientSessionId);

        /// <summary>
        /// This takes neither a session id nor a user name, so any client that can reach the
        /// endpoint can call it. It returns one LicenseSession per entry, and an empty list is a
        /// valid reply on the wire.
        /// </summary>
        [OperationContract]
        List<LicenseSession> GetValidUsers();
        #endregion
    }
}
