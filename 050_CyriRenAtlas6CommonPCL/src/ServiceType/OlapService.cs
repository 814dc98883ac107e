/*
 * A service entry naming a backend database and a cube within it, both serialized as strings.
 */
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.PCL.ServiceType
{
  [System.Runtime.Serialization.DataContract(Namespace = Constants.XML_NAMESPACE)]
  public class OlapService : Service
  {
    [System.Runtime.Serialization.DataMember]
    public string BackendDatabaseName { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string BackendCubeName { get; set; }
  }
}
