/*
 * A service entry for mobile clients that adds a secure flag, its own port number and a
 * certificate name, all serialized.
 */
namespace CyriRen.Atlas6.Common.PCL.ServiceType
{
  [System.Runtime.Serialization.DataContract(Namespace = Constants.XML_NAMESPACE)]
  public class MobileService : Service
  {
    [System.Runtime.Serialization.DataMember]
    public bool IsSecure { get; set; }
    [System.Runtime.Serialization.DataMember]
    public int MobileServicePort { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string CertificateName { get; set; }
  }
}
