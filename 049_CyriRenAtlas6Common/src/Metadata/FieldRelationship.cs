namespace CyriRen.Atlas6.Common.Metadata
{
    using System.Runtime.Serialization;

    using CyriRen.Atlas6.Common.Exceptions;

    /// <summary>
    /// An in-memory metadata object defining a field relationship
    /// </summary>
    [DataContract(Name = "FieldRelationship", Namespace = "http://schemas.vendor.example/Atlas6")]
    public class FieldRelationship
    {
        /// <summary>
        /// Gets or sets the PK field
        /// </summary>
        [DataMember]
        public string PkField
        {
            // All three members start null. The constructor sets nothing, so callers must assign
            // every member they later read.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the FK field
        /// </summary>
        [DataMember]
        public string FkField
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the Value field
        /// </summary>
        [DataMember]
        public string Value
        {
            get;
            set;
        }
        /// <summary>
        /// Constructs the object.
        /// </summary>
        public FieldRelationship()
        {
        }
    }
}
