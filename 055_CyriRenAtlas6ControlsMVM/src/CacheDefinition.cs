/*
 * Holds one cache as callers see it: its query, name, data source and the control entry it refers
 * to.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class CacheDefinition
    {
        public ClientQuery CacheQuery { get; set; }
        public string CacheName { get; set; }

        public DataSource Cache { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays false until assigned.
        /// </summary>
        public bool IsReadOnly { get; set; }
        public ControlEntry RefersTo { get; set; }

        public CacheDefinition(ClientQuery cacheQuery, string cacheName, DataSource cache, ControlEntry refersTo)
        {
            RefersTo = refersTo;
            CacheQuery = cacheQuery;
            CacheName = cacheName;
            Cache = cache;
        }
    }
}
