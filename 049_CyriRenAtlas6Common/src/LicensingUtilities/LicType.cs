namespace CyriRen.Atlas6.Common.LicensingUtilities
{
    /// <summary>
    /// Sets out the different license types able to be used
    /// </summary>
    public enum LicType
    {
        /// <summary>
        /// Trial is zero and so is the default for an unset LicType.
        /// </summary>
        Trial,
        Partner,
        Customer,
        Provisional,
        Training,
        Subscription,
        Development,
        // Used by CyriRen.Atlas6.ManagementServiceLibrary (063).
        MobileProcessor
    }
}
