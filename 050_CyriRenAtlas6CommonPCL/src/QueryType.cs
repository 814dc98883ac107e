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
        ComplexID
    }
}
