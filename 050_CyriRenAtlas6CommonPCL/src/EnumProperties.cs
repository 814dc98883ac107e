/*
 * Property names read from an enum's definition, such as its label, style and display length.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum EnumProperties
    {
        Name,
        Help,
        DisplayLength,
        Label,
        ConfigurationKey,
        Style,
        UseEnumValue,
        AnalysisUsage
    }
}
