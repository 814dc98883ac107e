/*
 * Carries a ProjectDetails and its Project together as one serializable record. IsReference lets
 * the serializer write shared objects once and link repeats by id.
 */
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Office
{
    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class AtlasProjectEntry
    {
        [DataMember]
        public ProjectDetails Details { get; set; }
        
        [DataMember]
        public Project Project { get; set; }
    }
}
