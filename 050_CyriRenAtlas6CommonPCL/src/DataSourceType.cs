namespace CyriRen.Atlas6.Common.PCL
{
    public enum DataSourceType
    {
        /// <summary>
        /// The kind of a data source; the type becomes part of the key built by
        /// Constants.CreateDataSourceKey.
        /// </summary>
        Table, View, Query, Cache, Temporary, BufferedTemporary
    }

}
