/*
 * Lists the kinds of management events as a [Flags] bitmask, so a subscriber can ask for several
 * in one value and the service can test each bit. Bits 0 to 11 carry the distinct events. The
 * later members reuse those bits under other names, and All sets every one of them.
 */
using System;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract
{
    /// <summary>
    /// Aliases share values with the base members, so Enum.ToString or Enum.GetName may print
    /// either name for a value; compare values, not printed names.
    /// </summary>
    [Flags]
    public enum EventType
    {
        OnlineUserListChange = 1 << 0,
        Error = 1 << 1,
        Info = 1 << 2,
        LicensePoolChange = 1 << 3,
        DesignerConcurrentUserCountChange = 1 << 4,
        DesignerMaxConcurrentUserLimitChange = 1 << 5,
        RuntimeConcurrentUserCountChange = 1 << 6,
        RuntimeMaxConcurrentUserLimitChange = 1 << 7,
        ServicesLicenseUpdated = 1 << 8,
        ForceDisconnectByOtherUser = 1 << 9,
        MobileConcurrentUserCountChange = 1 << 10,
        MobileMaxConcurrentUserLimitChange = 1 << 11,
        // Names CyriRen.Atlas6.ManagementServiceLibrary (063) raises the same events under; each
        // takes the bit of the event it names, so no new bit is used.
        ErrorMsg = Error,
        ErrorMessage = Error,
        InfoMsg = Info,
        OnlineUserCountUpdated = OnlineUserListChange,
        OnlineUserRefresh = OnlineUserListChange,
        LicencePoolUpdated = LicensePoolChange,
        GetLicenseKeysFromPool = LicensePoolChange,
        DesignerConcurrentUserCountUpdated = DesignerConcurrentUserCountChange,
        UpdateDesignLicenseCount = DesignerConcurrentUserCountChange,
        DesignerMaxConcurrentUserLimitUpdated = DesignerMaxConcurrentUserLimitChange,
        UpdateDesignLimit = DesignerMaxConcurrentUserLimitChange,
        RuntimeConcurrentUserCountUpdated = RuntimeConcurrentUserCountChange,
        UpdateRuntimeLicenseCount = RuntimeConcurrentUserCountChange,
        RuntimeMaxConcurrentUserLimitUpdated = RuntimeMaxConcurrentUserLimitChange,
        UpdateRuntimeLimit = RuntimeMaxConcurrentUserLimitChange,
        MobileConcurrentUserCountUpdated = MobileConcurrentUserCountChange,
        UpdateMobileLicenseCount = MobileConcurrentUserCountChange,
        MobileMaxConcurrentUserLimitUpdated = MobileMaxConcurrentUserLimitChange,
        UpdateMobileLimit = MobileMaxConcurrentUserLimitChange,
        ValidateServerServiceLicense = ServicesLicenseUpdated,
        LicenseRemovedFromPool = ForceDisconnectByOtherUser,
        // Used by CyriRen.Atlas6.ManagementStudio.MVM (066): subscribe to every event.
        All = (1 << 12) - 1
    }
}
