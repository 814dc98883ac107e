/*
 * Rich-text content whose text is kept in the Content string, with border, interactivity,
 * background and last-opened-file settings.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class RtfContent : ContentBase
    {
        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public bool IsShowBorder { get; set; }

        [DataMember]
        public bool IsInteractive { get; set; }
        
        [DataMember]
        public string LastOpenedFile { get; set; }

        [DataMember]
        public string Background { get; set; }

        /// <summary>
        /// Empty, so the rich text is kept, unlike TextContent, which clears its Text.
        /// </summary>
        public override void ClearData()
        {}
    }
}
