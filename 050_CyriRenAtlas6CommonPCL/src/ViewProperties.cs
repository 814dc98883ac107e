/*
 * Properties read from a view. The first seven share names and numbers with EntityProperties, but
 * SaveDataPerCompany is 7 here and 17 there.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum ViewProperties
    {
        Name,
        PrimaryIndex,
        SecurityKey,
        Label,
        TableGroup,
        TitleField1,
        TitleField2,
        SaveDataPerCompany
    }
}
