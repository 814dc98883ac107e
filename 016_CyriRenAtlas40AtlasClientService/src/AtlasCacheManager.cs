/*
 * Keeps named snapshots of query results in memory so that later queries can read them as a data
 * source of their own. AddCache picks a name and wraps the result in a CacheEntry, which remaps
 * every output field onto one cache data source. It then builds an Aot table definition from the
 * query's columns and finally rewrites each row under the remapped keys before storing the entry,
 * replacing any entry of the same name. The order matters because building the Aot can add a
 * DataAreaId column and mapping that the row rewrite then needs. Lookups return null for unknown
 * names, and a cache query is recognised by its primary data source's type and name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary
{
    [SuppressMessage("ReSharper", "LocalizableElement")]
    public class AtlasCacheManager
    {
        #region Cache entry class

        /// <summary>
        /// Holds one cached result, a data source of type Cache named after the cache, and a map
        /// from each source field key to the key of its counterpart on that data source; the map is
        /// what lets rows and the table definition be moved onto the cache.
        /// </summary>
        public class CacheEntry
        {
            private QueryResult _cacheData;
            private Query _cacheQuery;
            private Aot _cacheAot;
            private DataSource _cacheDataSource;
            /// <summary>
            /// Keyed by original field key; the values are cache field keys, and AddOutputField
            /// keeps them distinct by renaming on a clash.
            /// </summary>
            private readonly Dictionary<string, string> _cacheFieldMap;
            private string _cacheName = String.Empty;

            /// <summary>
            /// The label and the mapped fields both come from cacheData.Query, not from the
            /// cacheQuery argument, so the two queries may differ. For example, a cache named
            /// CacheList_1 gets a label such as "CacheList_1: " followed by the result's primary
            /// data source label.
            /// </summary>
            public CacheEntry(string cacheName, Query cacheQuery, QueryResult cacheData)
            {
                CacheName = cacheName;
                CacheData = cacheData;
                Query = cacheQuery;
                string label = string.Format("{0}: {1}", cacheName, cacheData.Query.PrimaryDataSource.Label);
                _cacheDataSource = new DataSource(DataSourceType.Cache, cacheName, label, -1);
                _cacheFieldMap = new Dictionary<string, string>();
                InitializeFieldKeyMap(CacheData.Query);
            }

            /// <summary>
            /// Visits every output field of every data source, so fields of joined tables are
            /// mapped as well as those of the primary one.
            /// </summary>
            private void InitializeFieldKeyMap(Query query)
            {
                foreach (DataSource dataSource in query.DataSources)
                {
                    foreach (var entry in dataSource.OutputFields)
                    {
                        AddOutputField(entry.Value);
                    }
                } 
            }

            /// <summary>
            /// Creates the cache-side copy of a field and records the mapping. If an earlier field
            /// already produced the same cache key, the name is prefixed once with the field's data
            /// source name: a second Amount from data source B becomes B_Amount. Only this one
            /// rename is tried. The same original key cannot be mapped twice, because
            /// Dictionary.Add rejects duplicates.
            /// </summary>
            public void AddOutputField(FieldOutputField field)
            {
                var fieldName = field.Name;
                var newField = new FieldOutputField(null, fieldName, null, CacheDataSource, field.Type);
                var key = newField.Key;
                if (_cacheFieldMap.ContainsValue(key))
                {
                    // There is also same table in other AOT and has same field name, if so, then
                    // concatenate AOT name at field name
                    fieldName = String.Format("{0}_{1}", field.DsName, fieldName);
                    newField = new FieldOutputField(null, fieldName, null, CacheDataSource, field.Type);
                    key = newField.Key;
                }
                CacheDataSource.OutputFields.Add(newField.Key, newField);
                _cacheFieldMap.Add(field.Key, key);
            }

            public Dictionary<string, string> FieldKeyToCacheKey
            {
                get { return _cacheFieldMap; }
            }

            public string CacheName
            {
                get { return _cacheName; }
                set { _cacheName = value; }
            }

            public QueryResult CacheData
            {
                get { return _cacheData; }
                set { _cacheData = value; }
            }

            /// <summary>
            /// The query passed to the constructor; it is kept separately from CacheData.Query,
            /// which PostProcessCacheResult later replaces.
            /// </summary>
            public Query Query
            {
                get { return _cacheQuery; }
                private set { _cacheQuery = value; }
            }

            /// <summary>
            /// Null until AddCache assigns the result of BuildCacheAOT.
            /// </summary>
            public Aot CacheAot
            {
                get { return _cacheAot; }
                set { _cacheAot = value; }
            }

            public DataSource CacheDataSource
            {
                get { return _cacheDataSource; }
            }
        }

        #endregion

        /// <summary>
        /// Entries keyed by cache name, compared case-sensitively; AddCache overwrites an existing
        /// name and nothing in this class removes one.
        /// </summary>
        private readonly Dictionary<string,CacheEntry> _caches = new Dictionary<string, CacheEntry>();

        /// <summary>
        /// Returns the name actually used, which is generated when cacheName is null or empty.
        /// usedAots must hold an Aot for every data source named by the result's columns. When no
        /// column is DataAreaId, it must also be non-empty, with a DataAreaId field in its first
        /// Aot.
        /// </summary>
        public string AddCache(string cacheName, Query cacheQuery, QueryResult cacheData, Dictionary<string, Aot> usedAots)
        {
            var name = cacheName;
            if (String.IsNullOrEmpty(cacheName))
            {
                name = GetNextCacheName(cacheData.Query);
            }

            CacheEntry cacheEntry = new CacheEntry(name, cacheQuery, cacheData);

            Aot cacheAot = BuildCacheAOT(cacheEntry, usedAots);
            cacheEntry.CacheAot = cacheAot;

            // Runs after BuildCacheAOT so that a DataAreaId column and mapping added there are
            // carried into the rewritten rows.
            PostProcessCacheResult(cacheEntry);

            _caches[name] = cacheEntry;

            return name;
        }

        /// <summary>
        /// A null or empty name gives false instead of reaching ContainsKey, which throws on null.
        /// </summary>
        public bool CacheExists(string cacheName)
        {
            bool result = false;
            if (!String.IsNullOrEmpty(cacheName))
            {
                result = _caches.ContainsKey(cacheName);
            }
            return result;
        }

        /// <summary>
        /// Unlike CacheExists, this passes a null name on to TryGetValue, which throws
        /// ArgumentNullException; an unknown name yields null.
        /// </summary>
        private CacheEntry GetCache(string cacheName)
        {
            CacheEntry result;
            _caches.TryGetValue(cacheName, out result);
            return result;
        }

        public QueryResult GetCacheData(string cacheName)
        {
            CacheEntry entry = GetCache(cacheName);
            QueryResult result = null;
            if (entry != null)
            {
                result = entry.CacheData;
            }
            return result;
        }

        public Aot GetCacheAot(string cacheName)
        {
            CacheEntry entry = GetCache(cacheName);
            Aot result = null;
            if (entry != null)
            {
                result = entry.CacheAot;
            }
            return result;
        }

        /// <summary>
        /// Builds a base name from the aggregation and ranking of the query, then adds the entry
        /// count plus one. An aggregated ranked query with two caches stored gives
        /// CacheRankedSummary_3; if that name is taken, it tries CacheRankedSummary_3_copy1, then
        /// _copy2 and so on until a free name is found.
        /// </summary>
        public string GetNextCacheName(Query query)
        {
            bool isAggregated = query.hasAggregation();
            string ranking = query.QueryType== QueryType.RankedList ? "Ranked" : string.Empty;
            string baseName = String.Format(isAggregated ? "Cache{0}Summary" : "Cache{0}List", ranking);
            string count = (_caches.Count+1).ToString();
            string total = String.Format("{0}_{1}", baseName, count);
            var names = new List<string>(_caches.Keys);
            int copyCounter = 1;
            var uniqueName = total;
            while (names.Contains(uniqueName))
            {
                uniqueName = String.Format("{0}_copy{1}", total, copyCounter++);
            }
            
            return uniqueName;
        }

        /// <summary>
        /// Copies every row into a new QueryResultImpl whose query holds only the cache data
        /// source, so afterwards CacheData.Query no longer describes the original tables. Each row
        /// becomes a dictionary keyed by cache keys. A result field key without a map entry throws
        /// KeyNotFoundException.
        /// </summary>
        private void PostProcessCacheResult(CacheEntry cacheEntry)
        {
            var result = cacheEntry.CacheData;
            var query = new QueryImpl();
            query.AddDataSource(cacheEntry.CacheDataSource);
            var data = new List<Dictionary<string, object>>();
            result.InitReader();
            while (result.Read())
            {
                var dic = new Dictionary<string, object>();
                foreach (var fieldKey in result.FieldKeys)
                {
                    dic.Add(cacheEntry.FieldKeyToCacheKey[fieldKey], result.GetValue(fieldKey));
                }
                data.Add(dic);
            }
            cacheEntry.CacheData = new QueryResultImpl(query, data);
        }

        /// <summary>
        /// Builds the definition that presents the cache as a table, with one AxField for each
        /// column. Each field is named by the last dot-separated part of its cache key, so a key
        /// ending in .B_Amount gives B_Amount. If the source table's Aot already knows the field
        /// name, that definition is reused; otherwise a minimal visible field is made from the
        /// column's own attributes.
        /// </summary>
        private Aot BuildCacheAOT(CacheEntry cacheEntry, Dictionary<string, Aot> aots)
        {
            string name = cacheEntry.CacheName;
            Query query = cacheEntry.CacheData.Query;
            var axCache = new Aot();
            axCache.Attributes["Name"] = name;
            axCache.Attributes["Label"] = cacheEntry.CacheDataSource.Label;
            var _cacheFields = new Dictionary<string, AxField>();
            foreach (Column column in query.Columns)
            {
                if (column.Fields == null || column.Fields.Count == 0)
                    continue;
                // Only the first field of each column is used, and columns without fields are
                // skipped.
                FieldOutputField field = column.Fields[0];
                var dataSourceName = field.DsName;
                // Throws KeyNotFoundException if aots has no entry for the column's data source.
                var aot = aots[dataSourceName];
                string originKey = cacheEntry.FieldKeyToCacheKey[field.Key];
                string[] keyTokens = originKey.Split('.');
                string fieldName = keyTokens[keyTokens.Length - 1];
                AxField axField;
                if (aot.Fields.ContainsKey(field.Name))
                {
                    axField = aot.Fields[field.Name];
                }
                else
                {
                    axField = new AxField();
                    string helpText;
                    field.Attributes.TryGetValue("HelpText", out helpText);
                    axField.Attributes["HelpText"] = helpText;
                    axField.Attributes["Label"] = field.Label;
                    axField.Attributes["Type"] = field.Type;
                    axField.Attributes["DataSourceId"] = aot.Id.ToString();
                    axField.Attributes["Visible"] = "Yes";
                }

                axField.Attributes["Name"] = fieldName;
                axField.Attributes["DataSourceKey"] = cacheEntry.CacheDataSource.Key;

                var key = axField.Attributes["Name"];
                // Keyed by the final name, so a later column that ends in the same name replaces
                // an earlier one.
                _cacheFields[key] = axField;
            }

            axCache.Fields = _cacheFields;

            const string groupName = "AutoReport";
            var autoReportGroup = new AxGroup();
            autoReportGroup.Attributes["Name"] = groupName;
            // The group gets a copy taken now, so the DataAreaId added below appears in Fields but
            // not in the AutoReport group.
            autoReportGroup.Fields = new Dictionary<string, AxField>(_cacheFields);
            axCache.Groups.Add(groupName, autoReportGroup);
            // When no column supplied DataAreaId, it is borrowed from the first Aot and registered
            // in four places: the result's primary data source, the result's columns, the cache
            // field map and the entry's own Query. This lets the row rewrite find both the column
            // and its mapping.
            if (!axCache.Fields.ContainsKey("DataAreaId"))
            {
                var axInstances = new List<Aot>(aots.Values);
                // Takes the first Aot in the dictionary's enumeration order.
                var dataareaField = axInstances[0].Fields["DataAreaId"];
                axCache.Fields.Add("DataAreaId", dataareaField);
                FieldOutputField fieldInstance = new FieldOutputField(string.Empty, "DataAreaId", "DataAreaId", query.PrimaryDataSource, "String"); // String is set because it is not included as regular field in table
                if (!query.PrimaryDataSource.OutputFields.ContainsKey(fieldInstance.Key))
                {
                    query.PrimaryDataSource.OutputFields.Add(fieldInstance.Key, fieldInstance);
                }
                cacheEntry.CacheData.AddColumn(fieldInstance);
                cacheEntry.AddOutputField(fieldInstance);
                // A second instance is needed because cacheEntry.Query can be a different object
                // from CacheData.Query.
                fieldInstance = new FieldOutputField(string.Empty, "DataAreaId", "DataAreaId", cacheEntry.Query.PrimaryDataSource, "String");
                if (!cacheEntry.Query.PrimaryDataSource.OutputFields.ContainsKey(fieldInstance.Key))
                {
                    cacheEntry.Query.PrimaryDataSource.OutputFields.Add(fieldInstance.Key, fieldInstance);
                }
            }
            return axCache;
        }

        public static bool IsCacheQuery(Query query)
        {
            return query.PrimaryDataSource.DataSourceType == DataSourceType.Cache;
        }

        public static string GetCacheName(Query query)
        {          
            // Equals the cache name for queries built on a CacheDataSource, because CacheEntry
            // names that data source after the cache.
            var cacheName = query.PrimaryDataSource.Name;
            return cacheName;
        }
        /// <summary>
        /// Public counterpart of GetCache, with the same null-key and unknown-name behaviour.
        /// </summary>
        public CacheEntry GetCacheEntry(string cacheName)
        {
            CacheEntry result;
            _caches.TryGetValue(cacheName, out result);
            return result;
        }
    }
 }
