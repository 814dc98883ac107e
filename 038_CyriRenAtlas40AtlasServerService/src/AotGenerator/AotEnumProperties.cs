/*
 * Lists eight property names as enum members, valued 0 through 7 in declaration order.
 */
namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    public enum AotEnumProperties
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
