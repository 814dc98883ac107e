/*
 * Describes one server and the services it hosts. It is serialized with IsReference = true, so an
 * object referenced more than once keeps a single identity. NextPort and PortInUse scan Services
 * to hand out ports, and both throw if Services is null.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.PCL
{
  [System.Runtime.Serialization.DataContract(Namespace = Constants.XML_NAMESPACE, IsReference = true)]
  public class Server
  {
    /// <summary>
    /// AtlasPath has no DataMember, so it is not serialized and is null after deserialization.
    /// </summary>
    private string _atlasPath;

    [System.Runtime.Serialization.DataMember]
    public string ServerName { get; set; }

    [System.Runtime.Serialization.DataMember]
    public List<Service> Services { get; set; }

    public string AtlasPath
    {
      get { return _atlasPath; }
      set { _atlasPath = value; }
    }

    public int NextPort
    {
      get
      {
        // An empty list gives 9606. Otherwise the result is one above the highest port in use:
        // ports 9606 and 9610 give 9611, so gaps are not filled.
        return (Services.Count.Equals(0) ? 9606 : Services.Max(s => s.Port) + 1);
      }
    }

    public bool PortInUse(int port)
    {
      // True when at least one service uses the port.
      return (!Services.Count(s => s.Port.Equals(port)).Equals(0));
    }
  }
}
