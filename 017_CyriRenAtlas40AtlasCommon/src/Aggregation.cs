namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// How a column or field is aggregated.
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum Aggregation
    {
        None,
        Sum,
        Average,
        Count,
        Min,
        Max,
        Group,
        ValueField,
        Percentage,
        Rank,
        ALL
    }
}
