namespace CyriRen.Atlas6.Common.PCL
{
    public enum QueryType
    {
        /// <summary>
        /// Balance and Report read data; the other members change data or write journals.
        /// </summary>
        Balance, Report, Insert, Replace, Delete, Update, UpdateInsert, JournalHeader, JournalLine, Select,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.AX (071).
        Join, Lookup, PostFilter, InsertHeader, InsertLine, UpdateHeader,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.DB (074).
        Add, Merge, Upload, Remove,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.OData (078).
        InsertWithKeyResult, DeleteInsert, JournalLineInsertWithKeyResult, Fetch,
        // Used by CyriRen.Atlas6.ClientServiceLibrary (048).
        DataOnly,
        BankStatementUpload,
        JournalUpload,
        BasicID,
        ComplexID,
        CalculationOnly,
        Cache,
        ExcelWorkbookUpload,
        ExcelWebQueryUpload,
        WordDocumentUpload,
        PowerPointUpload,
        // Used by CyriRen.Atlas6.Controls.MVM (055) wizards.
        FormulaBasedReverseReversals, MultiLinedReverseReversals, UploadSummary, Value,
        // Used by CyriRen.Atlas6.Controls.MVM (055) uploads: append/find-replace/update uploads and their templates
        // insert/replace/update; a journal upload is its header's type, the second journal kind loads as JournalUpload.
        Append = Insert, FindReplace = Replace, PrUploadAppend = Insert, PrUploadUpdate = Update, PrUploadFindReplace = Replace,
        PrJournalHeaderCreate = JournalHeader, PrJournalLinesCreate = JournalLine,
        Create = JournalHeader, Journal = JournalHeader, Journals = JournalHeader, TableDataImport = JournalHeader,
        ExtendedJournal = JournalUpload, ProposedJournals = JournalUpload, TableDataImportExpansion = JournalUpload,
        // Used by CyriRen.Atlas6.Controls.MVM (055) batch and upload samples.
        PositionInformation, WaisTextQueries, Notifications, Parts, OrFlow, UploadSoft
    }
}
