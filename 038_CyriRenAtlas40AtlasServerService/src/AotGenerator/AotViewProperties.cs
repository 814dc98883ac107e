namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Property names read from a view node; parsed by name, so member names must match the AOT
    /// property keys exactly.
    /// </summary>
    public enum AotViewProperties
    {
        Name,
        Label,
        TitleField1,
        TitleField2,
        TableGroup,
        SecurityKey,
        PrimaryIndex,
        SaveDataPerCompany
    }
}
