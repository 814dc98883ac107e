/*
 * Holds display text for a presentation element: instructions, plus an external link and its
 * label, each serialized as a data contract member.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class MetaData
    {
        [DataMember]
        public string Instructions { get; set; }

        [DataMember]
        public string ExternalLink { get; set; }

        [DataMember]
        public string ExternalLinkLabel { get; set; }
    }
}
