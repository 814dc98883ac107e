namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Values of QueryBuildDataSource.orderMode: sort the rows, or group them by the sort fields.
    /// </summary>
    public enum OrderMode
    {
        OrderBy = 0,
        GroupBy = 1
    }
}
