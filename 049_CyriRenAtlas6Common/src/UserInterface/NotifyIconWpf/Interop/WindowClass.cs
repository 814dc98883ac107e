using System;
using System.Runtime.InteropServices;

namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop
{
	/// <summary>
	/// Window class options.
	/// </summary>
	public struct WindowClass
	{
		/// <summary>
		/// Window style.
		/// </summary>
		public uint style;
		/// <summary>
		/// Delegate that processes windows messages.
		/// </summary>
		public WindowProcedureHandler lpfnWndProc;
		/// <summary>
		/// Number of extra bytes to allocate following window-class structure.
		/// </summary>
		public int cbClsExtra;
		/// <summary>
		/// Number of extra bytes to allocate following window instance.
		/// </summary>
		public int cbWndExtra;
		/// <summary>
		/// handle to instance
		/// </summary>
		public IntPtr hInstance;
		/// <summary>
		/// icon handle
		/// </summary>
		public IntPtr hIcon;
		/// <summary>
		/// cursor handle
		/// </summary>
		public IntPtr hCursor;
		/// <summary>
		/// background brush handle
		/// </summary>
		public IntPtr hbrBackground;
		/// <summary>
		/// Resource name used to identify the menu bar.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string lpszMenuName;
		/// <summary>
		/// Name of window class.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string lpszClassName;
	}
}
