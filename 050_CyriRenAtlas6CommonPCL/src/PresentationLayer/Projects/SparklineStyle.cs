/*
 * Sparkline look for a table column: chart type, main color, optional highlighting of the last and
 * negative points each with its own color, and axis visibility. Colors are plain strings that are
 * not parsed here, and each color is stored whether or not its flag is on.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class SparklineStyle
    {
        [DataMember]
        public SparkLineType Type { get; set; }

        [DataMember]
        public string Color { get; set; }

        [DataMember]
        public bool LastPoint { get; set; }

        [DataMember]
        public string LastColor { get; set; }

        [DataMember]
        public bool NegativePoint { get; set; }

        [DataMember]
        public string NegativeColor { get; set; }

        [DataMember]
        public bool ShowAxis { get; set; }
    
    }
}
