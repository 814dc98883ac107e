/*
 * A service entry with an extra serialized BackendPort; it overrides CanUploadManualJoin to report
 * true.
 */
namespace CyriRen.Atlas6.Common.PCL.ServiceType
{
  [System.Runtime.Serialization.DataContract(Namespace = Constants.XML_NAMESPACE)]
  public class AxService : Service
  {
    [System.Runtime.Serialization.DataMember]
    public int BackendPort { get; set; }

    public override bool CanUploadManualJoin { get { return true; } }
  }
}
