/*
 * Font and text appearance: foreground, size, bold, italic, underline, alignment, font family,
 * vertical alignment and wrapping. Colors, alignments and family are plain strings. A new style
 * has FontSize 0 and every flag false, and nothing here checks ranges or parses the strings.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class TextStyle
    {
        [DataMember]
        public string Foreground { get; set; }

        [DataMember]
        public double FontSize { get; set; }

        [DataMember]
        public bool IsBold { get; set; }

        [DataMember]
        public bool IsItalic { get; set; }

        [DataMember]
        public bool IsUnderline { get; set; }

        [DataMember]
        public string TextAlignment { get; set; }

        [DataMember]
        public string FontFamily { get; set; }

        [DataMember]
        public string VerticalAlignment { get; set; }

        [DataMember]
        public bool IsWrapText { get; set; }
    }
}
