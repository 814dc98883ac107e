/*
 * Pairs a query id with its ClientQuery, and only the Id is serialized.
 */
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    [DataContract(Namespace = "")]
    public class QueryEntry
    {
        public QueryEntry(string id)
        {
            Id = id;
        }

        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// This has no DataMember, so it is null after deserialization.
        /// </summary>
        public ClientQuery Query { get; set; }
    }
}
