using System;

namespace CyriRen.Atlas6.CommonClient.Common.Controls.Window
{
    /// <summary>
    /// Where a notification is shown. Powers of two so members combine, e.g. Balloon | StatusBar == 5.
    /// </summary>
    [Flags]
    public enum NotificationType
    {
        Balloon = 1,
        MessageBox = 2,
        StatusBar = 4,
        Info = 8,
        Success = 16,
        Error = 32,
        TextMessageBox = 64
    }

    /// <summary>
    /// Kind of message a notification carries.
    /// </summary>
    public enum NotificationMessageType
    {
        Success,
        Error,
        Information,
        Info,
        OK,
        Warning,
        Exception,
        Status
    }
}
