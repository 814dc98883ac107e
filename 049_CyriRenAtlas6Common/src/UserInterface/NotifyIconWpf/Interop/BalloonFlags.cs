using System;

namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop
{
    /// <summary>
    /// Flags which control the balloon tooltip settings.
    /// </summary>
    public enum BalloonFlags
    {
        /// <summary>
        /// No flags selected.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// An information icon.
        /// </summary>
        Info = 0x01,

        /// <summary>
        /// A warning icon.
        /// </summary>
        Warning = 0x02,

        /// <summary>
        /// An error icon.
        /// </summary>
        Error = 0x03,

        /// <summary>
        /// Use the icon handle which has been passed.
        /// </summary>
        User = 0x04,

        /// <summary>
        /// No Sound
        /// </summary>
        NoSound = 0x10,

        /// <summary>
        /// Use large version of the icon
        /// </summary>
        LargeIcon = 0x20,

        /// <summary>
        /// Do not play sound when in quiet mode
        /// </summary>
        RespectQuietTime = 0x80
    }
}
