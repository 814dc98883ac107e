namespace CyriRen.Atlas40.AtlasClientServiceApp.View
{
    /// <summary>
    /// The licence options of the activation screen, in the order of its list.
    /// </summary>
    public enum AtLicenseType
    {
        SingleUse,
        Concurrent,
        Shared
    }
}
