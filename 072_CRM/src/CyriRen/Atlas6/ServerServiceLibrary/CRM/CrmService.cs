using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Entity = CyriRen.Atlas6.Common.Metadata.Entity;

namespace CyriRen.Atlas6.ServerServiceLibrary.CRM
{
    /// <summary>
    /// The Atlas data service for Dynamics CRM: one instance shared by every client call. Each
    /// session holds its own organization service proxy; metadata goes to the ServerCache.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CrmService : ServerServiceBase
    {
        private readonly Reporting _reporting;
        private readonly Upload _upload;
        private readonly DataPlatform _dataPlatform = DataPlatform.CRM2015;
        // Option sets become Atlas enums; id 1 is the shared Boolean enum (MetaData.addBoolean).
        private int _lastEnumId = 1;
        private readonly object _enumLock = new object();

        public CrmService()
        {
        }

        public CrmService(string serviceName, string portNumber, string serviceDir)
            : base(serviceName, portNumber, serviceDir)
        {
            ServerDateFormat = "yyyy-MM-dd";
            try
            {
                // The host saves the cache under the service name on stop; it is read back here.
                string fileName = ServiceName + CACHE_FILE_EXTENSION;
                if (AtlasFile.FileExists(fileName, AtlasFile.AtlasIOLocation.Common))
                {
                    if (!SaveCache)
                    {
                        AtlasFile.Delete(fileName, AtlasFile.AtlasIOLocation.Common);
                    }
                    else
                    {
                        try
                        {
                            using (var stream = AtlasFile.OpenStream(fileName, FileMode.Open, FileAccess.Read, AtlasFile.AtlasIOLocation.Common))
                            {
                                ServerCache.RestoreInstanceFromStream(stream);
                                stream.Close();
                            }
                        }
                        catch (Exception e)
                        {
                            AtlasEventLog.Write(string.Format("CrmService: Failed to restore server cache for {0}", serviceName), EventLogEntryType.Error, AtlasEventLog.EventSource.CRMService);
                            AtlasEventLog.Write(e, AtlasEventLog.EventSource.CRMService);
                        }
                    }
                }

                // config.xml (OrganisationUri, CrmOnline, LicensingServer) through the service config.
                IServiceConfig config = GetServerConfig();
                _dataPlatform = (DataPlatform)System.Enum.Parse(typeof(DataPlatform), config.DataPlatform);
                OrganizationUri = new Uri(((IServiceConfigCRM)config).OrganisationUri);
                LicensingServerName = config.LicensingServerName;
                LicensingServerPort = config.LicensingServerPort;

                var doc = System.Xml.Linq.XDocument.Load(Path.Combine(serviceDir, CyriRen.Atlas6.ServerServiceLibrary.Resources.Config.SERVICECONFIG));
                var crmOnline = doc.Root.Element(ISCRMONLINE_NODE);
                bool isOnline;
                CrmAuthType = crmOnline != null && bool.TryParse(crmOnline.Value, out isOnline) && isOnline
                    ? AuthenticationProviderType.OnlineFederation
                    : AuthenticationProviderType.ActiveDirectory;

                _reporting = new Reporting(this);
                _upload = new Upload(this);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.CRMService);
                throw;
            }
        }

        /// <summary>The organization service address (config.xml OrganisationUri).</summary>
        public Uri OrganizationUri { get; private set; }

        public AuthenticationProviderType CrmAuthType { get; private set; }

        /// <summary>Format of dates in FetchXML conditions and uploaded date values.</summary>
        public string ServerDateFormat { get; set; }

        #region User

        public override Session Logon(LogonCredential logonCredential)
        {
            var session = new CRMServerSession(logonCredential, OrganizationUri, CrmAuthType);
            try
            {
                // The licence check comes first, so a refused session never reaches CRM.
                ValidateSession(session);
            }
            catch (FaultException<ServiceNotActivatedFault>)
            {
                throw;
            }
            catch (Exception)
            {
                RemoveUserServiceSession(session, logonCredential.ServiceId);
                throw;
            }

            try
            {
                session.LogonToCrm(logonCredential);
            }
            catch (Exception ex)
            {
                // The licence check passed but CRM refused: the half-made session is dropped here
                // and at the management service, and the client gets CRM's reason.
                Logoff(session.Id, false);
                RemoveUserServiceSession(session, logonCredential.ServiceId);
                var innerException = new LoginFailedException(ex.Message, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(innerException), new FaultReason(innerException.Message));
            }
            return session.GenerateClientSession(Thread.CurrentThread.CurrentCulture);
        }

        public override void Logoff(Guid sessionId, bool updateManagementService)
        {
            lock (SessionsLock)
            {
                ((CRMServerSession)GetServerSession(sessionId)).DisposeCrmOrgProxy();
            }
            base.Logoff(sessionId, updateManagementService);
        }

        #endregion

        #region Metadata

