/*
 * Serializable pairing of a name with the saved query used by default for drill-down.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    [DataContract(Namespace = "")]
    public class AtlasUserEDTSettingsEntry
    {
        [DataMember]
        public string EDTName { get; set; }

        [DataMember]
        public AtlasSavedQuery DefaultDrillDownQuery { get; set; }
    }
}
