namespace CyriRen.Atlas6.Common.Metadata
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    using CyriRen.Atlas6.Common.Exceptions;

    /// <summary>
    /// An in-memory metadata object of entity relations used for option list lookup and 1:1 entity fetching
    /// (does not persist to database - is populated from XMLDocument structure)
    /// </summary>
    [DataContract(Name = "EntityRelation", Namespace = "http://schemas.vendor.example/Atlas6")]
    public class EntityRelation
    {
        /// <summary>
        /// The attributes collection
        /// </summary>
        [DataMember]
        private Dictionary<string, string> _attributes = new Dictionary<string, string>();

        /// <summary>
        /// Gets or sets the attributes collection
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Attributes
        {
            // The inline initialiser runs only for objects built with new. A data-contract
            // deserialised instance holds whatever the payload carried, because the serializer
            // runs no constructor or field initialiser.
            get
            {
                return this._attributes;
            }
            set
            {
                this._attributes = value;
            }
        }
        /// <summary>
        /// Gets or sets whether this relation is dynamically populated (as opposed to physically defined in the Xml document)
        /// </summary>
        [DataMember]
        public bool DynamicRelation
        {
            // Defaults to false, which marks a relation defined in the document.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the relation's field relationships
        /// </summary>
        [DataMember]
        public List<FieldRelationship> FieldRelationships
        {
            // Never initialised here, so it stays null until a caller assigns a list.
            get;
            set;
        }
        /// <summary>
        /// Constructs the object.
        /// </summary>
        public EntityRelation()
        {
        }
    }
}
