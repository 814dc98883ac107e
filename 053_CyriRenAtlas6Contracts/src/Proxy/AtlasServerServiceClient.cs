/*
 * Client proxy for the Atlas server service; it forwards each call unchanged over its WCF channel
 * and returns the reply. Logon exchanges a LogonCredential for a Session. Most other calls take a
 * sessionId Guid as their first argument, while SharedDataPath, SaveServerCache and
 * GetDataPlatform take none. ResilientProxy builds this proxy over net.tcp when its channel type
 * is IAtlasServerService.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.Contracts.Proxy
{
    #region AtlasServerServiceClient Class

    public class AtlasServerServiceClient : ClientBase<IAtlasServerService>, IAtlasServerService
    {
        #region Constructors

        public AtlasServerServiceClient() {
        }

        public AtlasServerServiceClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        /// <summary>
        /// ResilientProxy.InitializeAtlasServerClient creates the proxy through this two-argument
        /// constructor by reflection. Removing it or changing its signature therefore breaks that
        /// path at run time rather than at compile time.
        /// </summary>
        public AtlasServerServiceClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// This constructor also records a Name, which is kept only in this object and is never
        /// sent to the service.
        /// </summary>
        public AtlasServerServiceClient(Binding binding, EndpointAddress remoteAddress, string name)
            : base(binding, remoteAddress) {
            Name = name;
        }

        #region Properties

        /// <summary>
        /// Settable at any time; only the four-argument constructor assigns it, and nothing else in
        /// this class reads it.
        /// </summary>
        public string Name { get; set; }

        #endregion

        #endregion

        #region AtlasServerService Members

        /// <summary>
        /// refresh is passed through untouched, as in Entity and View, and this proxy keeps no copy
        /// of the returned list.
        /// </summary>
        public List<Entity> EntityList(Guid sessionId, bool refresh) {
            return Channel.EntityList(sessionId, refresh);
        }

        public List<Entity> EnumList(Guid sessionId) {
            return Channel.EnumList(sessionId);
        }

        public List<Entity> ExtendedDataTypesList(Guid sessionId) {
            return Channel.ExtendedDataTypesList(sessionId);
        }

        public Entity Entity(Guid sessionId, string tableName, bool refresh) {
            return Channel.Entity(sessionId, tableName, refresh);
        }

        public Entity Enum(Guid sessionId, int enumId) {
            return Channel.Enum(sessionId, enumId);
        }

        public Entity ExtendedDataType(Guid sessionId, int edtId) {
            return Channel.ExtendedDataType(sessionId, edtId);
        }

        public Entity View(Guid sessionId, string viewName, bool refresh) {
            return Channel.View(sessionId, viewName, refresh);
        }

        public Entity MainTable(Guid sessionId, string tableName, string fieldName) {
            return Channel.MainTable(sessionId, tableName, fieldName);
        }

        public int EnumNameToId(Guid sessionId, string enumName) {
            return Channel.EnumNameToId(sessionId, enumName);
        }

        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName) {
            return Channel.EnumValueNameToId(sessionId, enumName, enumValueName);
        }

        public int TypeNameToId(Guid sessionId, string typeName) {
            return Channel.TypeNameToId(sessionId, typeName);
        }

        public Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria) {
            return Channel.LabelSearch(sessionId, language, searchCriteria);
        }

        public Session Logon(LogonCredential logonCredential) {
            return Channel.Logon(logonCredential);
        }

        /// <summary>
        /// Logoff ends by session alone, whereas LogoffService also names a ServiceId. Both return
        /// nothing, so failures surface only as exceptions from the channel.
        /// </summary>
        public void Logoff(Guid sessionId, bool updateManagementService) {
            Channel.Logoff(sessionId, updateManagementService);
        }

        public void LogoffService(Guid sessionId, Guid ServiceId) {
            Channel.LogoffService(sessionId, ServiceId);
        }

        public Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language) {
            return Channel.GetLabelsByLanguage(sessionId, labelIdentifier, language);
        }

        public string GetDefaultLanguageCode(Guid sessionId) {
            return Channel.GetDefaultLanguageCode(sessionId);
        }

        public string CompanyDefaultGet(Guid sessionId) {
            return Channel.CompanyDefaultGet(sessionId);
        }

        /// <summary>
        /// Queries go as IServerQuery, an interface, so the concrete query type must be known to
        /// the serializer for the message to be built.
        /// </summary>
        public IQueryResult RunQuery(Guid sessionId, IServerQuery query) {
            return Channel.RunQuery(sessionId, query);
        }

        /// <summary>
        /// All results in dataList go in one message, which the binding's MaxReceivedMessageSize
        /// and reader quotas bound on the receiving side. When ResilientProxy builds the proxy,
        /// those limits come from the ConnectionSettings defaults.
        /// </summary>
        public List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList) {
            return Channel.UploadData(sessionId, dataList);
        }

        public string SharedDataPath() {
            return Channel.SharedDataPath();
        }

        public IQueryResult GetDateInterval(Guid sessionId, string dataareaId) {
            return Channel.GetDateInterval(sessionId, dataareaId);
        }

        public IQueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataAreaId, DateTime systemDate) {
            return Channel.GetDateIntervalWithNewSystemDate(sessionId, dataAreaId, systemDate);
        }

        public DateTime GetSystemDate(Guid sessionId) {
            return Channel.GetSystemDate(sessionId);
        }

        public void SetSystemDate(Guid sessionId, DateTime systemDate) {
            Channel.SetSystemDate(sessionId, systemDate);
        }

        public void SaveServerCache() {
            Channel.SaveServerCache();
        }

        public DataPlatform GetDataPlatform() {
            return Channel.GetDataPlatform();
        }

        #endregion
    }

    #endregion
}
