/*
 * Lays out the shell's NOTIFYICONDATA for marshalling: sequential fields, Unicode strings and
 * fixed inline string buffers. The field order and sizes must stay as they are to match the native
 * structure.
 */
using System;
using System.Runtime.InteropServices;

namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop
{
	/// <summary>
	/// The NOTIFYICONDATA structure Shell_NotifyIcon takes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct NotifyIconData
	{
		/// <summary>
		/// This must hold the marshalled size; TaskbarIcon sets it with Marshal.SizeOf.
		/// </summary>
		public uint cbSize;
		public IntPtr WindowHandle;
		public uint TaskbarIconId;
		public IconDataMembers ValidMembers;
		public uint CallbackMessageId;
		public IntPtr IconHandle;
		/// <summary>
		/// ByValTStr copies the text into a fixed inline buffer, and longer text is cut to fit.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string ToolTipText;
		public IconState IconState;
		public IconState StateMask;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string BalloonText;
		public uint VersionOrTimeout;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string BalloonTitle;
		public BalloonFlags BalloonFlags;
		public Guid TaskbarIconGuid;
		public IntPtr CustomBalloonIconHandle;
	}
}
