namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop
{
	/// <summary>
	/// Values that represent mouse events.
	/// </summary>
	public enum MouseEvent
	{
		/// <summary>
		/// The mouse pointer is atop the system tray icon.
		/// </summary>
		MouseMove = 0x00,

		/// <summary>
		/// Right mouse button click.
		/// </summary>
		IconRightMouseDown = 0x01,

		/// <summary>
		/// Left mouse button click.
		/// </summary>
		IconLeftMouseDown = 0x02,

		/// <summary>
		/// Right mouse button release.
		/// </summary>
		IconRightMouseUp = 0x03,

		/// <summary>
		/// Left mouse button release.
		/// </summary>
		IconLeftMouseUp = 0x04,

		/// <summary>
		/// Middle mouse button click.
		/// </summary>
		IconMiddleMouseDown = 0x05,

		/// <summary>
		/// Middle mouse button release.
		/// </summary>
		IconMiddleMouseUp = 0x06,
		
		/// <summary>
		/// The icon was double clicked.
		/// </summary>
		IconDoubleClick = 0x07,

		/// <summary>
		/// The balloon tool tip was clicked.
		/// </summary>
		BalloonToolTipClicked = 0x08
	}
}
