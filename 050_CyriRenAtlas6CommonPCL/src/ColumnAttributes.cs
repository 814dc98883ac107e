/*
 * Names the attributes a report column can carry, such as totals, formatting, multi-column
 * periods, ranges, sorting and cross-tab or matrix types. Values are numbered from zero in
 * declaration order.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum ColumnAttributes
    {
        ManagedColumnContent,
        TotalsCalculation,
        FormatString,
        ShowMissingPeriods,
        OutputColumnNo,
        FromToDateFormat,
        DataRoundingType,
        MultiColumn,
        NumColumns,
        Period,
        PeriodCount,
        StartDateFieldKey,
        SkipZero,
        Mandatory,
        Instructions,
        Incremental,
        RangeFrom,
        RangeTo,
        CustomLabel,
        ManagedColumnTotalsCalculation,
        SortOrder,
        CrossTabColumnType,
        MatrixColumnType,
    }
}
