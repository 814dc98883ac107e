using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager
{
    /// <summary>
    /// Pairs a cache name with the query that filled it and the fields that describe the cached
    /// columns.
    /// </summary>
    public class CacheEntry
    {
        private readonly CyriRen.Atlas40.AtlasCommon.Type.Query _cacheQuery;
        private readonly FieldCollection _fields = new FieldCollection();

        /// <summary>
        /// The cached result.
        /// </summary>
        public FieldCollection Fields { get { return _fields; } }

        /// <summary>
        /// The filter used to create the cached result.
        /// </summary>
        public CyriRen.Atlas40.AtlasCommon.AxType.Aot CacheAot { get; set; }

        /// <summary>
        /// The name of the cache
        /// </summary>
        public string Name { get; set; }

        public CyriRen.Atlas40.AtlasCommon.Type.Query CacheQuery { get { return _cacheQuery; } }

        /// <summary>
        /// The fields are copied into this entry's own collection, so later changes to the passed
        /// sequence do not affect it.
        /// </summary>
        public CacheEntry(string name, CyriRen.Atlas40.AtlasCommon.Type.Query cacheQuery, IEnumerable<FieldDescription> fields,
                          CyriRen.Atlas40.AtlasCommon.AxType.Aot cacheAot)
        {
            _cacheQuery = cacheQuery;
            _fields.AddRange(fields);
            Name = name;
            CacheAot = cacheAot;
        }
    }
}
