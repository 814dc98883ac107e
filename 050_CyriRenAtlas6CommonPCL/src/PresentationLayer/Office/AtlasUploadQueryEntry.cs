/*
 * Pairs a QueryDetails with an UploadQuery in one data contract that preserves references, so an
 * object reached twice is written once and linked by id.
 */
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Office
{
    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class AtlasUploadQueryEntry
    {
        [DataMember]
        public QueryDetails QueryDetails { get; set; }

        [DataMember]
        public UploadQuery UploadQuery { get; set; }
    }
}
