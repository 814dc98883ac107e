/*
 * A service entry naming a backend database and an Atlas project, both serialized as plain
 * strings.
 */
namespace CyriRen.Atlas6.Common.PCL.ServiceType
{
  [System.Runtime.Serialization.DataContract(Namespace = Constants.XML_NAMESPACE)]
  public class DbService : Service
  {
    [System.Runtime.Serialization.DataMember]
    public string BackendDatabaseName { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string AtlasProjectName { get; set; }
  }
}
