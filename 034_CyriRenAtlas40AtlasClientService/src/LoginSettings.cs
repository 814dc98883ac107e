using System.IO;
using System.Xml.Serialization;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasClientServiceAppShared
{
    /// <summary>
    /// The login screen's choices: user, password, the remember and start-up flags, the active
    /// connection configuration and the Office add-ins to register. Kept in loginsettings.xml beside
    /// the user settings; the user name is written only when remembered, the password only when
    /// remembered and then protected for the current user.
    /// </summary>
    public class LoginSettings
    {
        const string LOGIN_SETTINGS_FILENAME = "loginsettings.xml";

        public string Username { get; set; }

        [XmlIgnore]
        public string Password { get; set; }

        public string ProtectedPassword
        {
            get { return string.IsNullOrEmpty(Password) ? null : DPAPI.Encrypt(Password); }
            set { Password = string.IsNullOrEmpty(value) ? null : DPAPI.Decrypt(value); }
        }

        public bool RememberUserName { get; set; }
        public bool RememberPassword { get; set; }
        public bool AutoLogin { get; set; }
        public bool ShowOnStartup { get; set; }
        public string ActiveConfigName { get; set; }

        public bool AddInOptionsExist { get; set; }
        public bool AddInExcel { get; set; }
        public bool AddInOutlook { get; set; }
        public bool AddInPowerPoint { get; set; }
        public bool AddInWord { get; set; }

        public static LoginSettings Load()
        {
            if (!AtlasFile.FileExists(LOGIN_SETTINGS_FILENAME))
            {
                return new LoginSettings();
            }
            using (Stream stream = AtlasFile.OpenStream(LOGIN_SETTINGS_FILENAME, FileMode.Open, FileAccess.Read))
            {
                return (LoginSettings)new XmlSerializer(typeof(LoginSettings)).Deserialize(stream);
            }
        }

        public void Save()
        {
            var saved = (LoginSettings)MemberwiseClone();
            if (!RememberUserName) saved.Username = null;
            if (!RememberPassword) saved.Password = null;
            using (Stream stream = AtlasFile.OpenStream(LOGIN_SETTINGS_FILENAME, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(LoginSettings)).Serialize(stream, saved);
            }
        }
    }
}
