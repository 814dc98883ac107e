/*
 * Describes a relation through an attribute map, a dynamic flag and a list of field relationships,
 * all serialized by data contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.AxType
{
    [Serializable, DataContract]
    public class AxRelation
    {
        [DataMember] private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        public Dictionary<string, string> Attributes { get { return _attributes; } set { _attributes = value; } }
        
        private bool dynamicRelation;
        /// <summary>
        /// The data-contract attribute sits on the properties here, not on the backing fields as in
        /// the other types, so serialization goes through the getters and setters.
        /// </summary>
        [ DataMember ]
        public bool DynamicRelation
        {
          get { return this.dynamicRelation; }
          set { this.dynamicRelation = value; }
        }
        
        /// <summary>
        /// Nothing initializes this list, so FieldRelationships is null until a list is assigned,
        /// and callers must assign one before adding to it.
        /// </summary>
        private List<FieldRelationship> fieldRelationships;
        [ DataMember ]
        public List<CyriRen.Atlas40.AtlasCommon.AxType.FieldRelationship> FieldRelationships
        {
		  get { return this.fieldRelationships; }
		  set { this.fieldRelationships = value; }
        }
	}
}
