using System;

namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop
{
	/// <summary>
	/// Contains the system tray behavior version flags. 
	/// </summary>
	/// <remarks>
	/// Earlier versions of shell32.dll will simply ignore the version flag.
	/// </remarks>
	public enum NotifyIconVersion
	{
		/// <summary>
		/// Version 5 or older. Compatible with shell32.dll that is bundled with Windows 9x.
		/// </summary>
		Win95 = 0x00,
		
		/// <summary>
		/// Recommended behavior for Windows 2000 or later.
		/// </summary>
		Win2000 = 0x03,

        /// <summary>
        /// Vista or later.
        /// </summary>
        Vista = 0x04



    }
}
