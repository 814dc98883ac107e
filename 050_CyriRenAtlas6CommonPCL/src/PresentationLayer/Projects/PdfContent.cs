/*
 * An embedded PDF with viewer settings: the document bytes, source file name, scale and selection
 * modes as strings, scroll offset, zoom, and flags for which viewer controls are on.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class PdfContent : ContentBase
    {
        [DataMember]
        public byte[] DocumentData { get; set; }
        [DataMember]
        public string SourceFileName { get; set; }
        [DataMember]
        public string ScaleMode { get; set; }
        [DataMember]
        public string SelectionMode { get; set; }
        [DataMember]
        public AtlasPoint ScrollOffset { get; set; }
        /// <summary>
        /// Zoom is a plain double with no range check; a new object starts at 0.
        /// </summary>
        [DataMember]
        public double Zoom { get; set; }
        [DataMember]
        public bool IsPageButtonsEnabled { get; set; }
        [DataMember]
        public bool IsFitModeEnabled { get; set; }
        [DataMember]
        public bool IsPageNumberEnabled { get; set; }
        [DataMember]
        public bool IsPrintEnabled { get; set; }
        [DataMember]
        public bool IsSelectionModeEnabled { get; set; }
        [DataMember]
        public bool IsZoomEnabled { get; set; }

        /// <summary>
        /// Empty, so the document bytes and all viewer settings survive a clear.
        /// </summary>
        public override void ClearData()
        {}
    }
}
