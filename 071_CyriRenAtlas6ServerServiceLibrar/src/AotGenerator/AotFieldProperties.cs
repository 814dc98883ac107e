/*
 * Lists the property names an AOT field element can carry, from data type and label through
 * data-source binding to edit and mandatory flags.
 */
namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    using System;

    public enum AotFieldProperties
    {
        ExtendedDataType,
        Name,
        Label,
        Help,
        HelpText,
        EnumType,
        DataSource,
        DataField,
        ConfigurationKey,
        StringSize,
        Type,
        Visible,
        Id,
        EnumValue,
        AllowEditOnCreate,
        AllowEdit,
        Mandatory
    }
}
