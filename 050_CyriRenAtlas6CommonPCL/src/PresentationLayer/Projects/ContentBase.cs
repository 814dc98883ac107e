/*
 * Abstract root of every content kind: a serialized Title plus ClearData, which each subclass
 * implements to drop its own data.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public abstract class ContentBase
    {
        [DataMember]
        public string Title { get; set; }

        public abstract void ClearData();
    }
}
