/*
 * Image content that carries its own bytes, with stretch, alignment and source file name held as
 * strings.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class ImageContent : ContentBase
    {
        [DataMember]
        public byte[] ImageData { get; set; }
        [DataMember]
        public string Stretch { get; set; }
        [DataMember]
        public string SourceFileName { get; set; }
        [DataMember]
        public string HorizontalAlignment { get; set; }
        [DataMember]
        public string VerticalAlignment { get; set; }

        /// <summary>
        /// Empty, so the embedded image, file name and alignment all survive a clear, unlike table
        /// or text content.
        /// </summary>
        public override void ClearData()
        {}
    }
}
