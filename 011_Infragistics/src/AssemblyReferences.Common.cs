/// <summary>
/// Groups compile-time string constants for the assembly name, product, description base and build
/// configuration, plus the base name used to find the string resources; it holds no state or
/// behavior.
/// </summary>
internal class AssemblyRef
{
    public const string BaseResourceName = "Infragistics.Documents.Core.strings";

    internal const string AssemblyName = "InfragisticsWPF4.Documents.Core.v12.2";

    internal const string AssemblyProduct = "InfragisticsWPF4.Documents.Core";

    internal const string AssemblyDescriptionBase = "Infragistics Documents Core class library";

    internal const string Configuration = "Release";

    internal const string ProductTitleSuffix = "";
}
