/*
 * Registers and unregisters the client's Office integration by writing under HKEY_CURRENT_USER. It
 * writes VSTO add-in entries for Excel, Outlook, PowerPoint and Word; Excel OPEN values that load
 * the formula add-ins for Office versions 12, 14, 15 and 16; and a Windows Run entry for start-up.
 * AddInsAndAutomation drives the full pass from the installation folder, and a false register flag
 * or a cleared per-application flag in ClientConfig removes the matching entries. The Excel OPEN
 * values form a numbered list (OPEN, OPEN1, OPEN2 and so on) that OptionSet appends to and
 * OptionRemove keeps free of gaps.
 */
namespace CyriRen.Atlas6.Client.Shared.Registration
{

    using System.Diagnostics;
    using CyriRen.Atlas6.Common;
    using CyriRen.Atlas6.Common.Config;
    using CyriRen.Atlas6.Common.PCL;
    using CyriRen.Atlas6.Common.Registry;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Text;
    using System.Windows;

    public static class Register
    {
        private const string AddInExcel = "Excel";
        private const string AddInOutlook = "Outlook";
        private const string AddInPowerPoint = "PowerPoint";
        private const string AddInWord = "Word";
        private const string RegKeyLoadBehavior = "LoadBehavior";
        private const string OPEN = "OPEN";
        /// <summary>
        /// Value stored in Excel's OPEN list for the automation formulas; the class name embeds the
        /// major version twice.
        /// </summary>
        private static readonly string ATLAS_FORMULAS = string.Format("/A \"Atlas{0}.Formulas.Atlas{1}Functions\"", AtlasVersion.MajorVersion, AtlasVersion.MajorVersion);
        /// <summary>
        /// Path template: {0} is the installation folder, {1} the major version, and {2} either
        /// "64" for 64-bit Excel or empty.
        /// </summary>
        private const string ATLAS_FORMULAS_XLL = "{0}\\Atlas{1}.FormulasThreaded{2}.xll";
        private const string ATLAS_FORMULAS_THREADED = "/R \"{0}\"";
        /// <summary>
        /// Office major versions handled; each becomes a key such as
        /// Software\Microsoft\Office\16.0\Excel.
        /// </summary>
        private static readonly int[] Officeversions = { 12, 14, 15, 16 };


        /// <summary>
        /// Settings come from a default-constructed ClientConfig, so when registering, its default
        /// add-in flags decide what is written.
        /// </summary>
        public static void AddInsAndAutomation(bool register)
        {
            AddInsAndAutomation(register, new ClientConfig());
        }

        public static void AddInsAndAutomation(ClientConfig clientConfig)
        {
            AddInsAndAutomation(true, clientConfig);
        }

        public static void AddInsAndAutomation(bool register, ClientConfig clientConfig)
        {
            // Formula entries are handled before the add-ins. Each add-in is registered only when
            // register and its ClientConfig flag are both true; otherwise its key is deleted.
            var clientPath = ClientServiceIO.GetClientInstallationFolder();
            AtlasFormulas(register, clientConfig);
            AtlasFormulasThreaded(register, clientConfig, clientPath);
            RegisterAddIn(AddInExcel, clientPath, register && clientConfig.AddInExcel);
            RegisterAddIn(AddInOutlook, clientPath, register && clientConfig.AddInOutlook);
            RegisterAddIn(AddInPowerPoint, clientPath, register && clientConfig.AddInPowerPoint);
            RegisterAddIn(AddInWord, clientPath, register && clientConfig.AddInWord);
        }

        /// <summary>
        /// Touches only the LoadBehavior value and leaves manifests alone. Disabled applications
        /// get 2, and enabled ones whose manifest file exists get 3.
        /// </summary>
        public static void AddInsLoadBehaviour(bool register, ClientConfig clientConfig)
        {
            var clientPath = ClientServiceIO.GetClientInstallationFolder();
            LoadBehaviourSet(AddInExcel, clientPath, register && clientConfig.AddInExcel);
            LoadBehaviourSet(AddInOutlook, clientPath, register && clientConfig.AddInOutlook);
            LoadBehaviourSet(AddInPowerPoint, clientPath, register && clientConfig.AddInPowerPoint);
            LoadBehaviourSet(AddInWord, clientPath, register && clientConfig.AddInWord);
        }

        public static bool IsStartOnWindows(string title, string commandLine)
        {
            var returnValue = false;
            var modifyRegistry = OnWindowsStartRegistry();
            if (modifyRegistry.SubKeyExists())
            {
                var onWindows = modifyRegistry.Read(title, EventLogEntryType.Error);
                // Compares the Run value with commandLine, ignoring case. Returns false when the
                // Run key is missing or the value is empty.
                returnValue = !string.IsNullOrEmpty(onWindows) && onWindows.ToLower().Equals(commandLine.ToLower());
            }
            return returnValue;
        }

