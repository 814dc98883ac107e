using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    /// <summary>
    /// Just to create a relation between current and next DataSource
    /// </summary>
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class FieldRelation : Field
    {
        /// <summary>
        /// Carries no value; it only names the field used to relate one data source to the next.
        /// </summary>
        public FieldRelation(DataSource dataSource, string name) : base(null, dataSource, name)
        {
        }
    }
}
