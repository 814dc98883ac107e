using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;

using CyriRen.Atlas6.CacheManager;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;

using Newtonsoft.Json.Linq;

namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    /// <summary>
    /// Serves the HubSpot portal's CRM objects from a SQLite cache that a download from the HubSpot
    /// Web API fills. The first metadata or query call loads the cache when it is empty; the refresh
    /// timer reloads it at the daily refresh time, after the incremental refresh period or when a
    /// refresh is forced. A new cache is built beside the one in use and swapped in when complete.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class HubSpotServerService : ServerServiceBase
    {
        #region Declaration

        private const DataPlatform _dataPlatform = DataPlatform.HubSpot;

        /// <summary>appSetting of the service's .exe.config naming the HubSpot API host.</summary>
        private const string API_BASE_URL_SETTING = "HubSpotApiBaseUrl";
        private const string DEFAULT_API_BASE_URL = "https://api.hubapi.com";

        /// <summary>Records asked for per page (the most the contacts list gives).</summary>
        internal const int PAGE_SIZE = 100;

        /// <summary>
        /// The legacy (hapikey) endpoints of each HubSpot object type: where its properties and its
        /// paged record list are, and the names each list uses for paging and the record id.
        /// </summary>
        private sealed class HubSpotObject
        {
            public string Name;
            public string PropertiesPath;
            public string ListPath;
            public string CountParameter;
            public string OffsetParameter;
            public string PropertyParameter;
            public string ListName;
            public string HasMoreName;
            public string OffsetName;
            public string IdName;
        }

        private static readonly HubSpotObject[] HubSpotObjects =
        {
            new HubSpotObject { Name = "contacts", PropertiesPath = "/properties/v1/contacts/properties", ListPath = "/contacts/v1/lists/all/contacts/all", CountParameter = "count", OffsetParameter = "vidOffset", PropertyParameter = "property", ListName = "contacts", HasMoreName = "has-more", OffsetName = "vid-offset", IdName = "vid" },
            new HubSpotObject { Name = "companies", PropertiesPath = "/properties/v1/companies/properties", ListPath = "/companies/v2/companies/paged", CountParameter = "limit", OffsetParameter = "offset", PropertyParameter = "properties", ListName = "companies", HasMoreName = "has-more", OffsetName = "offset", IdName = "companyId" },
            new HubSpotObject { Name = "deals", PropertiesPath = "/properties/v1/deals/properties", ListPath = "/deals/v1/deal/paged", CountParameter = "limit", OffsetParameter = "offset", PropertyParameter = "properties", ListName = "deals", HasMoreName = "hasMore", OffsetName = "offset", IdName = "dealId" },
        };

        /// <summary>A cache column and the HubSpot property it is filled from.</summary>
        private sealed class FieldMap
        {
            public string ObjectName;
            public string PropertyName;
            public string TypeName;
            public bool TypeFromLookups;
        }

        private readonly Metadata _metadata;
        private readonly Reporting _reporting;
        private readonly IHubspotWeb _web = new HubspotWeb();
        private readonly object _cacheLockObj = new object();
        private readonly object _refreshLock = new object();
        private readonly string _apiBaseUrl;
        private AtlasCacheManager _cacheManager;
        private IServiceConfigHubSpot _config;
        private volatile bool _dataLoaded;
        private volatile bool _abortDownloads;
        private Timer _refreshTimer;

        #endregion

        #region Constructors

        public HubSpotServerService()
        {
        }

        /// <summary>
        /// Reads the HubSpot settings (ApiKey, refresh times, licensing server) from the service's
        /// config.xml and the API host from the HubSpotApiBaseUrl appSetting of its .exe.config.
        /// </summary>
        public HubSpotServerService(string serviceName, string portNumber, string serviceDir)
            : base(serviceName, portNumber, serviceDir)
        {
            try
            {
                _config = (IServiceConfigHubSpot)GetServerConfig();
                LicensingServerName = _config.LicensingServerName;
                LicensingServerPort = _config.LicensingServerPort;

                var exeConfig = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(serviceDir, Install.DataPlatformConfig(_dataPlatform).ConfigFilename) };
                var baseUrl = ConfigurationManager.OpenMappedExeConfiguration(exeConfig, ConfigurationUserLevel.None).AppSettings.Settings[API_BASE_URL_SETTING];
                _apiBaseUrl = (baseUrl != null && !string.IsNullOrWhiteSpace(baseUrl.Value) ? baseUrl.Value : DEFAULT_API_BASE_URL).TrimEnd('/');

                _cacheManager = AtlasCacheManager.CreateMemoryCache();
                _metadata = new Metadata(this, _cacheManager);
                _reporting = new Reporting(this, _cacheManager);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(e, AtlasEventLog.EventSource.ServerService);
                throw;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Held while the cache is read or swapped.
        /// </summary>
        internal object CacheLockObj => _cacheLockObj;

        #endregion

        #region IAtlasServerService

        public override DataPlatform GetDataPlatform()
        {
            return _dataPlatform;
        }

        public override List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            EnsureDataLoaded(sessionId);
            return _metadata.EntityList(sessionId, refresh);
        }

        public override Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            EnsureDataLoaded(sessionId);
            return _metadata.Entity(sessionId, tableName, refresh);
        }

        public override IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            EnsureDataLoaded(sessionId);
            return _reporting.RunQuery(sessionId, query);
        }

        public override Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language)
        {
            return new Dictionary<string, string>();
        }

        #endregion

        #region Refresh

        /// <summary>
        /// Checks every minute whether a refresh is due; the first check is a minute after the start
        /// when startWithDelay is set.
        /// </summary>
        public void StartRefreshTimer(bool startWithDelay)
        {
            _abortDownloads = false;
            StopRefreshTimer();
            _refreshTimer = new Timer(OnRefreshTimer, null, startWithDelay ? TimeSpan.FromMinutes(1) : TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        public void StopRefreshTimer()
        {
            var timer = _refreshTimer;
            _refreshTimer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// Stops a running download at its next page and waits up to the given seconds for it to end.
        /// </summary>
        public void AbortDownloadsAndDownloadsAndWait(int seconds)
        {
            _abortDownloads = true;
            if (Monitor.TryEnter(_refreshLock, TimeSpan.FromSeconds(seconds)))
            {
                Monitor.Exit(_refreshLock);
            }
        }

        /// <summary>
        /// The session is checked first, so a rejected session starts no download. A failed download
        /// reaches the caller as its exception; the next call tries again.
        /// </summary>
        private void EnsureDataLoaded(Guid sessionId)
        {
            GetServerSession(sessionId);
            if (_dataLoaded)
            {
                return;
            }

            lock (_refreshLock)
            {
                if (!_dataLoaded)
                {
                    RefreshData();
                }
            }
        }

        private void OnRefreshTimer(object state)
        {
            // A refresh still running (from the timer or a caller) makes this tick do nothing.
            if (!Monitor.TryEnter(_refreshLock))
            {
                return;
            }

            try
            {
                if (RefreshDue(DateTime.Now))
                {
                    RefreshData();
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ServerService);
            }
            finally
            {
                Monitor.Exit(_refreshLock);
            }
        }

        /// <summary>
        /// Due when nothing is loaded, when forced, when the incremental refresh period (minutes) has
        /// passed since the last refresh, or when today's daily refresh time ("HH:mm") has passed
        /// since it.
        /// </summary>
        internal bool RefreshDue(DateTime now)
        {
            if (!_dataLoaded || _config.ForceDataRefresh || !_config.LastRefreshTime.HasValue)
            {
                return true;
            }

            DateTime last = _config.LastRefreshTime.Value;
            if (_config.IncrementalRefreshPeriod.HasValue && _config.IncrementalRefreshPeriod.Value > 0
                && now >= last.AddMinutes(_config.IncrementalRefreshPeriod.Value))
            {
                return true;
            }

            TimeSpan dailyTime;
            if (!string.IsNullOrWhiteSpace(_config.DailyRefreshTime)
                && TimeSpan.TryParse(_config.DailyRefreshTime, CultureInfo.InvariantCulture, out dailyTime))
            {
                DateTime todays = now.Date.Add(dailyTime);
                return now >= todays && last < todays;
            }

            return false;
        }

        /// <summary>
        /// Downloads every HubSpot object type that is not excluded into a new cache, swaps it in and
        /// records the refresh in the service config.
        /// </summary>
        private void RefreshData()
        {
            var started = DateTime.Now;
            AtlasEventLog.Write("HubSpot data refresh started", EventLogEntryType.Information, AtlasEventLog.EventSource.ServerService);
            var cacheManager = AtlasCacheManager.CreateMemoryCache();
            try
            {
                foreach (var hubSpotObject in HubSpotObjects.Where(o => !ExcludedEntities.Instance.ContainsKey(o.Name)))
                {
                    Download(hubSpotObject, cacheManager);
                }
            }
            catch
            {
                cacheManager.Dispose();
                throw;
            }

            AtlasCacheManager old;
            lock (CacheLockObj)
            {
                old = _cacheManager;
                _cacheManager = cacheManager;
                _metadata.CacheManager = cacheManager;
                _reporting.CacheManager = cacheManager;
                _dataLoaded = true;
            }

            old.Dispose();

            _config.LastRefreshTime = started;
            _config.LastRefreshDuration = (int)(DateTime.Now - started).TotalSeconds;
            _config.ForceDataRefresh = false;
            try
            {
                UpdateConfig(_config);
            }
            catch (Exception ex)
            {
                // The data is loaded; only the record of the refresh is lost.
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ServerService);
            }

            AtlasEventLog.Write(string.Format("HubSpot data refresh finished in {0} s", _config.LastRefreshDuration), EventLogEntryType.Information, AtlasEventLog.EventSource.ServerService);
        }

        /// <summary>
        /// Builds the object's entity from its properties, then reads its records page by page into
        /// the cache.
        /// </summary>
        private void Download(HubSpotObject hubSpotObject, AtlasCacheManager cacheManager)
        {
            var properties = JArray.Parse(_web.GetAsync(Uri(hubSpotObject.PropertiesPath, null), hubSpotObject.Name, 0).GetAwaiter().GetResult());

            string entityName = EntityNameLookups.Instance.TransformName(hubSpotObject.Name);
            var entity = new Entity().SetName(entityName).SetLabel(entityName);
            var fields = new List<FieldMap>();
            AddField(entity, fields, hubSpotObject.Name, hubSpotObject.IdName, hubSpotObject.IdName, "integer").SetUnique(true);
            foreach (JObject property in properties)
            {
                string propertyName = (string)property["name"];
                if (string.IsNullOrEmpty(propertyName) || ((bool?)property["deleted"] ?? false)
                    || ExcludedFields.Instance.ContainsEntityField(hubSpotObject.Name, propertyName))
                {
                    continue;
                }

                AddField(entity, fields, hubSpotObject.Name, propertyName, (string)property["label"] ?? propertyName, (string)property["type"] ?? "string");
            }

            var propertyQuery = new StringBuilder();
            foreach (var field in fields.Skip(1))
            {
                propertyQuery.Append('&').Append(hubSpotObject.PropertyParameter).Append('=').Append(System.Uri.EscapeDataString(field.PropertyName));
            }

            string offset = null;
            int page = 0;
            bool hasMore;
            do
            {
                if (_abortDownloads)
                {
                    throw new OperationCanceledException("The HubSpot download was stopped");
                }

                string query = hubSpotObject.CountParameter + "=" + PAGE_SIZE
                    + (offset != null ? "&" + hubSpotObject.OffsetParameter + "=" + System.Uri.EscapeDataString(offset) : string.Empty)
                    + propertyQuery;
                var result = JObject.Parse(_web.GetAsync(Uri(hubSpotObject.ListPath, query), hubSpotObject.Name, page++).GetAwaiter().GetResult());

                var rows = new List<object[]>();
                foreach (JObject record in (JArray)result[hubSpotObject.ListName] ?? new JArray())
                {
                    var values = (JObject)record["properties"] ?? new JObject();
                    var row = new object[fields.Count];
                    for (int i = 0; i < fields.Count; i++)
                    {
                        object value = i == 0
                            ? (object)(string)record[hubSpotObject.IdName]
                            : (string)values[fields[i].PropertyName]?["value"];
                        JTokenType tokenType = JTokenType.None;
                        string valueType = null;
                        row[i] = fields[i].TypeFromLookups
                            ? FieldTypeLookups.Instance.ConvertToType(fields[i].ObjectName, fields[i].PropertyName, value, ref tokenType, ref valueType)
                            : FieldTypeLookups.Instance.ConvertToType(value, fields[i].TypeName, ref tokenType, ref valueType);
                    }

                    rows.Add(row);
                }

                cacheManager.AddEntityData(entity, rows);

                hasMore = (bool?)result[hubSpotObject.HasMoreName] ?? false;
                offset = (string)result[hubSpotObject.OffsetName];
            }
            while (hasMore && offset != null);
        }

        /// <summary>
        /// Adds a cache field for a HubSpot property. Its name and type come through the lookup
        /// lists; a name already taken is left out.
        /// </summary>
        private static EntityField AddField(Entity entity, List<FieldMap> fields, string objectName, string propertyName, string label, string hubSpotType)
        {
            string fieldName = FieldNameLookups.Instance.TransformName(objectName, propertyName);
            if (entity.Fields.ContainsKey(fieldName))
            {
                AtlasEventLog.Write(string.Format("HubSpot property {0}.{1} left out: field name {2} is already used", objectName, propertyName, fieldName), EventLogEntryType.Warning, AtlasEventLog.EventSource.ServerService);
                return new EntityField();
            }

            // The type lookups' entry for the field wins over the HubSpot property type.
            JTokenType tokenType = JTokenType.None;
            string valueType = null;
            bool typeFromLookups = FieldTypeLookups.Instance.ContainsEntityField(objectName, propertyName);
            if (typeFromLookups)
            {
                FieldTypeLookups.Instance.ConvertToType(objectName, propertyName, null, ref tokenType, ref valueType);
            }
            else
            {
                FieldTypeLookups.Instance.ConvertToType(null, hubSpotType, ref tokenType, ref valueType);
            }

            var field = new EntityField().SetName(fieldName).SetLabel(label).SetFieldType(valueType ?? Constants.SupportedTypes.STRING).SetVisible();
            entity.AddField(field);
            fields.Add(new FieldMap { ObjectName = objectName, PropertyName = propertyName, TypeName = hubSpotType, TypeFromLookups = typeFromLookups });
            return field;
        }

        /// <summary>
        /// A complete request uri on the configured API host, the API key as its hapikey parameter.
        /// </summary>
        private string Uri(string path, string query)
        {
            return _apiBaseUrl + path + "?hapikey=" + System.Uri.EscapeDataString(_config.ApiKey ?? string.Empty)
                + (string.IsNullOrEmpty(query) ? string.Empty : "&" + query);
        }

        #endregion
    }
}
