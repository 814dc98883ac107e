/*
 * Runs a query against the cache for a session, under the service's CacheLockObj, which the
 * cache-replacing CacheManager setter also takes.
 */
using System;
using CyriRen.Atlas6.CacheManager;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    internal class Reporting : IReporting
    {
        private readonly HubSpotServerService _service;
        private AtlasCacheManager _cacheManager;

        internal AtlasCacheManager CacheManager { set { lock (_service.CacheLockObj) { _cacheManager = value; } } }

        internal Reporting(HubSpotServerService service, AtlasCacheManager cacheManager)
        {
            _service = service;
            _cacheManager = cacheManager;
        }

        public IQueryResult RunQuery(Guid sessionId, IServerQuery query)
        {
            lock (_service.CacheLockObj)
            {
                // The session lookup comes first, inside the lock, and its result is discarded.
                _service.GetServerSession(sessionId);

                // The query runs while the lock is held.
                return _cacheManager.RunQuery(query);
            }
        }
    }
}
