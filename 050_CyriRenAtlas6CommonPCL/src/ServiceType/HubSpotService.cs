/*
 * A service entry holding access values for the HubSpotService type and its refresh settings: a
 * daily refresh time kept as text, the last refresh time and duration, an incremental period and a
 * force flag. The nullable members stay null until a value is assigned, and every member,
 * including ApiKey, is serialized.
 */
using System;
using System.Runtime.CompilerServices;

namespace CyriRen.Atlas6.Common.PCL.ServiceType
{
  [System.Runtime.Serialization.DataContract(Namespace = Constants.XML_NAMESPACE)]
  public class HubSpotService : Service
  {
    [System.Runtime.Serialization.DataMember]
    public string ApiKey { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string PortalId { get; set; }
    [System.Runtime.Serialization.DataMember]
    public string DailyRefreshTime { get; set; }
    [System.Runtime.Serialization.DataMember]
    public DateTime? LastRefreshTime { get; set; }
    [System.Runtime.Serialization.DataMember]
    public int? LastRefreshDuration { get; set; }
    [System.Runtime.Serialization.DataMember]
    public int? IncrementalRefreshPeriod { get; set; }
    [System.Runtime.Serialization.DataMember]
    public bool ForceDataRefresh { get; set; }
  }
}
