/*
 * A service entry holding the organization and discovery URIs, both serialized as data members.
 */
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common.PCL.ServiceType
{
  [System.Runtime.Serialization.DataContract(Namespace = Constants.XML_NAMESPACE)]
  public class CrmService : Service
  {
    [System.Runtime.Serialization.DataMember]
    public string OrganizationUri { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string DiscoveryUri { get; set; }
  }
}
