namespace CyriRen.Atlas40.AtlasCommon.LicensingUtilities
{
    /// <summary>
    /// Kind of concurrent licence a client asks for.
    /// </summary>
    /// <remarks>
    /// Atlas 4.0 enum, written from the members its Atlas 4.0 callers use. Values are implicit from 0
    /// in declaration order.
    /// </remarks>
    public enum ConcurrentLicenseType
    {
        Concurrent,
        Shared,
        SingleUse
    }
}
