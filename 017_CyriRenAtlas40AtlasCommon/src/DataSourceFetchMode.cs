/*
 * Declares the two ways a data source can be fetched, with explicit values zero and one.
 */
namespace CyriRen.Atlas40.AtlasCommon
{
    public enum DataSourceFetchMode
    {
        OneToOne = 0,
        OneToMany = 1
    }
}
