/*
 * Look of one column: a text style, a background, a width held as a string, and a sparkline style;
 * any of these may be null.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class TableColumnStyle
    {
        [DataMember]
        public TextStyle TextStyle { get; set; }

        [DataMember]
        public string Background { get; set; }

        [DataMember]
        public string Width { get; set; }

        [DataMember]
        public SparklineStyle SparklineStyle { get; set; }
    }
}
