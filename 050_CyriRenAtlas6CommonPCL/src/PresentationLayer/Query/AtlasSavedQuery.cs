/*
 * Data-contract record that names a saved query by its location, name and directory, with no
 * behaviour of its own.
 */
using System.Runtime.Serialization;
namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class AtlasSavedQuery
    {
        [DataMember]
        public SavedQueryLocation Location { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Directory { get; set; }
    }
}
