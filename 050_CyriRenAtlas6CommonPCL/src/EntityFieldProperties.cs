/*
 * Property names read for a field of an entity, from its extended data type, labels and enum to
 * its size, visibility, edit and mandatory flags.
 */
using System;

namespace CyriRen.Atlas6.Common.PCL
{
    public enum EntityFieldProperties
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
