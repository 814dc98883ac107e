namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Field property names as they appear in AOT property text; parsing goes by name, so renaming
    /// a member stops that property from matching.
    /// </summary>
    public enum AotFieldProperties
    {
        ExtendedDataType,
        /// <summary>
        /// Short name of the extended data type property of view fields.
        /// </summary>
        EDT,
        Name,
        Label,
        Help,
        HelpText,
        EnumType,
        DataSource,
        DataField,
        ConfigurationKey,
        StringSize,
        ExtendedStringSize,
        Type,
        Visible,
        Id,
        EnumValue,
        AllowEditOnCreate,
        AllowEdit,
        Mandatory
    }
}
