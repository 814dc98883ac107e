/*
 * Declares, as embedded interop types, the parts of the Windows Firewall COM library the program
 * uses: the firewall manager, an open-port entry, and the protocol and scope enums. Calls are
 * bound by the Guid and DispId values, so these must match the COM definitions exactly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
  [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), TypeIdentifier]
  public interface INetFwMgr
  {
    [DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] INetFwPolicy LocalPolicy { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [ComImport, Guid("E0483BA0-47FF-4D9C-A6D6-7741D0B195F7"), TypeIdentifier]
  public interface INetFwOpenPort
  {
    [DispId(1)] string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [param: MarshalAs(UnmanagedType.BStr), In]set; }
    /// <summary>
    /// The _VtblGap members reserve vtable slots for members that are not declared, so later
    /// members land at their real positions; removing or reordering them would call the wrong COM
    /// method.
    /// </summary>
    void _VtblGap1_2();
    [DispId(3)] NET_FW_IP_PROTOCOL_ Protocol { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [param: In] set; }
    [DispId(4)] int Port { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] [param: In] set; }
    [DispId(5)] NET_FW_SCOPE_ Scope { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [param: In] set; }
    void _VtblGap2_2();
    [DispId(7)] bool Enabled { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [param: In] set; }
  }
  /// <summary>
  /// Only the type is used (INetFwMgr.LocalPolicy); its members are left out of this declaration.
  /// </summary>
  [ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), TypeIdentifier]
  public interface INetFwPolicy
  {
  }

  [TypeIdentifier("58FBCF7C-E7A9-467C-80B3-FC65E8FCCA08", "NetFwTypeLib.NET_FW_IP_PROTOCOL_")]
  public enum NET_FW_IP_PROTOCOL_
  {
    /// <summary>
    /// TCP and UDP use their IP protocol numbers, 6 and 17, while 256 lies outside the protocol
    /// number range and marks any protocol.
    /// </summary>
    NET_FW_IP_PROTOCOL_TCP = 6,
    NET_FW_IP_PROTOCOL_UDP = 17,
    NET_FW_IP_PROTOCOL_ANY = 256
  }

  [TypeIdentifier("58FBCF7C-E7A9-467C-80B3-FC65E8FCCA08", "NetFwTypeLib.NET_FW_SCOPE_")]
  public enum NET_FW_SCOPE_
  {
    NET_FW_SCOPE_ALL = 0,
    NET_FW_SCOPE_LOCAL_SUBNET = 1,
    NET_FW_SCOPE_CUSTOM = 2,
    NET_FW_SCOPE_MAX = 3
  }
}
