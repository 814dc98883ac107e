/*
 * A free-form layout whose content sits in positioned diagram nodes. GetContents flattens those
 * nodes into their content objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class Canvas : LayoutBase
    {
        private IList<DiagramNode> _diagramNodes;

        [DataMember]
        public IList<DiagramNode> DiagramNodes
        {
            // The list is created on first read because the data contract serializer runs no
            // constructors or initializers. A deserialized canvas with no nodes therefore still
            // yields an empty list.
            get { return _diagramNodes ?? (_diagramNodes = new List<DiagramNode>()); }
            set { _diagramNodes = value; }
        }

        public override IList<ContentBase> GetContents()
        {
            // OfType drops nodes whose Content is null. For example, three nodes with one empty
            // give a two-item list.
            return DiagramNodes.Select(node => node.Content).OfType<ContentBase>().ToList();
        }
    }
}
