/*
 * Serializable data contract for a named relationship, given as Start and End strings, its list of
 * field pairings and a label. It is serialized in an empty XML namespace and carried over by
 * LoadProjectProperties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas.DBDesigner.MVM.Model
{
    [Serializable]
    [DataContract(Namespace = "")]
    [KnownType(typeof(FieldRelationship))]
    public class EntityRelationship
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Start { get; set; }

        [DataMember]
        public string End { get; set; }

        [DataMember]
        public List<FieldRelationship> FieldRelationships { get; set; }

        [DataMember]
        public Label Label { get; set; }
    }
}
