using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Contracts.Contract
{
    /// <summary>
    /// IAtlasdService Handles all server communications
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(ServerQuery))]
    [ServiceKnownType(typeof(QueryResult))]
    public interface IAtlasServerService : 
                                            IMetadata,
                                            IUpload,
                                            IReporting,
                                            ICommonServerService
    {
        /// <summary>
        /// Log on to server and get session guide
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        Session Logon(LogonCredential logonCredential);

        /// <summary>
        /// End User Session
        /// </summary>
        [OperationContract]
        void Logoff(Guid sessionId, bool updateManagementService);

        /// <summary>
        /// Log off from a specific connection
        /// </summary>
        /// <param name="sessionId">Session that will be closing</param>
        /// <param name="ServiceId">Smart UI connection ServiceID</param>
        [OperationContract]
        void LogoffService(Guid sessionId, Guid ServiceId);

        #region Get Labels
        /// <summary>
        /// Batch label lookup; returns the text for each label identifier in the given language.
        /// </summary>
        [OperationContract]
        Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language);

        /// <summary>
        /// Default language code for the session.
        /// </summary>
        [OperationContract]
        string GetDefaultLanguageCode(Guid sessionId);
        #endregion

        /// <summary>
        /// Retrieve the company default
        /// </summary>
        /// <param name="sessionId">Current session</param>
        /// <returns>Default Company as a string</returns>
        [OperationContract]
        string CompanyDefaultGet(Guid sessionId);

        /// <summary>
        /// Method returns the Shared Data Path from which data files are accessed currently.
        /// </summary>
        [OperationContract]
        string SharedDataPath();

        /// <summary>
        /// Date interval for one company within the session.
        /// </summary>
        [OperationContract]
        IQueryResult GetDateInterval(Guid sessionId, string dataareaId);

        /// <summary>
        /// Date interval computed against the supplied system date rather than the session's
        /// current one.
        /// </summary>
        [OperationContract]
        IQueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate);

        /// <summary>
        /// Reads the session's system date.
        /// </summary>
        [OperationContract]
        DateTime GetSystemDate(Guid sessionId);

        /// <summary>
        /// Sets the session's system date, which later date calls in that session may use.
        /// </summary>
        [OperationContract]
        void SetSystemDate(Guid sessionId, DateTime systemDate);

        /// <summary>
        /// Takes no session id, so it acts on the server's cache as a whole rather than on one
        /// session.
        /// </summary>
        [OperationContract]
        void SaveServerCache();
    }
}
