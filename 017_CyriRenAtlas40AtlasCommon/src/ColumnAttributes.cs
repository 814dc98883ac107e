namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Keys of Column.Attributes; the member names are the keys.
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum ColumnAttributes
    {
        Deduct,
        DefaultValueFromParent,
        DefaultValueFromChild,
        IsMandatory,
        FromValue,
        ToValue,
        MultiColumnIsMulti,
        Alias,
        MultiColumn,
        ParaStyleName,
        ParaTotalStyleName,
        ColumnOutputNo,
        MultiColumnPeriod,
        HeaderLineBreak,
        FooterLineBreak,
        HeaderPageBreak,
        FooterPageBreak,
        HideGroupTotal,
        IncludeReportGroupIfNoData,
        ShowGroupColumnHeadings,
        FormatString,
        ShowMissingPeriods,
        HeadingNumbering,
        DataRoundingType,
        FromToDateFormat,
        Begin,
        End,
        AsOf,
        AsOfDateTime,
        MultiColumnNumColumns,
        MultiColumnStartDateFieldKey,
        ReportHeader,
        HEADER_STYLE,
        FOOTER_STYLE,
        DateTimeAutoInit,
        MultiColumnFirstColumn,
        DateKey,
        KeyFieldForAppend,
        TotalLabel,
        Instructions,
        IsSkipZero,
        MultiColumnPeriodCount,
        CustomLabel,
        NumberSequence,
        PositiveFieldKey,
        NegativeFieldKey,
        Incremental,
        MultiColumnPeriodMultiplier,
        Visible,
        OutputColumnNo,
        IsInMultiColumnGroup,
        ValidationString,
        MultiColumnValue,
        MISSING_PERIOD_FOR_DATE_RANGE,
        LISTING_MISSING_PERIOD
    }
}
