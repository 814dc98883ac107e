using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using System.Reflection;
using CyriRen.Atlas6.Common.Attributes;
using CyriRen.Atlas6.Common.Extensions;

namespace CyriRen.Atlas6.Common.Registry
{
    /// <summary>
    /// Wraps reads and writes under BaseRegistryKey\SubKey. Every method catches all exceptions,
    /// logs them with AtlasEventLog and returns a fallback value (false, null or an empty array),
    /// so callers never see a registry exception.
    /// </summary>
    public class ModifyRegistry
    {
        // Define base registry key as HKEY_CURRENT_USER
        private RegistryKey _baseRegistryKey = Microsoft.Win32.Registry.CurrentUser;

        /// <summary>
        /// Must be set before any call. A null SubKey makes OpenSubKey or CreateSubKey throw, and
        /// that is logged and reported as the fallback value.
        /// </summary>
        private string _subKey;

        /// <summary>
        /// Define sub key
        /// </summary>
        public string SubKey
        {
            get { return _subKey; }
            set { _subKey = value; }
        }

        /// <summary>
        /// The base registry key. The default is Registry.CurrentUser.
        /// </summary>
        public RegistryKey BaseRegistryKey
        {
            get { return _baseRegistryKey; }
            set { _baseRegistryKey = value; }
        }
        /// <returns>
        /// Check if the supplied sub key exists.
        /// </returns>
        public bool SubKeyExists()
        {
            bool result = false;
            try
            {
                // OpenSubKey returns null when the key is absent, so an absent key gives false
                // without logging. Only access or argument errors reach the catch.
                if (_baseRegistryKey.OpenSubKey(_subKey) != null)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey
                }.ToString(), ex, EventLogEntryType.Error);
            }

