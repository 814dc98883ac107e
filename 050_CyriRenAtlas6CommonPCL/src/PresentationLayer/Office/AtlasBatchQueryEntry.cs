/*
 * Pairs a string Id with a BatchTask as one data contract. IsReference makes the serializer keep
 * object identity, so a task that is shared with other objects is written once and linked by id.
 */
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Office
{
    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class AtlasBatchQueryEntry
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public BatchTask BatchTask { get; set; }
    }
}
