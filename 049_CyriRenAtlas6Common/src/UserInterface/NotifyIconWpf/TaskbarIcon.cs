using System;
using System.Runtime.InteropServices;
using CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop;

namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf
{
	/// <summary>
	/// An icon in the taskbar notification area, kept by a hidden message window, that shows
	/// balloon tips.
	/// </summary>
	public class TaskbarIcon : IDisposable
	{
		private readonly WindowProcedureHandler messageHandler;
		private readonly IntPtr messageWindowHandle;
		private NotifyIconData iconData;

		public TaskbarIcon()
		{
			// the delegate is kept in a field so the collector does not free it while Windows calls it
			messageHandler = WinApi.DefWindowProc;
			var className = "WPFTaskbarIcon_" + Guid.NewGuid();
			var windowClass = new WindowClass { lpfnWndProc = messageHandler, lpszClassName = className };
			WinApi.RegisterClass(ref windowClass);
			messageWindowHandle = WinApi.CreateWindowEx(0, className, string.Empty, 0, 0, 0, 1, 1,
				IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

			iconData = new NotifyIconData
			{
				cbSize = (uint)Marshal.SizeOf(typeof(NotifyIconData)),
				WindowHandle = messageWindowHandle,
				ValidMembers = IconDataMembers.Message,
				ToolTipText = string.Empty,
				BalloonText = string.Empty,
				BalloonTitle = string.Empty
			};
			WinApi.Shell_NotifyIcon(NotifyCommand.Add, ref iconData);
		}

		public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
		{
			iconData.ValidMembers = IconDataMembers.Info;
			iconData.BalloonTitle = title ?? string.Empty;
			iconData.BalloonText = message ?? string.Empty;
			iconData.BalloonFlags = (BalloonFlags)(int)symbol;
			WinApi.Shell_NotifyIcon(NotifyCommand.Modify, ref iconData);
		}

		public void Dispose()
		{
			WinApi.Shell_NotifyIcon(NotifyCommand.Delete, ref iconData);
			WinApi.DestroyWindow(messageWindowHandle);
		}
	}
}
