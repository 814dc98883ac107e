/*
 * Registers or unregisters the Atlas Office integration for the current user by editing the
 * Windows registry through ModifyRegistry. AddInsAndAutomation first adds or removes Excel OPEN
 * entries, which are an automation add-in reference and a per-Office-version .xll path, and then
 * writes or deletes the VSTO add-in key for each Office application. Excel OPEN entries form a
 * numbered series OPEN, OPEN1, OPEN2 and so on; OptionSet appends to it and OptionRemove closes
 * the gap it leaves. A separate pair of methods manages a value under the current user's Run key.
 */
using System;
using Microsoft.Win32;
using System.IO;
using CyriRen.Atlas40.AtlasCommon;
using System.Text;
namespace CyriRen.Atlas40.AtlasClientServiceAppShared.Registration
{
    public static class Register
    {
        /// <summary>
        /// The format strings take the install folder and an optional "64" suffix, so folder C:\A
        /// on 64-bit Excel yields /R "C:\A\AtlasFormulasThreaded64.xll".
        /// </summary>
        private const string OPEN="OPEN", 
            ATLAS_FORMULAS = "/A \"AtlasFormulas.AtlasFunctions\"",
            ATLAS_FORMULAS_XLL = "{0}\\AtlasFormulasThreaded{1}.xll",
            ATLAS_FORMULAS_THREADED = "/R \"{0}\"";

                
        public static void AddInsAndAutomation(bool register)
        {
            // When register is false the flags in the default settings have no effect, because
            // every step takes its remove branch.
            AddInsAndAutomation(register, new LoginSettings());
        }

        public static void AddInsAndAutomation(LoginSettings loginsettings)
        {
            AddInsAndAutomation(true, loginsettings);
        }

        /// <summary>
        /// Excel options are handled before the add-in keys; on unregister every step removes,
        /// whatever the settings say.
        /// </summary>
        public static void AddInsAndAutomation(bool register, LoginSettings loginsettings)
        {
            
            string clientPath = AtlasClientServiceAppConfigIO.GetClientInstallationFolder();
            AtlasFormulas(register, loginsettings);
            AtlasFormulasThreaded(register, loginsettings, clientPath);
            
            // A false flag deletes that application's add-in key even during registration.
            RegisterAddIn("Excel", clientPath, register && loginsettings.AddInExcel);
            RegisterAddIn("Outlook", clientPath, register && loginsettings.AddInOutlook);
            RegisterAddIn("PowerPoint", clientPath, register && loginsettings.AddInPowerPoint);
            RegisterAddIn("Word", clientPath, register && loginsettings.AddInWord);
        }

        public static bool IsStartOnWindows(string title, string commandLine)
        {
            bool result = false;
            ModifyRegistry mr = OnWindowsStartRegistry();
            if (mr.SubKeyExists())
            {
                String key = mr.Read(title);
                // The comparison ignores case; a missing Run key or an empty value gives false.
                result = !string.IsNullOrEmpty(key) && key.ToLower().Equals(commandLine.ToLower());
            }
            return result;
        }

        public static void StartOnWindows(bool register, string title, string commandLine)
        {
            ModifyRegistry mr = OnWindowsStartRegistry();
            // If the Run key does not exist, nothing is created or deleted.
            if (mr.SubKeyExists()) 
            {
                if (register)
                {
                    mr.Write(title, commandLine);
                }
                else
                {
                    // Deletion is attempted only when a non-empty value is present.
                    bool isset = !string.IsNullOrEmpty(mr.Read(title));
                    if (isset)
                    {
                        mr.KeyDelete(title);
                    }
                }
            }
        }

        private static void AtlasFormulasThreaded(bool register, LoginSettings loginsettings, string clientPath)
        {
            var path = clientPath;
            string apath;
            foreach (int officeversion in _officeversions)
            {
                // Bitness is decided separately for each version, so one version may get the
                // 64-bit .xll and another the plain one.
                apath = string.Format(ATLAS_FORMULAS_XLL, path, Excel64Bit(officeversion) ? "64" : string.Empty);
                if (register && loginsettings.AddInExcel)
                {
                    OptionSet(string.Format(ATLAS_FORMULAS_THREADED, apath), officeversion);
                }
                else
                {
                    OptionRemove(string.Format(ATLAS_FORMULAS_THREADED, apath), officeversion);
                }
            }
        }

        private static void AtlasFormulas(bool register, LoginSettings loginsettings)
        {
            if (register && loginsettings.AddInExcel)
            {
                OptionSet(ATLAS_FORMULAS);
            }
            else
            {
                OptionRemove(ATLAS_FORMULAS);
            }
        }

        private static void RegisterAddIn(string officeApp, string clientPath, bool register)
        {
            if (register)
            {
                string tool = string.Format("{0}\\AddIns\\{1}\\CyriRen.Atlas40.AI{1}.v4.vsto", clientPath, officeApp);
                 // If the manifest file is missing, registration writes nothing and leaves any
                 // existing key as it was.
                 if (File.Exists(tool))
                 {
                     ModifyRegistry mr = OfficeAddInRegistry(officeApp);
                     mr.Write("Manifest", string.Format("{0}|vstolocal", tool));
                     mr.Write("FriendlyName", string.Format("Atlas {0} Microsoft Office {1} AddIn",AtlasVersion.VersionNumber(), officeApp));
                     // A LoadBehavior of 3 tells Office to load the add-in at startup.
                     mr.Write("LoadBehavior", 3d);
                     mr.Write("Description", string.Format("Atlas {0} Microsoft Office {1} AddIn",AtlasVersion.VersionNumber(), officeApp));
                 }
            }
            else
            {
                // The whole subtree for that application is removed.
                OfficeAddInRegistry(officeApp).SubKeyTreeDelete();
            }
        }

