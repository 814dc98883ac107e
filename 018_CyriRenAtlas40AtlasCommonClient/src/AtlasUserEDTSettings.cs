/*
 * Stores per-user settings entries in one serializable dictionary whose keys join a configuration
 * name, a connection name and a name with dots, and finds an entry by rebuilding that key with
 * EdtKey.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    [DataContract(Namespace = "")]
    public class AtlasUserEDTSettings
    {
        private Dictionary<string, AtlasUserEDTSettingsEntry> _edtSettings = new Dictionary<string, AtlasUserEDTSettingsEntry>();

        [DataMember]
        public Dictionary<string, AtlasUserEDTSettingsEntry> EDTSettings
        {
            // A null dictionary, as a null assignment leaves, is replaced here, so callers always
            // get a usable instance.
            get { return _edtSettings ?? (_edtSettings = new Dictionary<string, AtlasUserEDTSettingsEntry>()); }
            set { _edtSettings = value; }
        }

        public AtlasUserEDTSettingsEntry SettingsGet(string configName, string connectionName, string name)
        {
            AtlasUserEDTSettingsEntry settings;
            // A missing key leaves settings null, so callers must handle a null result.
            EDTSettings.TryGetValue(EdtKey(configName, connectionName, name), out settings);
            return settings;
        }

        public static string EdtKey(string configName, string connectionName, string name)
        {
            // Example: ("Cfg", "Conn", "Sales") gives "Cfg.Conn.Sales".
            return configName + '.' + connectionName + '.' + name;
        }
    }
}
