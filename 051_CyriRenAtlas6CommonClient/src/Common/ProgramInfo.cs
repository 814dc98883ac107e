/*
 * Native helpers for signalling between instances: RegisterWindowMessage gets a system-wide
 * message id for a string, and PostMessage sends a message to a window handle. The format overload
 * builds that string, registers it and keeps the id in WM_SHOWFIRSTINSTANCE. AssemblyGuid reads
 * the entry assembly's GuidAttribute and gives an empty string when there is none.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CyriRen.Atlas6.CommonClient.Common
{
    public static class ProgramInfo
    {
        public static int WM_SHOWFIRSTINSTANCE;

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(String message);

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        public static string AssemblyGuid
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
                if (attributes.Length == 0)
                {
                    return String.Empty;
                }
                return ((GuidAttribute)attributes[0]).Value;
            }
        }

        public static int RegisterWindowMessage(string format, params object[] args)
        {
            // Windows returns the same id to every process that registers the same text, so all
            // instances agree on the message.
            WM_SHOWFIRSTINSTANCE = RegisterWindowMessage(string.Format(format, args));
            return WM_SHOWFIRSTINSTANCE;
        }
    }
}
