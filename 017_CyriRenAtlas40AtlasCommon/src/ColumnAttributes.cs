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
        MultiColumn,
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
        FromValue,
        ToValue,
        Begin,
        End,
        AsOf,
        AsOfDateTime,
        ParaStyleName,
        ParaTotalStyleName,
        TotalLabel,
        OutputColumnNo,
        CustomLabel,
        DateKey,
        DefaultValueFromChild,
        DefaultValueFromParent,
        Incremental,
        IsMandatory,
        KeyFieldForAppend,
        MultiColumnFirstColumn,
        MultiColumnPeriod,
        MultiColumnPeriodMultiplier,
        NegativeFieldKey,
        NumberSequence,
        PositiveFieldKey,
        Visible,
        MultiColumnNumColumns,
        MultiColumnStartDateFieldKey,
        MultiColumnValue,
        IsInMultiColumnGroup,
        Instructions,
        IsSkipZero,
        DateTimeAutoInit,
        Deduct,
        ReportHeader,
        HEADER_STYLE,
        FOOTER_STYLE,
        ValidationString,
        MISSING_PERIOD_FOR_DATE_RANGE,
        LISTING_MISSING_PERIOD
    }
}
