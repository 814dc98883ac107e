/*
 * Declares the shell32 and user32 entry points the taskbar icon uses. They add, change and delete
 * the icon, register a window class, create a hidden message window, pass its messages to the
 * default procedure, and destroy the window.
 */
using System;
using System.Runtime.InteropServices;

namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop
{
	/// <summary>
	/// The shell and window functions the taskbar icon uses.
	/// </summary>
	internal static class WinApi
	{
		/// <summary>
		/// The struct is marshalled in only; changes made by the shell are not copied back.
		/// </summary>
		[DllImport("shell32.Dll", CharSet = CharSet.Unicode)]
		public static extern bool Shell_NotifyIcon(NotifyCommand cmd, [In] ref NotifyIconData data);

		/// <summary>
		/// The W entry points match CharSet.Unicode. SetLastError lets callers read the error
		/// through Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("USER32.DLL", EntryPoint = "RegisterClassW", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern short RegisterClass(ref WindowClass lpWndClass);

		[DllImport("USER32.DLL", EntryPoint = "CreateWindowExW", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle,
			int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

		[DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
		public static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		[DllImport("USER32.DLL", SetLastError = true)]
		public static extern bool DestroyWindow(IntPtr hWnd);
	}
}
