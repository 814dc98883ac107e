/*
 * Registers a custom Windows event log and its source in the registry if needed, then writes one
 * entry to that log. If the source key under HKLM is missing, it runs reg.exe five times with one
 * Process and one ProcessStartInfo, changing only Arguments between runs. These runs create the
 * key, set EventMessageFile on the source, and set Retention, MaxSize and AutoBackupLogFiles on
 * the log key.
 */
using System;
using Microsoft.Win32;

namespace CyriRen.Atlas40.EventLogCreate
{
    class Program
    {
        static void Main(string[] args)
        {
            // oLog is only used by the write at the end, which runs after any registration below.
            System.Diagnostics.EventLog oLog = new System.Diagnostics.EventLog();
            oLog.Log = "CyriRen - Atlas";
            oLog.Source = "Atlas";

            // Source key sits under the log key: ...\EventLog\CyriRen - Atlas\Atlas. Both names
            // must match oLog.Log and oLog.Source.
            string path = string.Format("{0}{1}\\{2}"
                                        , @"SYSTEM\CurrentControlSet\Services\EventLog\"
                                        , @"CyriRen - Atlas"
                                        , @"Atlas");
   
            // OpenSubKey returns null when the source key is absent, and that alone decides
            // whether all five reg.exe runs happen. If the source key already exists, missing
            // log-level values are not added.
            RegistryKey Key = Registry.LocalMachine.OpenSubKey(path);

            if (Key == null)
            {
                System.Diagnostics.Process oProcess = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo oStartInfo = new System.Diagnostics.ProcessStartInfo("Reg.exe");
                // The quotes keep the space in "CyriRen - Atlas" within one reg.exe argument.
                oStartInfo.Arguments = string.Format("add \"HKLM\\{0}\" ",path);
                oStartInfo.UseShellExecute = true;

                oProcess.StartInfo = oStartInfo;

                //add key
                Console.WriteLine(string.Format("{0} {1}", oStartInfo.FileName, oStartInfo.Arguments));
                // Each reg.exe call is awaited before the next one runs; no exit code is checked.
                oProcess.Start();
                oProcess.WaitForExit();
                // end add keys

                // HKLM\SYSTEM\CurrentControlSet\Services\EventLog\{Log Name}\{Source} 
                oStartInfo.Arguments = string.Format("add \"HKLM\\{0}\"  /v EventMessageFile /t REG_SZ /d %systemroot%\\Microsoft.NET\\Framework\\v2.0.50727\\EventLogMessages.dll /f"
                                        ,path);
                // /f makes reg.exe overwrite the value without prompting, so the run never stops
                // for console input.
                Console.WriteLine(string.Format("{0} {1}", oStartInfo.FileName, oStartInfo.Arguments));
                oProcess.Start();
                oProcess.WaitForExit();

                // HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\EventLog\CyriRen - Atlas :: Retention
                path = string.Format("{0}{1}"
                                                       , @"SYSTEM\CurrentControlSet\Services\EventLog\"
                                                       , @"CyriRen - Atlas");
                // path now names the log key without the source, so the remaining three values are
                // set on the log itself.
                oStartInfo.Arguments = string.Format("add \"HKLM\\{0}\"  /v Retention /t REG_DWORD /d 0 /f"
                                        ,path);
                System.Console.WriteLine(string.Format("{0} {1}", oStartInfo.FileName, oStartInfo.Arguments));
                oProcess.Start();
                oProcess.WaitForExit();

                // HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\EventLog\CyriRen - Atlas :: MaxSize
                oStartInfo.Arguments = string.Format("add \"HKLM\\{0}\"  /v MaxSize /t REG_DWORD /d 524288 /f"
                                         , path);
                // 524288 is 512 × 1024, so the log is capped at 512 KB.
                System.Console.WriteLine(string.Format("{0} {1}", oStartInfo.FileName, oStartInfo.Arguments));
                oProcess.Start();
                oProcess.WaitForExit();

                // HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\EventLog\CyriRen - Atlas :: AutoBackupLogFiles
                oStartInfo.Arguments = string.Format("add \"HKLM\\{0}\"  /v AutoBackupLogFiles /t REG_DWORD /d 0 /f"
                                         , path);
                // With Retention 0 and AutoBackupLogFiles 0, old events are overwritten as needed
                // instead of being archived when the log fills.
                System.Console.WriteLine(string.Format("{0} {1}", oStartInfo.FileName, oStartInfo.Arguments));
                oProcess.Start();
                oProcess.WaitForExit();
            }

            // The write runs whether or not registration happened. Any exception only prints a
            // message, and Main still returns normally.
            try
            { 
                oLog.WriteEntry("Event Log created.... 8-]");
                System.Console.WriteLine("Event Log created.... 8-]");
            }
            catch { System.Console.WriteLine("failed to write key"); }
        }
    }
}
