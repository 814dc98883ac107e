using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.LicensingUtilities
{
    /// <summary>
    /// One Atlas server in the licensing server's list: host name and port.
    /// </summary>
    [DataContract]
    public class ServerDetails
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Port { get; set; }

        public ServerDetails()
        {
        }

        public ServerDetails(string name, string port)
        {
            Name = name;
            Port = port;
        }
    }
}
