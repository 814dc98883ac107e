/*
 * Serializable presentation that holds a start time, an end time and a status string, marked
 * IsReference so shared instances keep one identity.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class CachePresentation : IPresentation
    {
        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public string Status { get; set; }
    }
}
