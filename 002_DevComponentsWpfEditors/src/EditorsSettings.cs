/*
 * Holds library-wide static settings. The first is a license key, which is stored and then passed
 * to DateTimeInput.ValidateLicenseKey each time it is set. The second is an optional culture
 * override, which GetActiveCulture returns in place of the thread's current culture.
 */
using System.Security.Permissions;
using System.Globalization;

namespace DevComponents.WpfEditors
{
    public static class EditorsSettings
    {
        private static string _LicenseKey;
        public static string LicenseKey
        {
            get { return _LicenseKey; }
            set
            {
                _LicenseKey = value;
                DateTimeInput.ValidateLicenseKey(value);
            }
        }

        private static System.Globalization.CultureInfo _CurrentCulture = null;
        public static System.Globalization.CultureInfo CurrentCulture
        {
            get { return _CurrentCulture; }
            set { _CurrentCulture = value; }
        }

        public static System.Globalization.CultureInfo GetActiveCulture()
        {
            // Null means no override. For example, leaving CurrentCulture unset makes
            // GetActiveCulture return CultureInfo.CurrentCulture.
            if (_CurrentCulture == null)
                return System.Globalization.CultureInfo.CurrentCulture;
            return _CurrentCulture;
        }
    }
}
