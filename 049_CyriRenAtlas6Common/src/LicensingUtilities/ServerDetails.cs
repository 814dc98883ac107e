/*
 * Serializable pair of host name and port. The port is kept as text, and IsValid only checks that
 * both values are non-empty, not that the port is a number.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.LicensingUtilities
{
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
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
            this.Name = name;
            this.Port = port;
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Port);
        }
    }
}
