namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Property names read from an extended data type node; parsed by name, so member names must
    /// match the AOT property keys exactly.
    /// </summary>
    public enum AotExtendedDataTypeProperties
    {
        Name,
        Label,
        HelpText,
        ArrayLength,
        Extends
    }
}