            return result;
        }

        public bool KeyExists(string keyName)
        {
            bool result = false;
            try
            {
                RegistryKey rk = _baseRegistryKey.OpenSubKey(_subKey);
                // This checks the names of child keys, not value names. The match is exact,
                // including case, because Contains uses the default string comparer.
                if (rk != null) result = rk.GetSubKeyNames().Contains(keyName);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey
                }.ToString(), ex, EventLogEntryType.Error);
            }

            return result;
        }

        /// <summary>
        /// Returns the subkey names from the subkey.
        /// </summary>
        /// <returns>
        /// Returns an array of strings shwoing the sub key names.
        /// </returns>
        public string[] SubKeyNames()
        {
            // The result is empty rather than null when the key is absent or fails to open, so
            // callers can enumerate it without a check.
            string[] result = new string[0];
            try
            {
                RegistryKey rk = _baseRegistryKey.OpenSubKey(_subKey);
                if (rk != null) result = rk.GetSubKeyNames();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey
                }.ToString(), ex, EventLogEntryType.Error);
            }
            return result;
        }

        public string[] ValueNames()
        {
            string[] result = new string[0];
            try
            {
                RegistryKey rk = _baseRegistryKey.OpenSubKey(_subKey);
                if (rk != null) result = rk.GetValueNames();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey
                }.ToString(), ex, EventLogEntryType.Error);
            }
            return result;
        }



        /// <summary>
        /// Read a registry key.
        /// Enhancement from http://stackoverflow.com/questions/13999387/read-key-from-registry-and-name-of-item-is-unknow
        /// Improvement added: http://stackoverflow.com/questions/17444694/windows-registry-read-write-operation-only-works-on-particular-key-set-wei
        /// </summary>
        /// <param name="keyName">The key for the value being read.</param>
        /// <param name="eventLogEntryType">The entry type used when logging a failure.</param>
        /// <returns>
        /// Returns the value of the key, or null if it could not be read as a string.
        /// </returns>
        public string Read(string keyName, EventLogEntryType eventLogEntryType = EventLogEntryType.Error)
        {
            string result = null;
            try
            {
                // Open a subKey as read-only
                RegistryKey rk = _baseRegistryKey.OpenSubKey(_subKey);
                if (rk != null)
                {
                    // GetValueKind throws when the value does not exist, so a missing value is
                    // logged with the caller's entry type. Callers that expect absence can pass a
                    // lower severity. A value of any non-string kind returns null without logging.
                    if (rk.GetValueKind(keyName).Equals(RegistryValueKind.String))
                    {
                        result = (string)rk.GetValue(keyName);
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey,
                    KeyName = keyName,
                }.ToString(), ex, eventLogEntryType);
            }
            return result;
        }

        /// <summary>
        /// Modify or create a registry key.
        /// A lot of documentation available here: http://msdn.microsoft.com/en-us/library/microsoft.win32.registry(v=vs.110).aspx
        /// </summary>
        /// <param name="keyName">
        /// Input name from the key.
        /// </param>
        /// <param name="value">
        /// Input value from the key.
        /// </param>
        /// <returns>
        /// Returns true if the operation succeeded, otherwise false.
        /// </returns>
        public bool Write(string keyName, object value)
        {
            bool result = false;
            try
            {
                // CreateSubKey opens the key for writing and creates it first if it is absent.
                var subKey = _baseRegistryKey.CreateSubKey(_subKey);
                // SetValue infers the registry kind from the runtime type. An int becomes DWord, a
                // string becomes String, a string array becomes MultiString and a byte array
                // becomes Binary. Other types are stored as their string form.
                subKey.SetValue(keyName, value);
                result = true;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey,
                    KeyName = keyName,
                    Value = value,
                }.ToString(), ex, EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Modify or create a registry key.
        /// A lot of documentation available here: http://msdn.microsoft.com/en-us/library/microsoft.win32.registry(v=vs.110).aspx
        /// </summary>
        /// <param name="keyName">
        /// Input name from the key.
        /// </param>
        /// <param name="value">
        /// Input value from the key.
        /// </param>
        /// <returns>
        /// Returns true if the operation succeeded, otherwise false.
        /// </returns>
        public bool Write(string keyName, double value)
        {
            bool result = false;
            try
            {
                var subKey = _baseRegistryKey.CreateSubKey(_subKey);
                // The name is stored upper-cased. Registry value names are case-insensitive, so a
                // Read with the original casing still finds it.
                subKey.SetValue(keyName.ToUpper(), value, RegistryValueKind.DWord);
                result = true;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey,
                    KeyName = keyName,
                    Value = value,
                }.ToString(), ex, EventLogEntryType.Error);
            }
            return result;
        }

        public bool KeyCreate(string keyName)
        {
            bool result = false;
            try
            {
                // keyName is created directly under BaseRegistryKey. SubKey appears only in the
                // log message.
                _baseRegistryKey.CreateSubKey(keyName);
                result = true;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey,
                    KeyName = keyName,
                }.ToString(), ex, EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Delete a key from the registry.
        /// </summary>
        /// <param name="keyName">
        /// Input the key name.
        /// </param>
        /// <returns>
        /// Returns true if the operation succeeded, otherwise false.
        /// </returns>
        public bool KeyDelete(string keyName)
        {
            bool result = false;
            try
            {
                // This removes a named value under SubKey. CreateSubKey creates SubKey if it is
                // absent. DeleteValue throws when the value does not exist, so a missing value is
                // logged and returns false.
                RegistryKey rk = _baseRegistryKey.CreateSubKey(_subKey);
                // If the RegistryKey exists..
                if (rk != null) rk.DeleteValue(keyName);
                result = true;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey,
                    KeyName = keyName,
                }.ToString(), ex, EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Delete a sub key and any child keys.
        /// </summary>
        /// <returns>
        /// Returns true if the operation succeeded, otherwise false.
        /// </returns>
        public bool SubKeyTreeDelete()
        {
            bool result = false;
            try
            {
                RegistryKey rk = _baseRegistryKey;
                // Will Check if SubKey Exists (Returns Null if not!)
                if (rk.OpenSubKey(_subKey, true) != null)
                {
                    rk.DeleteSubKeyTree(_subKey);
                }
                result = true;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey,
                }.ToString(), ex, EventLogEntryType.Error);
            }
            return result;
        }
    }

    /// <summary>
    /// Builds the event log text. For example, MethodName "Read", SubKey "Software\App" and KeyName
    /// "Theme" give "ModifyRegistry.Read, SubKey:'Software\App', KeyName:'Theme'".
    /// </summary>
    public class ModifyRegistryEventLogMessage
    {
        private readonly string _classname = "ModifyRegistry.{0}";
        public string MethodName { get; set; }
        public string SubKey { get; set; }
        public string KeyName { get; set; }
        public object Value { get; set; }

        public string ToString()
        {
            return (string.Format(_classname, MethodName))
                + PropertyFormat("SubKey", SubKey)
                + PropertyFormat("KeyName", KeyName)
                + PropertyFormat("Value", Value);
        }

        public string PropertyFormat(string property, object value)
        {
            // Null properties are left out entirely, so an unset KeyName or Value adds nothing. A
            // zero or empty value is still printed.
            if (value == null)
            {
                return string.Empty;
            }
            return string.Format(", {0}:'{1}'", property, value);
        }
    }
}
