namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Sort direction of a column or field.
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum SortOrder
    {
        Ascending,
        Descending,
        None,
        NoSort,
        Real,
        Asc,
        Desc,
        Increasing,
        Decreasing,
        NoOrder
    }
}
