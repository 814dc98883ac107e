/*
 * Lets query building look up entity metadata and the named relations of a table.
 */
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.CacheManager
{
    public interface IAtlasQueryBuilderCallback
    {
        Entity GetEntity(string name);
        EntityRelation GetEntityRelation(string tableName, string relationName);
    }
}
