/*
 * Names the attributes that query objects keep in their Attributes dictionaries; IServerQuery and
 * IMasterQuery key those dictionaries by this enum. The attributes cover company and language
 * settings, paging and offsets, insert and delete flags, upload callbacks and record counts.
 * Values count up from zero in declaration order, so inserting a member shifts the number of every
 * member after it.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum AtlasQueryAttributeName
    {
        DataAreaId,
        Id,
        Language,
        Property,
        RecordLimit,
        SysValue,
        CacheName,
        ReturnValue,
        ReturnField,
        DisableValidation,
        PageStartIndex,
        PageLimit,
        AtomicTransaction,
        InsertChildRecordsFirst,
        IgnoreIfRecordExist,
        DoInsert,
        DoDelete,
        DataAreaId_Ref,
        CrossCompany,
        SuccessMethodCall,
        FailureMethodCall,
        /// <summary>
        /// Names such as sqloffsetstart keep their exact spelling, because an enum's name, not its
        /// number, is what ToString and Enum.Parse use.
        /// </summary>
        NextX,
        Offset,
        sqloffsetstart,
        sqloffsetend,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.AX (071).
        FirstRowsOnly,
        IgnoreFilter,
        UserExtensionDeleteMethodFlag,
        PostUploadMssDataSource,
        PostUploadMss,
        FailedPostUploadMss,
        IgnoreForeignKeysAndConstraints,
        QueryBeginRecordCount,
        QueryEndRecordCount,
        Reserved4,
        // Used by CyriRen.Atlas6.ServerServiceLibrary.OLAP (079).
        RowCount,
        // Used by CyriRen.Atlas6.CommonClient (051).
        BatchUploadReturnFieldName,
        LookupRefersTo,
        // Used by CyriRen.Atlas6.Controls.MVM (055) uploads.
        OverwritePreviousImportedData, HasInventDim, MakeNewInventDim, LookupInventDim
    }
}
