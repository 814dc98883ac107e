using System;
using System.Runtime.InteropServices;

namespace CyriRen.Atlas6.Utils
{
    /// <summary>
    /// Windows System Restore through srclient.dll's SRSetRestorePointW: StartRestore opens a restore
    /// point (BEGIN_SYSTEM_CHANGE) and hands back its sequence number, EndRestore closes it
    /// (END_SYSTEM_CHANGE) with that number.
    /// </summary>
    internal static class SysRestore
    {
        /// <summary>
        /// Restore point types (dwRestorePtType); the restorepoint command names one of them.
        /// </summary>
        public enum RestoreType
        {
            ApplicationInstall = 0,
            ApplicationUninstall = 1,
            DesktopSetting = 2,
            AccessibilitySetting = 3,
            OeSetting = 4,
            ApplicationRun = 5,
            Restore = 6,
            Checkpoint = 7,
            WindowsShutdown = 8,
            WindowsBoot = 9,
            DeviceDriverInstall = 10,
            FirstRun = 11,
            ModifySettings = 12,
            CancelledOperation = 13,
            BackupRecovery = 14
        }

        private const int BeginSystemChange = 100;
        private const int EndSystemChange = 101;
        private const int MaxDescriptionW = 256;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        private struct RestorePointInfo
        {
            public int dwEventType;
            public int dwRestorePtType;
            public long llSequenceNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxDescriptionW)]
            public string szDescription;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct StateMgrStatus
        {
            public int nStatus;
            public long llSequenceNumber;
        }

        [DllImport("srclient.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SRSetRestorePointW(ref RestorePointInfo pRestorePtSpec, out StateMgrStatus pSMgrStatus);

        /// <summary>
        /// Starts a restore point; returns the status (0 when it was set) and the new sequence number.
        /// </summary>
        public static int StartRestore(string description, RestoreType restoreType, out long sequenceNumber)
        {
            var restorePoint = new RestorePointInfo
            {
                dwEventType = BeginSystemChange,
                dwRestorePtType = (int)restoreType,
                llSequenceNumber = 0,
                szDescription = description
            };

            StateMgrStatus status;
            SRSetRestorePointW(ref restorePoint, out status);
            sequenceNumber = status.llSequenceNumber;
            return status.nStatus;
        }

        /// <summary>
        /// Ends the restore point that StartRestore opened under sequenceNumber; returns the status.
        /// </summary>
        public static int EndRestore(long sequenceNumber)
        {
            var restorePoint = new RestorePointInfo
            {
                dwEventType = EndSystemChange,
                dwRestorePtType = 0,
                llSequenceNumber = sequenceNumber,
                szDescription = string.Empty
            };

            StateMgrStatus status;
            SRSetRestorePointW(ref restorePoint, out status);
            return status.nStatus;
        }
    }
}
