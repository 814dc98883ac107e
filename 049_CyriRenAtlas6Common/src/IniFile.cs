/*
 * Reads and writes named keys in sections of an INI file. Every typed overload converts its value
 * to or from a string and goes through IniWriteValue(string) or IniReadValue. When IsWindows is
 * true, those two call the kernel32 profile functions; otherwise they call
 * ManagedWriteProfileString and ManagedGetProfileString. The typed readers pass their default in
 * as text and fall back to the default when parsing fails.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace CyriRen.Atlas6.Common
{
    /// <summary>
    /// Base for settings classes backed by a Windows INI file. Every read and write goes straight
    /// to the file through the kernel32 profile calls (managed ones off Windows, IniFile.Managed.cs),
    /// with nothing cached here.
    /// </summary>
    public abstract partial class IniFile
    {
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
            string key, string def, StringBuilder retVal,
            int size, string filePath);

        protected IniFile(string iniFileName)
        {
            _iniFileName = iniFileName;


            // A bare file name has no directory part, so nothing is created for it.
            var fileDirectory = Path.GetDirectoryName(iniFileName);
            if (!string.IsNullOrEmpty(fileDirectory) && !Directory.Exists(fileDirectory))
                Directory.CreateDirectory(fileDirectory);
        }

        private string _iniFileName;
        /// <summary>
        /// Setting this redirects later reads and writes, but it does not create the new file's
        /// directory the way the constructor does.
        /// </summary>
        public string Filename
        {
            get { return _iniFileName; }
            set { _iniFileName = value; }
        }

        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            if (!IsWindows) { ManagedWriteProfileString(section, key, value, _iniFileName); return; }
            WritePrivateProfileString(section, key, value, _iniFileName);
        }

        public void IniWriteValue(string section, string key, DateTime? value)
        {
            // A null value is written as an empty string, which the nullable readers treat as
            // absent.
            IniWriteValue(section, key, value.HasValue ? value.Value.ToString() : string.Empty);
        }

        public void IniWriteValue(string section, string key, int? value)
        {
            IniWriteValue(section, key, value.HasValue ? value.Value.ToString() : string.Empty);
        }

        public void IniWriteValue(string section, string key, bool value)
        {
            // The value is written as "True" or "False", which bool.TryParse reads back.
            IniWriteValue(section, key, value.ToString());
        }

        public void IniWriteValue(string section, string key, TimeSpan value)
        {
            // Stored as a raw tick count, so one second is written as "10000000".
            IniWriteValue(section, key, value.Ticks.ToString());
        }

        public void IniWriteValue(string section, string key, long value)
        {
            IniWriteValue(section, key, value.ToString());
        }

        public void IniWriteValue(string section, string key, int value)
        {
            IniWriteValue(section, key, value.ToString());
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <param name="defaultValue">(Optional) default value</param>
        public string IniReadValue(string section, string key, string defaultValue = null)
        {
            // GetPrivateProfileString copies at most size minus one characters, so longer values
            // come back cut short.
            var retVal = new StringBuilder(255);
            if (!IsWindows) return ManagedGetProfileString(section, key, defaultValue, 255, _iniFileName);
            GetPrivateProfileString(section, key, defaultValue, retVal, 255, _iniFileName);
            return retVal.ToString();
        }

        public int IniReadIntValue(string section, string key, int defaultValue = 0)
        {
            var retVal = defaultValue;
            // The default goes in as text, so a missing key returns that text, which parses back
            // to the default.
            var value = IniReadValue(section, key, retVal.ToString());
            if (string.IsNullOrEmpty(value) || !int.TryParse(value, out retVal))
            {
                retVal = defaultValue;
            }

            return retVal;
        }

        public int? IniReadIntNullableValue(string section, string key, int? defaultValue = null)
        {
            int? retVal = defaultValue;
            // An int? with no value gives an empty string from ToString, so a missing key leaves
            // retVal null.
            string value = IniReadValue(section, key, retVal.ToString());
            int retInt;
            if (!string.IsNullOrEmpty(value) && int.TryParse(value, out retInt))
            {
                retVal = retInt;
            }

            return retVal;
        }

        public DateTime? IniReadDateTimeNullableValue(string section, string key, DateTime? defaultValue = null)
        {
            DateTime? retVal = defaultValue;
            // Both the ToString call and TryParse use the current culture's date format.
            string value = IniReadValue(section, key, retVal.ToString());
            DateTime retDt;
            if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out retDt))
            {
                retVal = retDt;
            }

            return retVal;
        }

        public bool IniReadBoolValue(string section, string key, bool defaultValue = false)
        {
            bool retVal;
            // A missing key returns the default's "True" or "False" text.
            var value = IniReadValue(section, key, defaultValue.ToString());
            if (!bool.TryParse(value, out retVal))
            {
                retVal = defaultValue;
            }

            return retVal;
        }

        public TimeSpan IniReadTimeSpanValue(string section, string key, TimeSpan defaultValue = default(TimeSpan))
        {
            var retVal = defaultValue;
            // TimeSpan.ToString gives text such as "00:00:00", which long.TryParse rejects, so a
            // missing key keeps defaultValue. Only a stored tick count replaces it.
            var value = IniReadValue(section, key, defaultValue.ToString());
            long ticks;
            if (long.TryParse(value, out ticks))
            {
                retVal = new TimeSpan(ticks);
            }

            return retVal;
        }


        public long IniReadLongValue(string section, string key, long defaultValue = 0) {
            var retVal = defaultValue;
            var value = IniReadValue(section, key, retVal.ToString());
            // As with IniReadIntValue, empty or non-numeric text gives the default.
            if (string.IsNullOrEmpty(value) || !long.TryParse(value, out retVal)) {
                retVal = defaultValue;
            }

            return retVal;
        }
    }
}
