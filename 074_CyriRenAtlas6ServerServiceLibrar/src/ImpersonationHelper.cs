using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace CyriRen.Atlas6.ServerServiceLibrary.DB
{
    /// <summary>
    /// Runs the code inside its using block under the Windows account of the session, so SQL Server
    /// sees that user through integrated security. Windows only: advapi32's LogonUser.
    /// </summary>
    internal sealed class ImpersonationHelper : IDisposable
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        private readonly IntPtr _token;
        private readonly WindowsImpersonationContext _context;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        internal ImpersonationHelper(string userName, string domain, string password)
        {
            if (!LogonUser(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out _token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            _context = WindowsIdentity.Impersonate(_token);
        }

        public void Dispose()
        {
            _context.Undo();
            _context.Dispose();
            CloseHandle(_token);
        }
    }
}
