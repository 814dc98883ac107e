/*
 * A canvas slot that holds one content object at a Position, with its own Width and Height. No
 * size or position range is checked.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class DiagramNode : ContentContainerBase
    {
        [DataMember]
        public AtlasPoint Position { get; set; }

        [DataMember]
        public double Height { get; set; }

        [DataMember]
        public double Width { get; set; }
    }
}