        /// <summary>
        /// All CRM entities as Id/Name/Label rows. The first call (or refresh) reads the whole
        /// metadata and caches every entity with its fields and relations.
        /// </summary>
        public override List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            lock (ServerCache.Instance.TableListLock)
            {
                if (refresh || ServerCache.Instance.TableList == null)
                {
                    OrganizationServiceProxy proxy = ((CRMServerSession)GetServerSession(sessionId)).CrmOrganizationObject;
                    var response = (RetrieveAllEntitiesResponse)proxy.Execute(new RetrieveAllEntitiesRequest
                    {
                        EntityFilters = EntityFilters.Entity | EntityFilters.Attributes | EntityFilters.Relationships,
                        RetrieveAsIfPublished = true
                    });
                    var entities = new List<Entity>();
                    foreach (EntityMetadata entityMetadata in response.EntityMetadata.OrderBy(r => r.LogicalName))
                    {
                        entities.Add(ToAtlasEntity(entityMetadata));
                    }
                    ServerCache.Instance.TableList = MetaData.AtlasEntityListToTableList(entities);
                }
                return ServerCache.Instance.TableList;
            }
        }

        public override List<Entity> EnumList(Guid sessionId)
        {
            return EntityList(sessionId, false);
        }

        /// <summary>One entity with its fields and relations, from the cache unless refresh is set.</summary>
        public override Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            Entity entity = refresh ? null : ServerCache.Instance.GetEntity(tableName);
            if (entity == null)
            {
                OrganizationServiceProxy proxy = ((CRMServerSession)GetServerSession(sessionId)).CrmOrganizationObject;
                var response = (RetrieveEntityResponse)proxy.Execute(new RetrieveEntityRequest
                {
                    LogicalName = tableName,
                    EntityFilters = EntityFilters.Entity | EntityFilters.Attributes | EntityFilters.Relationships,
                    RetrieveAsIfPublished = true
                });
                entity = ToAtlasEntity(response.EntityMetadata);
            }
            return entity;
        }

        public override int EnumNameToId(Guid sessionId, string enumName)
        {
            return int.Parse(ServerCache.Instance.GetEnumIdBasedOnEnumName(enumName).ToString());
        }

        internal Entity ToAtlasEntity(EntityMetadata entityMetadata)
        {
            Entity entity = MetaData.CRMEntityToAtlasEntity(entityMetadata);
            // Option sets of the entity's list fields become Atlas enums, so filters on them can
            // turn names into option values.
            lock (_enumLock)
            {
                foreach (EnumAttributeMetadata attribute in entityMetadata.Attributes.OfType<EnumAttributeMetadata>())
                {
                    if (attribute.OptionSet != null && ServerCache.Instance.GetEnumIdBasedOnEnumName(attribute.OptionSet.Name) == null)
                    {
                        // Ids of enums restored from the cache file are skipped.
                        while (ServerCache.Instance.GetEnum(_lastEnumId + 1) != null)
                        {
                            _lastEnumId++;
                        }
                        MetaData.addEnumulation(attribute.OptionSet, ++_lastEnumId);
                    }
                }
            }
            return entity;
        }

        #endregion

        #region Reporting and upload

        public override IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            return _reporting.RunQuery(sessionId, query);
        }

        public override List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
        {
            return _upload.UploadData(sessionId, dataList);
        }

        /// <summary>
        /// Runs the query as FetchXML page by page (each page passes back the previous page's
        /// paging cookie) and returns all records in one collection.
        /// </summary>
        public EntityCollection RetrieveCrmRecords(OrganizationServiceProxy service, IServerQuery query)
        {
            EntityCollection records = null;
            string pagingCookie = null;
            int pageNumber = 1;
            while (true)
            {
                string fetchXml = FetchXmlQueryLibrary.GenerateFetchXML(query, this, pagingCookie, pageNumber);
                EntityCollection page = service.RetrieveMultiple(new FetchExpression(fetchXml));
                if (records == null)
                {
                    records = page;
                }
                else
                {
                    records.Entities.AddRange(page.Entities);
                }
                if (!page.MoreRecords)
                {
                    break;
                }
                pagingCookie = page.PagingCookie;
                pageNumber++;
            }
            records.MoreRecords = false;
            return records;
        }

        #endregion

        #region Service

        public override DataPlatform GetDataPlatform()
        {
            return _dataPlatform;
        }

        /// <summary>Closes the CRM proxy of every open session before the service stops.</summary>
        public void preShutdownCleanup()
        {
            foreach (CRMServerSession session in GetAllServerSessions().OfType<CRMServerSession>())
            {
                session.DisposeCrmOrgProxy();
            }
        }

        /// <summary>
        /// Writes the metadata cache under the service name and removes the open sessions from
        /// the management service.
        /// </summary>
        public override void SaveServerCache()
        {
            List<Guid> userList = GetAllServerSessions().Select(r => r.ClientSessionId).ToList();

            using (var stream = AtlasFile.OpenStream(ServiceName + CACHE_FILE_EXTENSION, FileMode.Create, FileAccess.Write,
                                                     AtlasFile.AtlasIOLocation.Common))
            {
                ServerCache.SaveInstanceToStream(stream);
                stream.Close();
            }

            if (userList.Count == 0)
            {
                return;
            }
            IManagementService proxy = null;
            try
            {
                proxy = GetManagementServiceProxy();
                proxy.RemoveUsers(userList);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.CRMService);
            }
            finally
            {
                CloseMangementServiceProxy(proxy);
            }
        }

        #endregion
    }
}
