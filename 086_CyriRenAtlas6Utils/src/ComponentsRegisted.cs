/*
 * Removes Windows Installer component registrations under the LocalSystem (S-1-5-18) user-data key
 * that refer to the Atlas install. Cleanup saves the parameters in static state and doubles the
 * backslashes in the install path. It then walks the key tree depth-first, deleting each subkey
 * with a value that mentions that path or the Atlas file-name signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.Registry;
using Microsoft.Win32;

namespace CyriRen.Atlas6.Utils
{
    public static class ComponentsRegisted
    {
        /// <summary>
        /// Prefix with no trailing dot, matched anywhere inside a registry value string.
        /// </summary>
        static readonly string AtlasFileNameSignature = $@"CyriRen.Atlas{AtlasVersion.MajorVersion}";

        /// <summary>
        /// Set by Cleanup and read by every level of the recursive walk.
        /// </summary>
        private static Dictionary<string, string> Parameters { get; set; }

        public static void Cleanup(Dictionary<string, string> parameters)
        {
            if (parameters.ContainsKey(Program.ParameterNameAtlasPath))
            {
                Parameters = parameters;
                // Doubles each backslash, e.g. C:\Atlas becomes C:\\Atlas. The caller's dictionary
                // changes too, because Parameters holds the same reference.
                Parameters[Program.ParameterNameAtlasPath] = Parameters[Program.ParameterNameAtlasPath].Replace(@"\", @"\\");
                CleanupComponentsRegistedSubKey(new ModifyRegistry { BaseRegistryKey = Registry.LocalMachine }, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18");
            }
            else
            {
                Program.Log("AtlasPath parameter not supplied.", System.Diagnostics.EventLogEntryType.Information);
            }
        }

        private static void CleanupComponentsRegistedSubKey(ModifyRegistry registry, string subKeyName)
        {
            registry.SubKey = subKeyName;
            // ToList captures the names first, since the loop body keeps reassigning
            // registry.SubKey.
            foreach (var subKeyNameItem in registry.SubKeyNames().ToList())
            {
                registry.SubKey = $@"{subKeyName}\{subKeyNameItem}";
                var isAtlas = registry.ValueNames().Select(s => registry.Read(s, System.Diagnostics.EventLogEntryType.Information)).Any(value => value != null && (value.Contains(Parameters[Program.ParameterNameAtlasPath]) || value.Contains(AtlasFileNameSignature)));
                if (isAtlas)
                {
                    Program.Log($"Cleanup => {registry.SubKey}", System.Diagnostics.EventLogEntryType.Information);
                    registry.SubKeyTreeDelete();
                }
                CleanupComponentsRegistedSubKey(registry, $@"{subKeyName}\{subKeyNameItem}");
            }
        }
    }
}
