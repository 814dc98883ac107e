/*
 * Properties read for a table-like entity: its keys, label, title fields, the audit fields also
 * named in AxTableOptionalFields, documentation and whether data is saved per company.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum EntityProperties
    {
        Name,
        PrimaryIndex,
        SecurityKey,
        Label,
        TableGroup,
        TitleField1,
        TitleField2,
        ModifiedDateTime,
        ModifiedBy,
        ModifiedTransactionId,
        CreatedDateTime,
        CreatedBy,
        ModifiedDate,
        ModifiedTime,
        CreatedDate,
        CreatedTime,
        DeveloperDocumentation,
        SaveDataPerCompany
    }
}
