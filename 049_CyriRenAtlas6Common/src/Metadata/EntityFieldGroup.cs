namespace CyriRen.Atlas6.Common.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    using CyriRen.Atlas6.Common.Exceptions;

    /// <summary>
    /// An in-memory metadata group of entity fields (does not persist to database - is populated from XMLDocument structure)
    /// </summary>
    [DataContract(Name = "EntityFieldGroup", Namespace = "http://schemas.vendor.example/Atlas6")]
    public class EntityFieldGroup
    {
        /// <summary>
        /// Gets or sets the attributes collection
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Attributes
        {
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
        /// Gets or sets the field group's EntityFields
        /// </summary>
        public System.Collections.Generic.Dictionary<string, EntityField> Fields
        {
            get
            {
                return this._fields;
            }
            set
            {
                this._fields = value;
            }
        }

        /// <summary>
        /// Sorts the entity fields by the given attribute
        /// </summary>
        /// <param name="attributeName"></param>
        public void Sort(string attributeName)
        {
            // Copy the pairs first, because the dictionary is cleared and refilled below and the
            // copy is all that holds the entries in between.
            var sortable = new List<KeyValuePair<string, EntityField>>(this._fields);
            sortable.Sort((KeyValuePair<string, EntityField> first, KeyValuePair<string, EntityField> second) =>
            {
                // Every field must carry attributeName, or the lookup throws KeyNotFoundException.
                // Values compare as strings, so "10" sorts before "9". List.Sort is unstable, so
                // fields with equal values may swap.
                return first.Value.Attributes[attributeName].CompareTo(second.Value.Attributes[attributeName]);
            });

            this._fields.Clear();
            foreach (var entityField in sortable)
            {
                this._fields.Add(entityField.Key, entityField.Value);
            }
        }
        /// <summary>
        /// Constructs the object and primes the default values of its collections.
        /// </summary>
        public EntityFieldGroup()
        {
            // Both collections start empty so that Sort and lookups never meet null on a new
            // group. The setters can still assign null.
            _attributes = new Dictionary<string, string>();
            _fields = new Dictionary<string, EntityField>();
        }
        /// <summary>
        /// The attributes collection
        /// </summary>
        [DataMember]
        private Dictionary<string, string> _attributes;
        /// <summary>
        /// The collection of EntityFields in this group
        /// </summary>
        [DataMember]
        private Dictionary<string, EntityField> _fields;
    }
}
