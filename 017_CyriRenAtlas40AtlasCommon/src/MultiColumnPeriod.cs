namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// The time unit of each column when an upload column is split into several periods; None when
    /// the column is not split.
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum MultiColumnPeriod
    {
        Day,
        Week,
        Month,
        Year,
        Quarter,
        None
    }
}
