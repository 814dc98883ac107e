using System;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasClientServiceAppShared.Registration
{
    /// <summary>
    /// Reads and writes values under SubKey of BaseRegistryKey, which defaults to the current-user
    /// hive. Every method logs exceptions and returns false or null instead of throwing.
    /// </summary>
    public class ModifyRegistry
    {
        /// <summary>
        /// A property to hold the SubKey value
        /// </summary>
        public string SubKey
        {
            get { return _subKey; }
            set { _subKey = value; }
        }
        /// <summary>
        /// A property to hold the BaseRegistryKey value
        /// </summary>
        public RegistryKey BaseRegistryKey
        {
            get { return _baseRegistryKey; }
            set { _baseRegistryKey = value; }
        }

        private readonly string _classname = "ModifyRegistry.{0}";
        private RegistryKey _baseRegistryKey = Registry.CurrentUser;
        private string _subKey;

        public ModifyRegistry() {}

        /// <summary>
        /// Check if subkey exists
        /// </summary>
        /// <returns></returns>
        public bool SubKeyExists()
        {

            var status = false;

            try
            {

                // The opened key is never disposed, so its handle lasts until the object is
                // finalized.
                var subKeyValue = _baseRegistryKey.OpenSubKey(this._subKey);

                if (subKeyValue != null)
                {
                    status = true;
                }

            }
            catch (Exception ex)
            {

                AtlasEventLog.Write(string.Format(_classname, MethodBase.GetCurrentMethod().Name), ex);

            }


            return status;
        }

        /// <summary>
        /// Check if key exists
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public bool KeyExists(string keyName)
        {

            var status = false;

            try
            {

                var subKeyValue = _baseRegistryKey.OpenSubKey(this._subKey);
                
                if (subKeyValue != null)
                {
                    // Checks for a child key named keyName, not for a value with that name.
                    status = subKeyValue.GetSubKeyNames().Contains(keyName);
                }

            }
            catch (Exception ex)
            {

                AtlasEventLog.Write(string.Format(_classname, MethodBase.GetCurrentMethod().Name), ex);

            }


            return status;

        }


        /// <summary>
        /// Retrive the value from a Key from a subkey
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public string Read(string keyName)
        {
            string value = null;
            try
            {
                var subKeyValue = _baseRegistryKey.OpenSubKey(this._subKey);
                if (subKeyValue != null)
                {
                    // The cast throws for values that are not strings; the catch logs this and
                    // returns null.
                    value = (string) subKeyValue.GetValue(keyName);
                }
            }
            catch (Exception ex)
            {

                AtlasEventLog.Write(string.Format(_classname, MethodBase.GetCurrentMethod().Name), ex);

            }

            return value;

        }

        /// <summary>
        /// Update or create a subkey
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Write(string keyName, object value)
        {

            var status = false;

            try
            {
                // Creates the subkey when it is missing, so writing never fails just because the
                // subkey is absent.
                var subKeyValue = _baseRegistryKey.CreateSubKey(this._subKey);
                subKeyValue.SetValue(keyName, value);
                status = true;

            }
            catch (Exception ex)
            {

                AtlasEventLog.Write(string.Format(_classname, MethodBase.GetCurrentMethod().Name), ex);

            }


            return status;

        }

        /// <summary>
        /// Check if folder exist in registry. If not, create it
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Write(string keyName, double value)
        {

            bool status = false;
            
            try
            {
                var subKeyValue = _baseRegistryKey.CreateSubKey(this._subKey);
                subKeyValue.SetValue(keyName.ToUpper(), value, RegistryValueKind.DWord);
                status = true;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(string.Format(_classname, MethodBase.GetCurrentMethod().Name), ex);
            }


            return status;

        }

        /// <summary>
        /// Create a new Key
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public bool KeyCreate(string keyName)
        {

            bool status = false;

            try
            {

                // Creates keyName directly under the base key, not under SubKey.
                _baseRegistryKey.CreateSubKey(keyName);
               status = true;
                

            }
            catch (Exception ex)
            {

                AtlasEventLog.Write(string.Format(_classname, MethodBase.GetCurrentMethod().Name), ex);

            }


            return status;


        }
        /// <summary>
        /// Delete the named value from the subkey
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public bool KeyDelete(string keyName)
        {

            bool status = false;

            try
            {

                // Uses CreateSubKey so the key opens with write access; as a side effect, a
                // missing subkey is created. DeleteValue throws when the value is missing, so that
                // case returns false.
                var subKeyValue = _baseRegistryKey.CreateSubKey(this._subKey);
                if(subKeyValue != null) subKeyValue.DeleteValue(keyName);
                   
                status = true;


            }
            catch (Exception ex)
            {

                AtlasEventLog.Write(string.Format(_classname, MethodBase.GetCurrentMethod().Name), ex);

            }


            return status;


        }

        /// <summary>
        /// Delete a sub key only if it does exists
        /// </summary>
        /// <returns><c>true</c> unless an error occurred, <c>false</c> otherwise.</returns>
        public bool SubKeyTreeDelete()
        {
            {
                bool status = false;

                try
                {
                    //To write to a registry key you have to open a subkey with write rights,
                    //by providing true on the second parameter
                    var subKeyValue = _baseRegistryKey.OpenSubKey(this._subKey, true);
                    if (subKeyValue != null)
                    {
                        // Removes the subkey together with all its children. A subkey that is
                        // already missing still returns true.
                        _baseRegistryKey.DeleteSubKeyTree(this._subKey);
                    }
                    status = true;


                }
                catch (Exception ex)
                {

                    AtlasEventLog.Write(string.Format(_classname, MethodBase.GetCurrentMethod().Name), ex);

                }


                return status;


            }

        }

    }

}
