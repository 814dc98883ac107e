namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop
{
	/// <summary>
	/// Commands which control various system tray icon behaviors.
	/// </summary>
	public enum NotifyCommand
	{
		/// <summary>
		/// Add icon to the system tray.
		/// </summary>
		Add = 0x00,
		
		/// <summary>
		/// Modify an existing system tray icon.
		/// </summary>
		Modify = 0x01,
		
		/// <summary>
		/// Delete an existing system tray icon.
		/// </summary>
		Delete = 0x02,
		
		/// <summary>
		/// Set focus to the popup window.
		/// </summary>
		SetFocus = 0x03,

		/// <summary>
		/// Set behavior version.
		/// </summary>
		SetVersion = 0x04
	}
}
