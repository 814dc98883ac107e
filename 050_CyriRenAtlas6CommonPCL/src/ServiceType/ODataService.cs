/*
 * A service entry for an OData endpoint, holding its URL, client id, authority and resource, plus
 * a batch size for uploads. It overrides CanManualJoin to report false.
 */
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.PCL.ServiceType
{
  [System.Runtime.Serialization.DataContract(Namespace = Constants.XML_NAMESPACE)]
  public class ODataService : Service
  {
    [System.Runtime.Serialization.DataMember]
    public string Url { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string ClientId { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string Authority { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string Resource { get; set; }
    /// <summary>
    /// UploadBatchSize is an int, so it is 0 when never set.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int UploadBatchSize { get; set; }

    public override bool CanManualJoin { get { return false; } }
  }
}