        private static ModifyRegistry OnWindowsStartRegistry()
        {
            return new ModifyRegistry { BaseRegistryKey = Registry.CurrentUser, SubKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run" };
        }

        private static ModifyRegistry OfficeAddInRegistry(string officeApp)
        {
            return new ModifyRegistry { BaseRegistryKey = Registry.CurrentUser, SubKey = string.Format("Software\\Microsoft\\Office\\{0}\\AddIns\\CyriRen.Atlas40\\", officeApp) };
        }

        /// <summary>
        /// Office major versions whose Excel options are edited; version 13 is not in the list.
        /// </summary>
        private static int[] _officeversions = new int[]{12, 14, 15, 16};

        private static void OptionSet(string option)
        {
            foreach (int officeversion in _officeversions)
            {
                OptionSet(option, officeversion);
            }
        }

        private static void OptionSet(string option, int officeVersion)
        {
            // ExcelOptions creates the key path if it is missing, so this check normally passes.
            ModifyRegistry exceloptions = ExcelOptions(officeVersion);
            if (exceloptions.SubKeyExists())
            {
                String open = OPEN;
                String key = exceloptions.Read(open);
                // Names are probed as OPEN, OPEN1, OPEN2 until the first missing one. For example,
                // if OPEN and OPEN1 hold other options, the new one is written to OPEN2; if a
                // probed value already equals the option, nothing is written.
                int optioncount = 1;
                bool write = true;
                while (key != null)
                {
                    if (key.Equals(option))
                    {
                        write = false;
                        break;
                    }
                    open = string.Concat(OPEN, optioncount++);
                    key = exceloptions.Read(open);
                }

                if (write)
                {
                    exceloptions.Write(open, option);
                }
            }
        }

        private static ModifyRegistry ExcelOptions(int officeVersion)
        {
            StringBuilder basekey = new StringBuilder();
            ModifyRegistry exceloptions = new ModifyRegistry();
            // Excel and then Excel\Options are built one level at a time, and each missing level
            // is created before the next is checked.
            string[] subkeys = new string[] { string.Format("Software\\Microsoft\\Office\\{0}.0\\Excel", officeVersion), "\\Options" };
            exceloptions.BaseRegistryKey = Registry.CurrentUser;
            foreach (string subkey in subkeys)
            {
                basekey.Append(subkey);
                exceloptions.SubKey = string.Format("{0}\\", basekey);
                if (!exceloptions.SubKeyExists())
                {
                    exceloptions.KeyCreate(basekey.ToString());
                }
            }
            return exceloptions;
        }

        private static void OptionRemove(string option)
        {
            foreach (int officeversion in _officeversions)
            {
                OptionRemove(option, officeversion);
            }
        }

        private static void OptionRemove(string option, int officeVersion)
        {
            ModifyRegistry exceloptions = ExcelOptions(officeVersion);
            if (exceloptions.SubKeyExists())
            {
                String open = OPEN;
                String key = exceloptions.Read(open);
                string value;
                // optioncount tracks the numeric suffix of open, with 0 standing for plain OPEN.
                int optioncount = 0;
                while (key != null)
                {
                    if (key.Equals(option))
                    {
                        // After the match is deleted, later entries shift down one slot. For OPEN,
                        // OPEN1 and OPEN2 with a match at OPEN1: OPEN1 is deleted, OPEN2's value
                        // is written to OPEN1, OPEN2 is deleted, and OPEN3 reads null, which ends
                        // the loop. Only the first match is removed.
                        exceloptions.KeyDelete(open);
                        value = exceloptions.Read(string.Concat(OPEN, optioncount + 1));
                        while (value != null)
                        {
                            exceloptions.Write(open, value);
                            open = string.Concat(OPEN,  optioncount+=1);
                            exceloptions.KeyDelete(open);                            
                            value = exceloptions.Read(string.Concat(OPEN, optioncount + 1));
                        }
                        break;
                    }
                    open = string.Concat(OPEN, ++optioncount);
                    key = exceloptions.Read(open);
                }
            }
        }

        /// <summary>
        /// Removes every Excel option and add-in key handled above.
        /// </summary>
        public static void AddInsAndAutomationUnRegister()
        {
            AddInsAndAutomation(false);
        }

        public static bool Excel64Bit(int officeVersion)
        {
            bool result = false;
            // Versions 13 and below are treated as 32-bit without reading the registry; later
            // versions use the Outlook Bitness value under the local machine key.
            if (officeVersion > 13)
            {
                ModifyRegistry mr = new ModifyRegistry();
                mr.BaseRegistryKey = Registry.LocalMachine;
                mr.SubKey = string.Format("SOFTWARE\\Microsoft\\Office\\{0}.0\\Outlook", officeVersion);
                // Only the exact string "x64" counts as 64-bit; a missing key or value gives
                // false.
                result = (mr.SubKeyExists() && (mr.Read("Bitness") != null && mr.Read("Bitness").Equals("x64")));
            }
            return result;
        }
    }
}
