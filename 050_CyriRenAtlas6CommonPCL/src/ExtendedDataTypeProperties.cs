/*
 * Property names read from an extended data type, including what it extends and its array length.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum ExtendedDataTypeProperties
    {
        Name,
        Label,
        HelpText,
        Extends,
        Id,
        ArrayLength
    }
}
