using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CyriRen.Atlas6.Common.UserInterface
{
    /// <summary>
    /// Window chrome helpers for the designer's and Management Studio's dialogs.
    /// </summary>
    public static class WindowHelper
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Removes the minimize and maximize buttons once the window has its handle.
        /// </summary>
        public static void RemoveMinimizeAndMaximize(Window window)
        {
            window.SourceInitialized += (sender, e) =>
            {
                var hwnd = new WindowInteropHelper(window).Handle;
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
            };
        }
    }
}
