/*
 * A dashboard slot: the base class holds its content, and this class adds a pane id and a pane
 * title that is separate from the content's own Title.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class DashboardPane : ContentContainerBase
    {
        [DataMember]
        public string PaneId { get; set; }

        [DataMember]
        public string Title { get; set; }
    }
}
