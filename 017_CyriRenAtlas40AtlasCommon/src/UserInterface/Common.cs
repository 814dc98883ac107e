/*
 * Declares the notification enums used by the user interface: combinable flags for how a
 * notification is shown and its status, a list of message types, and the balloon tip icons.
 */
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
  /// Each value is a distinct power of two, so values combine with bitwise OR. For example, Balloon
  /// | Error gives 33.
  /// </summary>
  [Flags]
  public enum NotificationType
  {
    Balloon = 1,
    MessageBox = 2,
    StatusBar = 4,
    Information = 8,
    Warning = 16,
    Error = 32,
    Complete = 64,
    Connected = 128,
    NotStarted = 256
  }
  /// <summary>
  /// Implicit values from 0 in declaration order.
  /// </summary>
  public enum NotificationMessageType
  {
    Success,
    Error,
    Information,
    Alert,
    Comment,
    Event,
    Debug,
    Dialog,
    BalloonTooltip,
    TitleBubbleNotification,
    ActivationProcess
  }

  /// <summary>
  /// Values run None 0, Info 1, Warning 2, Error 3.
  /// </summary>
  public enum BalloonTipIcon { None, Info, Warning, Error }
}
#pragma warning restore 1591 // Missing XML comment for publicly visible type or member
