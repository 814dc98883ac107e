//
//  ModifyRegistry.cs - Application registration functions for config file and install directory
//
//*****************************************************************************
using System;
using Microsoft.Win32;
using System.Reflection;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasClientServiceApp.Registration {

    /// <summary>
    /// Wraps registry access to one subkey under a base key. Callers set SubKey, and optionally
    /// BaseRegistryKey, before calling the other methods. Each operation method catches its own
    /// exceptions, writes them to the Atlas event log and returns false or null instead of
    /// throwing.
    /// </summary>
    public class ModifyRegistry {
        /// <summary>
        /// Format pattern whose {0} receives the current method name, so log entries read like
        /// ModifyRegistry.Read.
        /// </summary>
        private readonly string _classname = "ModifyRegistry.{0}"; 
        /// <summary>
        /// Defaults to the current user hive unless BaseRegistryKey is replaced.
        /// </summary>
        private RegistryKey _baseRegistryKey = Registry.CurrentUser;
        private string _subKey;

        public string SubKey {
            get { return _subKey; }
            set { _subKey = value; }
        }

        public RegistryKey BaseRegistryKey {
            get { return _baseRegistryKey; }
            set { _baseRegistryKey = value; }
        }

        /// <summary>
        /// Test for existence of SubKey
        /// </summary>
        /// <returns>bool True if subkey was found</returns>
        public bool SubKeyExists() {
            bool found = false;
            try {
                // Opens the subkey read-only; a null result means the subkey is absent, so found
                // stays false, and any exception also yields false after logging.
                RegistryKey test = _baseRegistryKey.OpenSubKey(_subKey);
                if (test != null) {
                    found = true;
                }
            }
            catch (Exception ex) {
                AtlasEventLog.Write(String.Format(_classname, MethodInfo.GetCurrentMethod().Name), ex);
            }
            return found;
        }

        /// <summary>
        /// Read the value for a key with registry.
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public string Read(string keyName) {
            string keyValue = null; 
            try {
                RegistryKey rk = _baseRegistryKey.OpenSubKey(_subKey);
                // validate the desired key in existence
                if (rk != null) {
                    // Value names are upper-cased, matching how both Write overloads store them; a
                    // missing value yields null, and a non-string value makes the cast throw,
                    // which is logged and returns null.
                    keyValue = (string)rk.GetValue(keyName.ToUpper());
                }
            }
            catch (Exception ex) {
                AtlasEventLog.Write(String.Format(_classname, MethodInfo.GetCurrentMethod().Name), ex);
            }
            return keyValue;
        }

        /// <summary>
        /// Write a value within a key.
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        /// <returns>true if successful, false otherwise</returns>
        public bool Write(string keyName, Object value) {
            bool successful = false; 
            try {
                // CreateSubKey opens the subkey writable and creates it if absent, so a write
                // works on first use.
                RegistryKey rk = _baseRegistryKey.CreateSubKey(_subKey);
                rk.SetValue(keyName.ToUpper(), value);
                successful = true;
            }
            catch (Exception ex) {
                AtlasEventLog.Write(String.Format(_classname, MethodInfo.GetCurrentMethod().Name), ex);
            }
            return successful;
        }

        public bool Write(string keyName, double value) {
            bool successful = false;
            try {
                RegistryKey rk = _baseRegistryKey.CreateSubKey(_subKey);
                // The double is written with kind DWord, so it must convert to a 32-bit integer;
                // if SetValue rejects it, the exception is logged and false is returned.
                rk.SetValue(keyName.ToUpper(), value, RegistryValueKind.DWord);
                successful = true;
            }
            catch (Exception ex) {
                AtlasEventLog.Write(String.Format(_classname, MethodInfo.GetCurrentMethod().Name), ex);
            }
            return successful;
        }

        /// <summary>
        /// Create a key.
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public bool KeyCreate(string keyName) {
            bool successful = false; 
            try {
                // keyName is a path relative to the base key itself, not to SubKey; the returned
                // key is unused, since only its creation matters.
                RegistryKey rk = _baseRegistryKey.CreateSubKey(keyName);
                successful = true;
            }
            catch (Exception ex) {
                AtlasEventLog.Write(String.Format(_classname, MethodInfo.GetCurrentMethod().Name), ex);
            }
            return successful;
        }

        /// <summary>
        /// Delete a key.
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public bool KeyDelete(string keyName) {
            bool successful = false; 
            try {
                // Removes a value named keyName from SubKey rather than a key; CreateSubKey here
                // also creates SubKey if it is absent.
                RegistryKey rk = _baseRegistryKey.CreateSubKey(_subKey);
                // validate the desired keyName in existence
                if (rk != null) {
                    // DeleteValue throws when the value does not exist, so a missing value is
                    // logged and reported as false.
                    rk.DeleteValue(keyName);
                }
                successful = true;
            }
            catch (Exception ex) {
                AtlasEventLog.Write(String.Format(_classname, MethodInfo.GetCurrentMethod().Name), ex);
            }
            return successful;
        }

        public bool SubKeyTreeDelete() {
            bool successful = false; 
            try {
                // The writable open only tests for existence; when SubKey is absent nothing is
                // deleted and the method still reports success.
                RegistryKey rk = _baseRegistryKey.OpenSubKey(_subKey, true);
                // validate the desired keyName in existence
                if (rk != null) {
                    // Deletes SubKey together with all of its descendant keys and values.
                    _baseRegistryKey.DeleteSubKeyTree(_subKey);
                }
                successful = true;
            }
            catch (Exception ex) {
                AtlasEventLog.Write(String.Format(_classname, MethodInfo.GetCurrentMethod().Name), ex);
            }
            return successful;
        }
    }
}
