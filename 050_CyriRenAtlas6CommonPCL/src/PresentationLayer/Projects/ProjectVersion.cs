/*
 * A stored snapshot: a complete Project, the time it was created and a description.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class ProjectVersion
    {
        [DataMember]
        public Project Project { get; set; }

        [DataMember]
        public DateTime CreatedDateTime { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
