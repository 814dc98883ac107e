namespace CyriRen.Atlas40.AtlasClientServiceApp.Library.Common
{
    /// <summary>
    /// The LicenseCapabilities value of an Atlas 4.0 licence file.
    /// </summary>
    public enum Enum_LicCapabilities
    {
        FullOfficeClient = 0,
        RuntimeClientOnly = 1,
        ExcelClientOnly = 2
    }
}
