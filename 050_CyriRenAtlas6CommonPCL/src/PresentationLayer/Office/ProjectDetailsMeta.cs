/*
 * Plain counterpart of ProjectDetails with contract name Details and a different XML namespace. It
 * does no validation; GetDetails turns it into a ProjectDetails.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Office
{
    [DataContract(IsReference = false, Name = "Details", Namespace = "http://www.atlasreports.example/Atlas6")]
    public class ProjectDetailsMeta
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public bool? IsFormulaDrillDown { get; set; }

        /// <summary>
        /// Assigning Id runs the ProjectDetails setter, which throws NullReferenceException when Id
        /// is null or empty. A null flag reads as true afterwards.
        /// </summary>
        public ProjectDetails GetDetails()
        {
            return new ProjectDetails { Id = Id, IsFormulaDrillDown = IsFormulaDrillDown };   
        }
    }
}
