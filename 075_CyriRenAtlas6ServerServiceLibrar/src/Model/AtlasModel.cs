/*
 * Data contracts that describe entities, their fields and relationships, and enums, serialized
 * under the Atlas6 namespace. Only members marked DataMember travel, so Field's Type, MaxLength
 * and IsPrimaryKey come back as null, 0 and false after a round trip. EntityDefinition is marked
 * IsReference, so an EntityDefinition reached more than once in a graph is written once and then
 * referenced. The ToString overrides render "Name: LabelValue".
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model
{
    /// <summary>
    /// Atlas implementation for Documentation
    /// </summary>
    [DataContract(Namespace="http://www.cyriren.com.au/Atlas6", IsReference=true)]
    [KnownType(typeof(Field))]
    [KnownType(typeof(EntityRelationship))]
    public class EntityDefinition
	{
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<Field> Fields { get; set; }

        [DataMember]
        public Label Label { get; set; }

        [DataMember]
        public List<EntityRelationship> EntityRelationships { get; set; }

        /// <summary>
        /// Serialized separately from Fields; Field has no IsReference, so a Field in both lists is
        /// written twice.
        /// </summary>
        [DataMember]
        public List<Field> DefaultReportFields { get; set; }

        public override string ToString()
        {
            // A null Label formats as empty, so Name "Customer" with no label gives "Customer: ".
            return string.Format("{0}: {1}", this.Name, this.Label == null ? null : this.Label.LabelValue);
        }
	}
	
    /// <summary>
    /// Atlas implementation for Documentation
    /// </summary>
    [DataContract(Namespace="http://www.cyriren.com.au/Atlas6")]
    [KnownType(typeof(EnumValueDefinition))]
    public class EnumDefinition
	{
        /// <summary>
        /// Serialized alongside Name, unlike EnumValueDefinition, which carries a numeric EnumValue
        /// instead of an Id.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Label Label { get; set; }

        [DataMember]
        public List<EnumValueDefinition> EnumValues { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.Name, this.Label == null ? null : this.Label.LabelValue);
        }
	}
	
    /// <summary>
    /// Atlas implementation for Documentation
    /// </summary>
    [DataContract(Namespace="http://www.cyriren.com.au/Atlas6")]
    public class EnumValueDefinition
	{
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Label Label { get; set; }

        [DataMember]
        public int EnumValue { get; set; }
	}

    /// <summary>
    /// Atlas implementation for Documentation
    /// </summary>
    [DataContract(Namespace="http://www.cyriren.com.au/Atlas6")]
    [KnownType(typeof(FieldRelationship))]
    public class EntityRelationship
	{
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Held as plain strings rather than EntityDefinition references, so a relationship
        /// serializes without pulling in whole entities.
        /// </summary>
        [DataMember]
        public string Start { get; set; }

        [DataMember]
        public string End { get; set; }

        [DataMember]
        public List<FieldRelationship> FieldRelationships { get; set; }

        [DataMember]
        public Label Label { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.Name, this.Label == null ? null : this.Label.LabelValue);
        }
	}
	
    /// <summary>
    /// Atlas implementation for Documentation
    /// </summary>
    [DataContract(Namespace="http://www.cyriren.com.au/Atlas6")]
    public class FieldRelationship
	{
        /// <summary>
        /// Each pair links a primary-key field name to a foreign-key field name, both held as
        /// strings.
        /// </summary>
        [DataMember]
        public string PkField { get; set; }
		
        [DataMember]
        public string FkField { get; set; }
		
        [DataMember]
        public string Value { get; set; }
	}
	
    /// <summary>
    /// Atlas implementation for Documentation
    /// </summary>
    [DataContract(Namespace="http://www.cyriren.com.au/Atlas6")]
    public class Field
	{
        [DataMember]
        public string Name { get; set; }
		
        /// <summary>
        /// Not a DataMember, so it is dropped when serialized.
        /// </summary>
        public string Type { get; set; }
		
        public int MaxLength { get; set; }
		
        public bool IsPrimaryKey { get; set; }
		
        [DataMember]
        public Label Label { get; set; }

        [DataMember]
        public string EnumType { get; set; }

        [DataMember]
        public string InheritedType { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.Name, this.Label == null ? null : this.Label.LabelValue);
        }
	}
}
