/*
 * Look of a whole table: a background string and flags for showing a border and for interactivity,
 * both false on a new object.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class TableContentStyle
    {
        [DataMember]
        public string Background { get; set; }
        [DataMember]
        public bool IsShowBorder { get; set; }
        [DataMember]
        public bool IsInteractive { get; set; }
    }
}
