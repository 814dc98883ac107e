/*
 * Registers or unregisters the Atlas Office integration for the current user by writing registry
 * entries. AddInsAndAutomation is the entry point: it takes the client installation folder once,
 * then adds or removes the Excel formula add-ins and each Office application's VSTO add-in. The
 * Excel formula add-ins are kept as a numbered list of OPEN values under each supported Excel
 * version's Options key. OptionSet appends to that list, and OptionRemove deletes an entry and
 * closes the gap. Registration is skipped per item when the login settings leave that application
 * off, and unregistering removes everything.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using CyriRen.Atlas40.AtlasClientServiceApp.Library.Common;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasContracts;

namespace CyriRen.Atlas40.AtlasClientServiceApp.Registration
{
    public static class Register
    {
        /// <summary>
        /// Base name of the Excel Options values. The first value is named OPEN and later ones
        /// OPEN1, OPEN2 and so on.
        /// </summary>
        private const string OPEN = "OPEN";
        private const string ATLAS_FORMULAS = "/A \"AtlasFormulas.AtlasFunctions\"";
        private const string ATLAS_FORMULAS_XLL = @"{0}\AtlasFormulasThreaded{1}.xll"; // If it is 64 Bit then add 64 otherwise add nothing
        /// <summary>
        /// Wraps the XLL path in quotes after /R. For a 64-bit Excel this gives /R
        /// "&lt;clientPath&gt;\AtlasFormulasThreaded64.xll".
        /// </summary>
        private const string ATLAS_FORMULAS_THREADED = @"/R ""{0}""";
        /// <summary>
        /// Indicates the Office versions that the Atlas client supports
        /// </summary>
        private static int[] _officeversions = new int[] { 12, 14 };

        #region AddInsAndAutomation
        /// <summary>
        /// Uses a freshly constructed LoginSettings, so which add-ins are registered depends on
        /// that type's defaults. With register false, every entry is removed whatever the settings
        /// say.
        /// </summary>
        public static void AddInsAndAutomation(bool register)
        {
            AddInsAndAutomation(register, new LoginSettings());
        }

        public static void AddInsAndAutomation(LoginSettings loginsettings)
        {
            AddInsAndAutomation(true, loginsettings);
        }

        /// <summary>
        /// The two Excel formula entries follow AddInExcel. Each of the four VSTO add-ins is
        /// registered only when register is true and its own flag is set; otherwise its key is
        /// deleted.
        /// </summary>
        public static void AddInsAndAutomation(bool register, LoginSettings loginsettings)
        {
            string clientPath = AtlasClientServiceAppConfigIO.GetClientInstallationFolder();

            AtlasFormulas(register, loginsettings);
            AtlasFormulasThreaded(register, loginsettings, clientPath);
            RegisterAddIn("Excel", clientPath, register && loginsettings.AddInExcel);
            RegisterAddIn("Outlook", clientPath, register && loginsettings.AddInOutlook);
            RegisterAddIn("PowerPoint", clientPath, register && loginsettings.AddInPowerPoint);
            RegisterAddIn("Word", clientPath, register && loginsettings.AddInWord);
        }

        /// <summary>
        /// Builds the XLL path separately for each Excel version, because the bitness check can
        /// differ per version and picks the 64 suffix.
        /// </summary>
        private static void AtlasFormulasThreaded(bool register, LoginSettings loginsettings, string clientPath)
        {
            string clientPath1 = clientPath;

            foreach(int officeversion in _officeversions)
            {
                string atlasFormulasXll1 = string.Format(ATLAS_FORMULAS_XLL, clientPath1, Excel64Bit(officeversion) ? "64" : string.Empty);

                if(register && loginsettings.AddInExcel)
                {
                    OptionSet(string.Format(ATLAS_FORMULAS_THREADED, atlasFormulasXll1), officeversion); //Thread safe
                }
                else
                {
                    OptionRemove(string.Format(ATLAS_FORMULAS_THREADED, atlasFormulasXll1), officeversion); // Thread safe
                } 
            }
        }

        private static void AtlasFormulas(bool register, LoginSettings loginsettings)
        {
            if (register && loginsettings.AddInExcel)
                OptionSet(ATLAS_FORMULAS); //End-User
            else
            {
                OptionRemove(ATLAS_FORMULAS);
            }
        }

        /// <summary>
        /// On register, a missing manifest file makes the method return before writing anything, so
        /// any existing key is left as it is. On unregister, the whole add-in key tree is deleted.
        /// </summary>
        private static void RegisterAddIn(string officeApp, string clientPath, bool register)
        {
            // For Excel this gives <clientPath>\AddIns\Excel\CyriRen.Atlas40.AIExcel.v4.vsto.
            string manifest = clientPath + @"\AddIns\" + officeApp + @"\CyriRen.Atlas40.AI" + officeApp + @".v4.vsto"; 
            if (register)
            {
                if (!File.Exists(manifest))
                    return;

                ModifyRegistry reg = OfficeAddInRegistry(officeApp);
                // The manifest path is stored with a |vstolocal suffix appended.
                reg.Write("Manifest", manifest + @"|vstolocal");
                reg.Write("FriendlyName", "Atlas " + AtlasVersion.VersionNumber() +
                    " Microsoft Office " + officeApp + " AddIn");
                reg.Write("LoadBehavior", 3.0);
                reg.Write("Description", "Atlas " + AtlasVersion.VersionNumber() +
                     " Microsoft Office " + officeApp + " AddIn");
            }
            else
                OfficeAddInRegistry(officeApp).SubKeyTreeDelete();
        }

        /// <summary>
        /// Returns a ModifyRegistry aimed at
        /// HKCU\Software\Microsoft\Office\&lt;app&gt;\AddIns\CyriRen.Atlas40\. Nothing is created
        /// until something is written.
        /// </summary>
        private static ModifyRegistry OfficeAddInRegistry(string officeApp)
        {
            return new ModifyRegistry()
            {
                BaseRegistryKey = Registry.CurrentUser,
                SubKey = string.Format(@"Software\Microsoft\Office\{0}\AddIns\CyriRen.Atlas40\", officeApp)
            };
        }

        /// <summary>
        /// Sets Open option for all Atlas supported Excel Versions
        /// </summary>
        /// <param name="option">option value</param>
        private static void OptionSet(string option)
        {
            foreach(int officeversion in _officeversions)
            {
                OptionSet(option, officeversion);
            } 
        }

        /// <summary>
        /// Walks OPEN, OPEN1, OPEN2, … until it reaches the first name with no value. If any
        /// existing value already equals the option it returns without writing, so calling it twice
        /// adds no duplicate. Otherwise it writes the option under the first free name. For
        /// example, with OPEN and OPEN1 taken, it writes to OPEN2.
        /// </summary>
        private static void OptionSet(string option, int officeVersion)
        {
            ModifyRegistry exceloptions = ExcelOptions(officeVersion);
            if (!exceloptions.SubKeyExists())
                return;

            string key = "OPEN";
            string keyValue = exceloptions.Read(key);
            int num = 1;
            bool flag = true;
            while (keyValue != null)
            {
                if (keyValue.Equals(option))
                {
                    flag = false;
                    break;
                }
                key = OPEN + num++;
                keyValue = exceloptions.Read(key);
            }
            if (!flag)
                return;
            exceloptions.Write(key, option);
        }

        /// <summary>
        /// Appends the path pieces one at a time, giving …\Office\12.0\Excel and then
        /// …\Office\12.0\Excel\Options. It creates each level that is missing, and leaves SubKey on
        /// the Options key with a trailing backslash.
        /// </summary>
        private static ModifyRegistry ExcelOptions(int officeVersion)
        {
            StringBuilder stringBuilder = new StringBuilder();
            ModifyRegistry modifyReg = new ModifyRegistry();
            string[] strArray = new string[] { string.Format(@"Software\Microsoft\Office\{0}.0\Excel", officeVersion), @"\Options" };
            modifyReg.BaseRegistryKey = Registry.CurrentUser;
            foreach (string str in strArray)
            {
                stringBuilder.Append(str);
                modifyReg.SubKey = string.Format(@"{0}\", stringBuilder);
                if (!modifyReg.SubKeyExists())
                    modifyReg.KeyCreate(stringBuilder.ToString());
            }
            return modifyReg;
        }

        /// <summary>
        /// Removes Open option of all Atlas supported Excel Version
        /// </summary>
        /// <param name="option">Option Value</param>
        private static void OptionRemove(string option)
        {
            foreach (int officeversion in _officeversions)
            {
                OptionRemove(option, officeversion);
            }
        }

        /// <summary>
        /// Finds the first value equal to the option, deletes it, then shifts every later value up
        /// one name so the list stays gapless. Trace with OPEN, OPEN1=match and OPEN2: OPEN1 is
        /// deleted, OPEN2's value is written to OPEN1, and OPEN2 is deleted. If nothing matches,
        /// nothing changes.
        /// </summary>
        private static void OptionRemove(string option, int officeVersion)
        {
            ModifyRegistry exceloptions = ExcelOptions(officeVersion);
            if (!exceloptions.SubKeyExists())
                return;

            string key = "OPEN";
            string keyValue = exceloptions.Read(key);
            int num = 0;
            while (keyValue != null)
            {
                if(keyValue.Equals(option))
                {
                    exceloptions.KeyDelete(key);
                    //Move up
                    keyValue = exceloptions.Read(OPEN + (num + 1));
                    while (keyValue != null)
                    {
                        exceloptions.Write(key, keyValue);
                        key = OPEN + (num = num + 1);
                        exceloptions.KeyDelete(key);
                        keyValue = exceloptions.Read(OPEN + (num + 1));
                    }
                    return;
                }
                else
                {
                    key = OPEN + (++num);
                    keyValue = exceloptions.Read(key); 
                }
            }
        }

        internal static void AddInsAndAutomationUnRegister()
        {
            AddInsAndAutomation(false);
        }

        /// <summary>
        /// Only versions above 13 are checked; for 12 the result is false. It reads the Bitness
        /// value under HKLM …\Office\&lt;version&gt;.0\Outlook and returns true only when that
        /// value is x64. A missing key or value gives false.
        /// </summary>
        public static bool Excel64Bit(int officeVersion)
        {
            bool b = false;

            if (officeVersion > 13) // 13 = Excel 2010
            {
                var outlookOptions = new ModifyRegistry();
                outlookOptions.BaseRegistryKey = Registry.LocalMachine;
                outlookOptions.SubKey = string.Format(@"SOFTWARE\Microsoft\Office\{0}.0\Outlook", officeVersion);
                b = outlookOptions.SubKeyExists() && outlookOptions.Read("Bitness") != null ? outlookOptions.Read("Bitness").Equals("x64") : false;
            }
            return b;
        }
        #endregion
    }
}