        public static void StartOnWindows(bool register, string title, string commandLine)
        {
            var modifyRegistry = OnWindowsStartRegistry();
            // Nothing is written or deleted if the Run key itself is missing. On unregister, the
            // value is deleted only when present.
            if (modifyRegistry.SubKeyExists())
            {
                if (register)
                    modifyRegistry.Write(title, commandLine);
                else if (modifyRegistry.KeyExists(title))
                {
                    modifyRegistry.KeyDelete(title);
                }
            }
        }

        private static void AtlasFormulasThreaded(bool register, ClientConfig clientConfig, string clientPath)
        {

            var xllPath = clientPath;
            //set Atlas formulas option
            foreach (var officeversion in Officeversions)
            {
                // For example, with folder C:\App, major version 6 and 64-bit Excel, the path is
                // C:\App\Atlas6.FormulasThreaded64.xll. The 32- or 64-bit choice is made
                // separately for each Office version.
                var fileLocation = string.Format(ATLAS_FORMULAS_XLL, xllPath, (AtlasVersion.MajorVersion),
                    Excel64Bit(officeversion) ? "64" : string.Empty);
                if (register && clientConfig.AddInExcel)
                {
                    OptionSet(string.Format(ATLAS_FORMULAS_THREADED, fileLocation), officeversion);
                }
                else
                {
                    //remove it
                    OptionRemove(string.Format(ATLAS_FORMULAS_THREADED, fileLocation), officeversion);
                }
            }
        }

        private static void AtlasFormulas(bool register, ClientConfig clientConfig)
        {
            if (register && clientConfig.AddInExcel)
            {
                OptionSet(ATLAS_FORMULAS);
            }
            else
            {
                //remove it
                OptionRemove(ATLAS_FORMULAS);
            }
        }

        /// <summary>
        /// When registering, LoadBehavior is written only if the .vsto manifest exists; when
        /// unregistering, 2 is written without checking the file.
        /// </summary>
        private static void LoadBehaviourSet(string officeApp, string clientPath, bool register)
        {
            var modifyRegistry = OfficeAddInRegistry(officeApp);
            if (register)
            {
                if (File.Exists(VstoFile(officeApp, clientPath)))
                {
                    modifyRegistry.Write(RegKeyLoadBehavior, 3);
                }
            }
            else
            {
                modifyRegistry.Write(RegKeyLoadBehavior, 2);
            }
        }

        /// <summary>
        /// Registration writes its four values only when the manifest exists, so a missing file
        /// leaves any earlier entry as it was. Unregistering deletes the whole add-in key tree.
        /// </summary>
        private static void RegisterAddIn(string officeApp, string clientPath, bool register)
        {
            var modifyRegistry = OfficeAddInRegistry(officeApp);
            if (register)
            {
                var manifestPath = VstoFile(officeApp, clientPath);
                if (File.Exists(manifestPath))
                {
                    //register
                    modifyRegistry.Write("Manifest", string.Format("{0}|vstolocal", manifestPath));
                    modifyRegistry.Write("FriendlyName", string.Format("Atlas {0} Microsoft Office {1} AddIn", AtlasVersion.VersionNumber(), officeApp));
                    modifyRegistry.Write(RegKeyLoadBehavior, 3);
                    modifyRegistry.Write("Description", string.Format("Atlas {0} Microsoft Office {1} AddIn", AtlasVersion.VersionNumber(), officeApp));
                }
            }
            else
            {
                //remove it
                modifyRegistry.SubKeyTreeDelete();
            }
        }

        private static string VstoFile(string officeApp, string clientPath)
        {
            // Example: folder C:\App, Excel and major version 6 give
            // C:\App\AddIns\Excel\CyriRen.Atlas6.AddIn.Excel.vsto.
            return string.Format("{0}\\AddIns\\{1}\\CyriRen.Atlas{2}.AddIn.{3}.vsto", clientPath, officeApp, AtlasVersion.MajorVersion, officeApp);
        }

        private static ModifyRegistry OnWindowsStartRegistry()
        {
            return new ModifyRegistry { BaseRegistryKey = Registry.CurrentUser, SubKey = @"Software\Microsoft\Windows\CurrentVersion\Run" };
        }

