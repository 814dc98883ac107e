namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Kind of object a data source reads from.
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum DataSourceType
    {
        Table,
        View,
        Query,
        Normal,
        Group,
        SalesAnalytics,
        Cache,
        Map,
        Range,
        Postcache,
        External,
        Temporary
    }
}
