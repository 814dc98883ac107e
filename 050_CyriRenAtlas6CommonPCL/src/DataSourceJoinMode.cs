namespace CyriRen.Atlas6.Common.PCL
{
    public enum DataSourceJoinMode
    {
        /// <summary>
        /// Outer joins keep parent rows that have no match.
        /// </summary>
        InnerJoin, OuterJoin
    }
}