        private static ModifyRegistry OfficeAddInRegistry(string officeApp)
        {
            return new ModifyRegistry { BaseRegistryKey = Registry.CurrentUser, SubKey = String.Format(@"Software\Microsoft\Office\{0}\AddIns\CyriRen.Atlas{1}\", officeApp, AtlasVersion.MajorVersion) };
        }

        private static void OptionSet(string option)
        {
            foreach (var officeversion in Officeversions)
            {
                OptionSet(option, officeversion);
            }
        }

        /// <summary>
        /// Scans OPEN, OPEN1, OPEN2 and so on until a name has no value. If option is already among
        /// them, nothing is written; otherwise it goes into that first empty name. Example: OPEN
        /// and OPEN1 hold other entries and OPEN2 is missing, so option is written to OPEN2.
        /// </summary>
        private static void OptionSet(string option, int officeVersion)
        {
            var options = ExcelOptions(officeVersion);
            if (options.SubKeyExists())
            {
                var key = OPEN;
                var value = options.Read(key, EventLogEntryType.Information);
                // Starts at 1 because the first name is plain OPEN, without a number.
                var count = 1;
                var add = true;
                while (value != null)
                {
                    if (value.Equals(option))
                    {
                        add = false;
                        break;
                    }
                    key = string.Concat(OPEN, count++);
                    value = options.Read(key, EventLogEntryType.Information);
                }

                //has to be added
                if (add)
                    options.Write(key, option);
            }
        }

        /// <summary>
        /// Walks the path one level at a time, first ...\16.0\Excel and then
        /// ...\16.0\Excel\Options, creating each missing level. It returns a ModifyRegistry
        /// pointing at the Options key, with a trailing backslash.
        /// </summary>
        private static ModifyRegistry ExcelOptions(int officeVersion)
        {
            var path = new StringBuilder();
            var modifyRegistry = new ModifyRegistry();
            var pathSegments = new[]
            {
                String.Format(@"Software\Microsoft\Office\{0}.0\Excel", officeVersion),
                @"\Options"
            };
            modifyRegistry.BaseRegistryKey = Registry.CurrentUser;
            foreach (var pathSegment in pathSegments)
            {
                path.Append(pathSegment);
                modifyRegistry.SubKey = string.Format(@"{0}\", path);
                if (!modifyRegistry.SubKeyExists())
                {
                    modifyRegistry.KeyCreate(path.ToString());
                }
            }
            return modifyRegistry;
        }

        private static void OptionRemove(string option)
        {
            foreach (var officeversion in Officeversions)
            {
                OptionRemove(option, officeversion);
            }
        }

        /// <summary>
        /// Deletes the matching OPEN entry and shifts every later one down a slot so the numbering
        /// stays contiguous. Example: with OPEN=a, OPEN1=b and OPEN2=c, removing a moves b to OPEN
        /// and c to OPEN1, then deletes OPEN2.
        /// </summary>
        private static void OptionRemove(string option, int officeVersion)
        {
            var options = ExcelOptions(officeVersion);
            if (options.SubKeyExists())
            {
                var key = OPEN;
                var value = options.Read(key, EventLogEntryType.Error);
                // count holds the number of the current key; plain OPEN counts as 0, so OPEN1
                // comes next.
                var count = 0;
                while (value != null)
                {
                    if (value.Equals(option))
                    {
                        options.KeyDelete(key);

                        //reindex the OPEN keys
                        var fill = options.Read(string.Concat(OPEN, count + 1), EventLogEntryType.Information);
                        while (fill != null)
                        {
                            options.Write(key, fill);
                            key = string.Concat(OPEN, ++count);
                            options.KeyDelete(key);
                            fill = options.Read(string.Concat(OPEN, count + 1), EventLogEntryType.Information);
                        }
                        break;
                    }
                    key = string.Concat(OPEN, ++count);
                    value = options.Read(key, EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Passes false, so every formula entry and add-in key is removed, whatever the
        /// configuration says.
        /// </summary>
        public static void AddInsAndAutomationUnRegister()
        {
            AddInsAndAutomation(false);
        }

        public static bool Excel64Bit(int officeVersion)
        {
            var function64Enabled = false;
            // Of the handled versions, only 12 skips this check and reports false.
            if (officeVersion > 13)
            {

                //determine if outlook   installed is 32bit or 64bit
                //Excel appears to be installed as the 32bit version in 64bit scenarios
                var modifyRegistry = new ModifyRegistry
                {
                    BaseRegistryKey = Registry.LocalMachine,
                    SubKey = String.Format(@"SOFTWARE\Microsoft\Office\{0}.0\Outlook", officeVersion)
                };
                // && binds tighter than ||, so the result is (the Outlook Bitness value under HKLM
                // equals x64) or the Office64Bit flag from ApplicationConfig. That flag is loaded
                // only when the registry test fails.
                function64Enabled = modifyRegistry.SubKeyExists() &&
                                    modifyRegistry.Read("Bitness", EventLogEntryType.Error) != null &&
                                    modifyRegistry.Read("Bitness", EventLogEntryType.Error).Equals("x64") ||
                                    ApplicationConfig.Load().Office64Bit;
            }
            return function64Enabled;
        }
    }
}
