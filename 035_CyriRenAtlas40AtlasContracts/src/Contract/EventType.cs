/*
 * Flags enum of licensing event kinds; each member is a distinct power of two, so kinds combine
 * with bitwise OR.
 */
using System;
namespace CyriRen.Atlas40.AtlasContracts.Contract
{
  [Flags]
  public enum EventType
  {
    OnlineUserListChange = 1,
    Error = 2,
    Info = 4,
    LicensePoolChange = 8,
    DesignerConcurrentUserCountChange = 16,
    DesignerMaxConcurrentUserLimitChange = 32,
    RuntimeConcurrentUserCountChange = 64,
    RuntimeMaxConcurrentUserLimitChange = 128,
    /// <summary>
    /// All is the OR of the eight single flags, 255.
    /// </summary>
    All = OnlineUserListChange | Error | Info | LicensePoolChange | DesignerConcurrentUserCountChange | DesignerMaxConcurrentUserLimitChange | RuntimeConcurrentUserCountChange | RuntimeMaxConcurrentUserLimitChange
  }
}
