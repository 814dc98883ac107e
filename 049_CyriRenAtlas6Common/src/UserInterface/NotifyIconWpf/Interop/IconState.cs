namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop
{
	/// <summary>
	/// Values which represent current system tray icon state.
	/// </summary>
	public enum IconState
	{
		/// <summary>
		/// Icon is visible.
		/// </summary>
		Visible = 0x00,

		/// <summary>
		/// Icon has been hidden.
		/// </summary>
		Hidden = 0x01,
	}
}
