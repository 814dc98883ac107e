namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Kind of report column.
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum ColumnType
    {
        AXField,
        CalculatedField,
        ManagedColumn,
        Expression,
        Formula,
        VisibleFields,
        Structure,
        MetaData,
        DETAILTOTALS,
        Output,
        ClientPropertyBound,
        Aggregate,
        // The designer's name for a managed column (024).
        Special = ManagedColumn
    }
}
