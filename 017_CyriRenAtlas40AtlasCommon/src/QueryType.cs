namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// What a query does (report, balance, lookup, upload, ...).
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum QueryType
    {
        Balance,
        Report,
        ReportCrosstab,
        Insert,
        Update,
        Delete,
        QueryRun,
        InsertDynamic,
        Aggregation,
        LedgerPeriod,
        NoSelect,
        IndividualQueryRun,
        QueryRunBased,
        ExecutionQuery,
        Companies,
        InsertDynamicDetail,
        DeleteAndInsert,
        UpdateAndInsert,
        IndirectSerialization,
        PostAggregation,
        Superlative,
        JoinMode,
        None,
        Standard,
        Detail,
        CustomReport,
        Prompted,
        Table,
        Lookup,
        Cache,
        Label,
        ColumnarReport,
        ColumnarPivot,
        CalculationOnly,
        TableFormula,
        TempTable,
        Upload,
        ExcelWorkbookUpload,
        ExcelWebQueryUpload,
        WordDocumentUpload,
        PowerPointUpload,
        BankStatementUpload,
        JournalUpload,
        Array,
        Attribute,
        Formula,
        Inspector,
        Multi,
        BatchPlus,
        BatchPlus2,
        ImportBalance,
        ImportJournals,
        ImportTrialBalance,
        UploadSpreadsheet,
        UploadSpreadsheetPlus
    }
}
