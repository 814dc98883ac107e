/*
 * Two fetch modes. The other four names alias these two values, so ToString on such a value may
 * return either name.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum DataSourceFetchMode
    {
        OneToOne, OneToMany,
        // Used by CyriRen.Atlas6.CommonClient (051).
        FetchSingleRow = OneToOne, FetchAll = OneToMany, ForceFetch = OneToOne, FilterIfNotFetched = OneToMany
    }
}
