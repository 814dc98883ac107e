/*
 * Bundles a QueryDetails with a ClientQuery in one data contract that preserves references, so an
 * instance that appears more than once is written once and linked by id.
 */
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Office
{
    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class AtlasQueryEntry
    {
        [DataMember]
        public QueryDetails QueryDetails { get; set; }

        [DataMember]
        public ClientQuery Query { get; set; }
    }
}
