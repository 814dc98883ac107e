using System;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows;
using System.Reflection;
using System.IO.Compression;
using System.Management;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Type;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace CyriRen.Atlas40.AtlasCommon.UserInterface
{
  /// <summary>
  /// Powers of two so members combine, e.g. Balloon | StatusBar == 5.
  /// </summary>
  [Flags]
  public enum NotificationType
  {
    Balloon = 1,
    MessageBox = 2,
    StatusBar = 4
  }
  /// <summary>
  /// Implicit values 0 to 2 in declaration order.
  /// </summary>
  public enum NotificationMessageType
  {
    Success,
    Error,
    Information
  }

  /// <summary>
  /// None is first, so it is 0 and the default value.
  /// </summary>
  public enum BalloonTipIcon { None, Info, Warning, Error }
}
#pragma warning restore 1591 // Missing XML comment for publicly visible type or member
