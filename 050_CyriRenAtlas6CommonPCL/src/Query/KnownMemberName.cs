namespace CyriRen.Atlas6.Common.PCL
{
    /// <summary>
    /// Named values of members with a special meaning. A field with no aggregation is a group-by
    /// field of a summarising query (see DataSource.HasAggregation).
    /// </summary>
    public static class KnownMemberName
    {
        public const Aggregation GroupBy = Aggregation.None;
    }
}
