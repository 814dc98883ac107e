namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Property names read from a table node; parsed by name, so member names must match the AOT
    /// property keys exactly.
    /// </summary>
    public enum AotTableProperties
    {
        Name,
        Label,
        TitleField1,
        TitleField2,
        TableGroup,
        SecurityKey,
        PrimaryIndex,
        SaveDataPerCompany,
        ModifiedDate,
        ModifiedTime,
        ModifiedDateTime,
        ModifiedBy,
        ModifiedTransactionId,
        CreatedDate,
        CreatedTime,
        CreatedDateTime,
        CreatedBy
    }
}
