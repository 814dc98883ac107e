/*
 * Serves entity metadata for a session by reading from an AtlasCacheManager while holding the
 * owning service's CacheLockObj. Each read first passes the session id to the service's
 * GetServerSession and then queries the cache inside the same lock. The write-only CacheManager
 * property can replace the cache at any time, and it takes that same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.CacheManager;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    internal class Metadata : IMetadata
    {
        private readonly HubSpotServerService _service;
        /// <summary>
        /// Not readonly because the CacheManager setter replaces it, and it is only read or written
        /// under CacheLockObj.
        /// </summary>
        private AtlasCacheManager _cacheManager;

        /// <summary>
        /// Using the readers' lock means a swap waits for any read in progress, and no read runs
        /// while the swap happens.
        /// </summary>
        internal AtlasCacheManager CacheManager { set { lock (_service.CacheLockObj) { _cacheManager = value; } } }

        public Metadata(HubSpotServerService service, AtlasCacheManager cacheManager)
        {
            _service = service;
            _cacheManager = cacheManager;
        }

        public Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            lock (_service.CacheLockObj)
            {
                // The returned session is discarded. The call is made inside the lock and before
                // any cache access.
                _service.GetServerSession(sessionId);
                // Whatever TryGetEntity returns for the name is passed straight to the caller.
                return _cacheManager.TryGetEntity(tableName);
            }
        }

        public List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            lock (_service.CacheLockObj)
            {
                _service.GetServerSession(sessionId);
                // ToList builds a new list while the lock is held, so the caller gets a separate
                // list of the entity values and does not enumerate the cache's own collection.
                return _cacheManager.Entities.Select(i => i.Value).ToList();
            }
        }

        public List<Entity> EnumList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public List<Entity> ExtendedDataTypesList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        public Entity Enum(Guid sessionId, int enumId)
        {
            throw new NotImplementedException();
        }

        public Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            throw new NotImplementedException();
        }

        public Entity View(Guid sessionId, string viewName, bool refresh)
        {
            throw new NotImplementedException();
        }

        public Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            throw new NotImplementedException();
        }

        public int EnumNameToId(Guid sessionId, string enumName)
        {
            throw new NotImplementedException();
        }

        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            throw new NotImplementedException();
        }

        public int TypeNameToId(Guid sessionId, string typeName)
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            throw new NotImplementedException();
        }
    }
}
