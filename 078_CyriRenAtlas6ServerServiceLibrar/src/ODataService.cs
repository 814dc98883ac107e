/*
 * Serves an OData endpoint's entity sets to clients, configured once from config.xml in the
 * constructor. Logon checks the licence, then gets an Azure AD token for the user and stores it in
 * the session. Every OData call builds client settings through GetODataClientSettings, which sends
 * that session's token with each request. Metadata is read from $metadata, turned into Entity
 * objects and kept in the shared ServerCache, which EntityList and Entity consult after looking
 * the session up. Queries and uploads are passed to the Reporting and Upload helpers, each built
 * with this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.Threading;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Vocabularies;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using Simple.OData.Client;

namespace CyriRen.Atlas6.ServerServiceLibrary.OData
{
    /// <summary>
    /// Data service for an OData (Dynamics 365 "AX7") endpoint. One instance serves every call, in
    /// parallel; each session carries its own bearer token, taken from Azure AD at logon.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ODataService : ServerServiceBase
    {
        /// <summary>
        /// When crossCompany is set, the BeforeRequest hook appends this to each request's query.
        /// The Contains check keeps it from being added a second time when the uri already carries
        /// it.
        /// </summary>
        private const string CROSS_COMPANY_OPTION = "cross-company=true";
        /// <summary>
        /// Used when config.xml gives no UploadBatchSize (a null value), so an unset size means
        /// batches of 100 records.
        /// </summary>
        private const int DEFAULT_UPLOAD_BATCH_SIZE = 100;

        /// <summary>
        /// Read from the config by Install.ConfigDataPlatform rather than fixed, so GetDataPlatform
        /// reports the platform this instance was configured for.
        /// </summary>
        private readonly DataPlatform _dataPlatform;
        private readonly string _url;
        private readonly string _clientId;
        /// <summary>
        /// Besides being the token issuer, it is named in the message of a failed sign-in.
        /// </summary>
        private readonly string _authority;
        private readonly string _resource;
        private readonly Reporting _reporting;
        private readonly Upload _upload;

        /// <summary>
        /// No config is read here: the url, the Azure AD settings and both helpers stay null, and
        /// UploadBatchSize stays 0.
        /// </summary>
        public ODataService()
        {
        }

        /// <summary>
        /// Reads the OData settings (Url, ClientId, Authority, Resource, UploadBatchSize) from the
        /// instance's config.xml.
        /// </summary>
        public ODataService(string serviceName, string portNumber, string serviceDir)
            : base(serviceName, portNumber, serviceDir)
        {
            try
            {
                var config = (ServiceConfigOData)GetServerConfig();
                _dataPlatform = Install.ConfigDataPlatform(config);
                _url = config.Url;
                _clientId = config.ClientId;
                _authority = config.Authority;
                _resource = config.Resource;
                UploadBatchSize = config.UploadBatchSize ?? DEFAULT_UPLOAD_BATCH_SIZE;

                // The licensing server is overridden only when both name and port are given;
                // otherwise the values the base class already holds are kept.
                if (!string.IsNullOrEmpty(config.LicensingServerName) && !string.IsNullOrEmpty(config.LicensingServerPort))
                {
                    LicensingServerName = config.LicensingServerName;
                    LicensingServerPort = config.LicensingServerPort;
                }

                _reporting = new Reporting(this);
                _upload = new Upload(this);
            }
            catch (Exception e)
            {
                // The failure is logged, then rethrown, so the instance is never created half
                // configured.
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.Server);
                throw;
            }
        }

        /// <summary>
        /// Records sent in one OData batch by an upload.
        /// </summary>
        public int UploadBatchSize { get; private set; }

        public override DataPlatform GetDataPlatform()
        {
            return _dataPlatform;
        }

        #region Logon

        /// <summary>
        /// The licence is checked first, so a refused session never signs in; then a token is
        /// taken for the user. A failed sign-in ends the session the check has just opened.
        /// </summary>
        public override Session Logon(LogonCredential logonCredential)
        {
            var session = new ODataSession(logonCredential);
            try
            {
                // A ServiceNotActivatedFault is rethrown as it is. Any other validation failure
                // first removes the user's service session for this ServiceId.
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
                // The sign-in runs only after validation has passed, so a refused licence never
                // reaches Azure AD.
                UpdateAuthorizationToken(session);
            }
            catch (Exception ex)
            {
                Logoff(session.Id, true);
                AtlasEventLog.Write(ex);
                // GetBaseException unwraps the AggregateException that the blocking token call
                // produces, so the client sees the innermost error text, e.g. "Sign-in to 'X'
                // failed: <Azure AD message>".
                var innerException = new LoginFailedException(string.Format("Sign-in to '{0}' failed: {1}", _authority, ex.GetBaseException().Message), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(innerException), new FaultReason(innerException.Message));
            }

            // The client session is built with the culture of the thread handling the logon.
            return session.GenerateClientSession(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Takes a new access token from Azure AD (Authority) for the OData resource with the
        /// user's name and password, and keeps it in the session.
        /// </summary>
        public virtual void UpdateAuthorizationToken(ODataSession session)
        {
            var authenticationContext = new AuthenticationContext(_authority, false);
            // Blocks on the ADAL call; a failure arrives wrapped in an AggregateException. The
            // name and password stay in the session, since a 401 on a metadata read leads to a
            // second call of this method.
            var result = authenticationContext.AcquireTokenAsync(_resource, _clientId, new UserPasswordCredential(session.Username, session.Password)).Result;
            session.AuthorizationToken = result.AccessToken;
        }

        #endregion

        /// <summary>
        /// Client settings for the session: the service root from Url, the session's bearer token
        /// on every request, and with crossCompany the "cross-company=true" option so that a
        /// dataAreaId filter can reach any company, not only the user's default one.
        /// </summary>
        public ODataClientSettings GetODataClientSettings(Guid sessionId, bool ignoreResourceNotFoundException, bool crossCompany)
        {
            var session = (ODataSession)GetServerSession(sessionId);
            // new Uri throws if Url is missing or not an absolute uri, so a bad config surfaces on
            // the first OData call rather than at startup.
            var settings = new ODataClientSettings(new Uri(_url))
            {
                IgnoreResourceNotFoundException = ignoreResourceNotFoundException
            };

            // The hook reads session.AuthorizationToken at each request, not when the settings are
            // built, so a token stored later in that session object is sent by later requests.
            settings.BeforeRequest = request =>
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.AuthorizationToken);
                if (crossCompany && !request.RequestUri.Query.Contains(CROSS_COMPANY_OPTION))
                {
                    var uri = new UriBuilder(request.RequestUri);
                    // UriBuilder.Query includes the leading '?', which Substring(1) drops before
                    // the option is joined. For example, "?$top=10" becomes
                    // "$top=10&cross-company=true", and an empty query becomes just
                    // "cross-company=true".
                    uri.Query = string.IsNullOrEmpty(uri.Query) ? CROSS_COMPANY_OPTION : uri.Query.Substring(1) + "&" + CROSS_COMPANY_OPTION;
                    request.RequestUri = uri.Uri;
                }
            };

            return settings;
        }

        #region Metadata

        /// <summary>
        /// Every entity set of the service's $metadata, read once and kept in the server cache.
        /// </summary>
        public override List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            // The session is looked up even when the list is cached, so an ended session is refused.
            GetServerSession(sessionId);
            // ServerCache.Instance is shared by every session, so the list read with one user's
            // token is returned to all later callers until a refresh.
            if (refresh || ServerCache.Instance.TableList == null)
            {
                var model = GetModel(sessionId);
                var entities = model.EntityContainer.EntitySets().Select(entitySet => CreateEntity(model, entitySet)).ToList();
                foreach (var entity in entities)
                {
                    // Each entity is also cached by its Name attribute, which is the entity set
                    // name, so Entity can find it without scanning the list.
                    ServerCache.Instance.AddEntity(entity.Attributes["Name"], entity);
                }

                ServerCache.Instance.TableList = entities;
            }

            return ServerCache.Instance.TableList;
        }

        public Entity Entity(Guid sessionId, string tableName)
        {
            return Entity(sessionId, tableName, false);
        }

        /// <summary>
        /// One entity set with its fields and navigation relations; an unknown name throws.
        /// </summary>
        public override Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            GetServerSession(sessionId);
            var entity = refresh ? null : ServerCache.Instance.GetEntity(tableName);
            if (entity == null)
            {
                // A miss, or an explicit refresh, reloads the whole $metadata through EntityList
                // and then looks the name up once more.
                EntityList(sessionId, true);
                entity = ServerCache.Instance.GetEntity(tableName);
                if (entity == null)
                {
                    throw new ArgumentException(string.Format("Entity set '{0}' is not in the OData service metadata.", tableName));
                }
            }

            return entity;
        }

        private IEdmModel GetModel(Guid sessionId)
        {
            try
            {
                // Blocks on the async metadata read, so failures come back wrapped in an
                // AggregateException.
                return new ODataClient(GetODataClientSettings(sessionId, false, false)).GetMetadataAsync<IEdmModel>().Result;
            }
            catch (AggregateException ae)
            {
                // An expired token is renewed once, as for queries.
                if (ae.InnerExceptions.Any(e => e is WebRequestException && ((WebRequestException)e).Code == HttpStatusCode.Unauthorized))
                {
                    UpdateAuthorizationToken((ODataSession)GetServerSession(sessionId));
                    // Only one retry is made. If this call fails too, its AggregateException
                    // propagates as it is, with no unwrapping.
                    return new ODataClient(GetODataClientSettings(sessionId, false, false)).GetMetadataAsync<IEdmModel>().Result;
                }
                // Any failure other than a 401 surfaces as its first inner exception rather than
                // the wrapper.
                throw ae.InnerExceptions[0];
            }
        }

        private static Entity CreateEntity(IEdmModel model, IEdmEntitySet entitySet)
        {
            var entityType = entitySet.EntityType();
            var entity = new Entity { DsType = DataSourceType.Table };
            entity.Attributes["Name"] = entitySet.Name;
            entity.Attributes["Label"] = AnnotationValue(model, entitySet, Constants.LABELID_ANNOTATION_TERM) ?? entitySet.Name;
            // The set name is used as the entity name and the type name as its singular. For
            // example, a set "Customers" of type "Customer" gives Name "Customers" and a singular
            // of "Customer".
            entity.Attributes[Constants.SINGULAR_ENTITY_NAME] = entityType.Name;

            var keys = entityType.Key().Select(key => key.Name).ToList();
            foreach (var property in entityType.StructuralProperties())
            {
                var field = new EntityField();
                field.Attributes["Name"] = property.Name;
                field.Attributes["Label"] = AnnotationValue(model, property, Constants.LABELID_ANNOTATION_TERM) ?? property.Name;
                field.Attributes["Type"] = AtlasType(model, property);
                if (property.Type.IsEnum())
                {
                    field.Attributes["EnumType"] = property.Type.FullName();
                }
                else if (property.Type.IsPrimitive())
                {
                    field.Attributes["EdmType"] = property.Type.PrimitiveKind().ToString();
                }
                // bool.ToString stores "True" for each key property and "False" for the rest, so a
                // composite key marks several fields unique.
                field.Attributes["UniqueField"] = keys.Contains(property.Name).ToString();
                AddAnnotation(model, property, Constants.AX_ALLOW_EDIT_ANNOTATION_TERM, "AllowEdit", field);
                AddAnnotation(model, property, Constants.AX_ALLOW_EDIT_ON_CREATE_ANNOTATION_TERM, "AllowEditOnCreate", field);
                AddAnnotation(model, property, Constants.AX_DIMENSION_TYPE_ANNOTATION_TERM, "DimensionTypeProperty", field);
                field.Attributes["DataSourceKey"] = entity.Key;
                entity.Fields[property.Name] = field;
            }

            foreach (var navigation in entityType.NavigationProperties())
            {
                var relation = new EntityRelation();
                relation.Attributes["Name"] = navigation.Name;
                // Stored as "True" when the navigation targets many entities, and "False" for a
                // single entity or an optional one.
                relation.Attributes[Constants.RELATION_IS_COLLECTION_PROPERTY_NAME] = (navigation.TargetMultiplicity() == EdmMultiplicity.Many).ToString();
                var target = entitySet.FindNavigationTarget(navigation) as IEdmEntitySet;
                // When the model binds no target entity set, the target entity type's name is used
                // as the table instead.
                relation.Attributes["Table"] = target != null ? target.Name : navigation.ToEntityType().Name;
                entity.Relations.Add(relation);
            }

            return entity;
        }

        /// <summary>
        /// Maps the EDM type to the Atlas type; an AXType of Time marks a time held as seconds.
        /// </summary>
        private static string AtlasType(IEdmModel model, IEdmStructuralProperty property)
        {
            // The AXType annotation is checked first, so it wins over the EDM kind. An Int32
            // property annotated Time maps to TIME, not INTEGER.
            if ("Time".Equals(AnnotationValue(model, property, Constants.AX_TYPE_ANNOTATION_TERM)))
            {
                return CyriRen.Atlas6.Common.PCL.Constants.SupportedTypes.TIME;
            }

            if (property.Type.IsEnum())
            {
                return CyriRen.Atlas6.Common.PCL.Constants.SupportedTypes.ENUM;
            }

            // Boolean is folded into INTEGER with the small integer kinds. String, Binary and the
            // kinds not listed here fall to STRING.
            switch (property.Type.PrimitiveKind())
            {
                case EdmPrimitiveTypeKind.Guid:
                    return CyriRen.Atlas6.Common.PCL.Constants.SupportedTypes.GUID;
                case EdmPrimitiveTypeKind.Boolean:
                case EdmPrimitiveTypeKind.Byte:
                case EdmPrimitiveTypeKind.SByte:
                case EdmPrimitiveTypeKind.Int16:
                case EdmPrimitiveTypeKind.Int32:
                    return CyriRen.Atlas6.Common.PCL.Constants.SupportedTypes.INTEGER;
                case EdmPrimitiveTypeKind.Int64:
                    return CyriRen.Atlas6.Common.PCL.Constants.SupportedTypes.INT64;
                case EdmPrimitiveTypeKind.Decimal:
                case EdmPrimitiveTypeKind.Double:
                case EdmPrimitiveTypeKind.Single:
                    return CyriRen.Atlas6.Common.PCL.Constants.SupportedTypes.REAL;
                case EdmPrimitiveTypeKind.Date:
                    return CyriRen.Atlas6.Common.PCL.Constants.SupportedTypes.DATE;
                case EdmPrimitiveTypeKind.DateTimeOffset:
                    return CyriRen.Atlas6.Common.PCL.Constants.SupportedTypes.DATETIME;
                case EdmPrimitiveTypeKind.TimeOfDay:
                case EdmPrimitiveTypeKind.Duration:
                    return CyriRen.Atlas6.Common.PCL.Constants.SupportedTypes.TIME;
                default:
                    return CyriRen.Atlas6.Common.PCL.Constants.SupportedTypes.STRING;
            }
        }

        private static void AddAnnotation(IEdmModel model, IEdmVocabularyAnnotatable target, string term, string attributeName, EntityField field)
        {
            var value = AnnotationValue(model, target, term);
            // A missing annotation, or one that is neither a string nor a boolean constant, leaves
            // the attribute unset instead of storing null.
            if (value != null)
            {
                field.Attributes[attributeName] = value;
            }
        }

        private static string AnnotationValue(IEdmModel model, IEdmVocabularyAnnotatable target, string term)
        {
            // Only the first annotation whose term's full name matches is used. A string constant
            // is returned as it is, and a boolean constant as "True" or "False".
            var annotation = model.FindVocabularyAnnotations(target).FirstOrDefault(a => a.Term.FullName() == term);
            if (annotation == null)
            {
                return null;
            }

            var stringValue = annotation.Value as IEdmStringConstantExpression;
            if (stringValue != null)
            {
                return stringValue.Value;
            }

            var boolValue = annotation.Value as IEdmBooleanConstantExpression;
            return boolValue != null ? boolValue.Value.ToString() : null;
        }

        #endregion

        public override IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            // Passed straight to the Reporting helper, which was built with this instance.
            return _reporting.RunQuery(sessionId, query);
        }

        public override List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList)
        {
            // Passed straight to the Upload helper, which was built with this instance.
            return _upload.UploadData(sessionId, dataList);
        }
    }
}
