namespace CyriRen.Atlas40.AtlasCommon.Type
{
    /// <summary>
    /// Keys of Query.Attributes; the member names are the keys.
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum AtlasQueryAttributeName
    {
        DataAreaId,
        ReportTitle,
        IGNORE_VALIDATION,
        INSERT_CHILD_RECORD_FIRST,
        INSERT_RECORD_WITHOUT_VALIDATION,
        ReportInsertMethod,
        ShowReportTitle,
        ColumnHeadings,
        ContentControlTitle,
        COMPANY_ARRAY,
        CrossCompany,
        IGNORE_RECORD_IF_EXISTS,
        DO_DELETE,
        DelayedCommit,
        DataAreaName,
        PagesStart,
        PagesEnd,
        MaxResults,
        PageLimit,
        PageStartIndex,
        QueryRunLockFlag,
        PostMethodParameterField,
        PostMethod,
        PostErrorMethod,
        AutoRetrieveMasterQueryResult,
        ReturnField,
        Label,
        Rename,
        TransposeSelected,
        CSIMode,
        LevelIndent,
        ReportTitleStyle,
        CacheName,
        Query_Wrapper,
        LookupReturnValue,
        Dataview_LookupReturnColumn,
        LookupType,
        Language,
        ChartType,
        Measure,
        PivotLevels,
        ClearDuplicates,
        LookupRefersTo,
        DefaultSelectedFieldKey,
        BatchUploadReturnLocation
    }
}
