/*
 * Carries the management service's settings as a data contract: listening port, authentication and
 * security switches, the mobile publish location and an inactivity timeout.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared
{
    [DataContract(Namespace = Constants.Namespace)]
    public class ManagementServiceConfig
    {
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public bool ClientSideAuthentication { get; set; }
        [DataMember]
        public bool DisableSecurity { get; set; }
        [DataMember]
        public string MobilePublishLocation { get; set; }
        [DataMember]
        public double InactivityTimeout { get; set; }
    }
}
