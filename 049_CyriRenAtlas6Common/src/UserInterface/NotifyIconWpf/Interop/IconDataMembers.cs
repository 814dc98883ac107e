using System;

namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop
{
	/// <summary>
	/// Flags which identify which members of the NotifyIconData object are valid.
	/// </summary>
	[Flags]
	public enum IconDataMembers
	{
		/// <summary>
		/// An action has been requested which relates to the tray icon message processing.
		/// </summary>
		Message = 0x01,

		/// <summary>
		/// An action has been requested which relates to the tray icon.
		/// </summary>
		Icon = 0x02,

		/// <summary>
		/// An action has been requested which relates to the system tray tooltip.
		/// </summary>
		Tip = 0x04,

		/// <summary>
		/// An action has been requested which relates to the state of the system tray item.
		/// </summary>
		State = 0x08,

		/// <summary>
		/// An action has been requested which relates to the balloon tooltip.
		/// </summary>
		Info = 0x10,

		/// <summary>
		/// An action has been requested to enable realtime tooltips.
		/// </summary>
		Realtime = 0x40,

		/// <summary>
		/// An action has been requested to disable realtime noficiations and tooltip use fallbacks.
		/// </summary>
		UseLegacyToolTips = 0x80
	}
}
