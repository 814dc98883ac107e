/*
 * Builds the wizard's editable query model from a stored query definition. The base class calls
 * the overrides here for connections, data sources, filters and output fields. Entity metadata
 * comes from the callback and is cached per connection and data source for the loader's lifetime.
 * A field or data source with no matching metadata is still created but flagged IsMissing, keeping
 * its stored name and label. Cache data sources are resolved against the document's caches, which
 * are fetched at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.Query;
using QueryExtension = CyriRen.Atlas6.Common.PCL.PresentationLayer.QueryExtension;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewQueryLoader : NewQueryLoaderBase
    {
        /// <summary>
        /// Two-level cache keyed by connection name, then data source name; null results are stored
        /// too, so a missing entity is looked up only once.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Entity>> EntityLookup = new Dictionary<string, Dictionary<string, Entity>>();

        private NewQueryLoader(INewQueryLoaderCallback callback)
        {
            Callback = callback;
            // Lazy defers fetching the document's caches until a cache data source is first
            // resolved, then reuses the list.
            CachesInDocument = new Lazy<List<CacheDefinition>>(() => Callback.GetAvailableCaches());
        }

        public static NewQueryLoader Create(INewQueryLoaderCallback callback)
        {
            return new NewQueryLoader(callback);
        }

        public static NewQueryLoader Create(IAtlasController atlas)
        {
            return new NewQueryLoader(new AtlasNewQueryLoaderCallback(atlas));
        }

        private INewQueryLoaderCallback Callback { get; set; }

        protected override NewFilter CreateFilter(FieldString filterModel, NewDataSource ds)
        {
            var systemName = filterModel.Name;

            // When the field is missing from the entity, the name and label are taken from the
            // stored filter instead; the label falls back to the name.
            var entityField = GetEntityField(ds, systemName);
            var isMissing = entityField == null;

            var f = new NewFilter(ds, entityField);
            f.IsPassThrough = filterModel.IsPassThroughFilter;
            if (isMissing)
            {
                f.Name = systemName;
                f.Label = QueryExtension.GetLabel(filterModel) ?? f.Name;
            }

            f.IsMissing = isMissing;

            return f;
        }

        protected override NewField CreateOutputField(NewDataSource ds, FieldOutputField outputModel)
        {
            var systemName = outputModel.Name;

            // A missing output field keeps its stored name, with its stored label or else the name
            // as the system label.
            var entityField = GetEntityField(ds, systemName);
            var isMissing = entityField == null;

            var f = new NewField(ds, entityField);
            if (isMissing)
            {
                f.Name = systemName;
                f.SystemLabel = QueryExtension.GetLabel(outputModel) ?? systemName;
            }

            f.IsMissing = isMissing;

            return f;
        }

        private EntityField GetEntityField(NewDataSource ds, string fieldName)
        {
            var entity = GetEntity(ds.Query.ConnectionName, ds.Name);
            EntityField entityField = null;
            if (entity != null)
            {
                // Fields absent from the entity leave entityField null, which callers treat as
                // missing.
                entity.Fields.TryGetValue(fieldName, out entityField);
            }
            return entityField;
        }

        private Entity GetEntity(string connectionName, string dsName)
        {
            Dictionary<string, Entity> lookupTable;
            // Both names are dictionary keys, so a null connection or data source name throws
            // ArgumentNullException.
            if (!EntityLookup.TryGetValue(connectionName, out lookupTable))
            {
                lookupTable = new Dictionary<string, Entity>();
                EntityLookup.Add(connectionName, lookupTable);
            }
            Entity entity;
            if (!lookupTable.TryGetValue(dsName, out entity))
            {
                entity = Callback.EntityByName(connectionName, dsName);
                lookupTable.Add(dsName, entity);
            }
            return entity;
        }

        protected override NewDataConnection CreateConnection(string connectionName)
        {
            return NewDataConnection.Create(Callback.GetService(connectionName));
        }

        protected override NewDataSource CreateDataSource(string connectionName, DataSource dataSource)
        {
            var ds = base.CreateDataSource(connectionName, dataSource);

            var entity = GetEntity(connectionName, ds.Name);
            // LoadDefaultFromEntity is called even when the entity is null, in which case
            // IsMissing is set.
            ds.IsMissing = entity == null;
            ds.LoadDefaultFromEntity(entity);

            return ds;
        }

        private Lazy<List<CacheDefinition>> CachesInDocument { get; set; }

        protected override string GetCacheRefersTo(DataSource dataSource)
        {
            // Cache names match ignoring case; a cache that is not found, or has no cache object,
            // stops the load with an exception.
            var cacheDefinition = CachesInDocument.Value.FirstOrDefault(cache => cache.CacheName.Equals(dataSource.Name, StringComparison.InvariantCultureIgnoreCase));
            if (cacheDefinition != null && cacheDefinition.Cache != null)
            {
                return cacheDefinition.Cache.RefersTo;
            }

            throw new Exception($"Cache '{dataSource.Name}' not found. Unable to load query.");
        }

        protected override void ResolveColumnLabel(IOutputField outputField, string customLabel, string customDisplayLabel)
        {
            // Uses the connection of the field's own data source, or else the first non-empty
            // connection among the query's queries; the result can still be null.
            var connectionName = (outputField as NewField)?.DataSource?.Query?.ConnectionName;
            if (string.IsNullOrEmpty(connectionName))
            {
                connectionName = Query.Queries.Select(query => query.ConnectionName).FirstOrDefault(con => !string.IsNullOrEmpty(con));
            }
            NewQueryHelper.SetCustomLabel(outputField, customLabel, connectionName, Callback.ResolveLabel);
        }
    }
}
