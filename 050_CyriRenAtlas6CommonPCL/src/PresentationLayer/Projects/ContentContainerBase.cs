/*
 * Abstract holder of one ContentBase. The KnownType list names the seven content classes the
 * serializer may find in Content; a content type left off the list cannot be read or written
 * through this member.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    [KnownType(typeof(TableContent))]
    [KnownType(typeof(Pivot))]
    [KnownType(typeof(ChartContent))]
    [KnownType(typeof(TextContent))]
    [KnownType(typeof(ImageContent))]
    [KnownType(typeof(PdfContent))]
    [KnownType(typeof(RtfContent))]    
    public abstract class ContentContainerBase
    {
        [DataMember]
        public ContentBase Content { get; set; }
    }
}
