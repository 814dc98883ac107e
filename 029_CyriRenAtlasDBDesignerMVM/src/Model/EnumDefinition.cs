/*
 * Data contract for an enum definition with a numeric Id, a name, a label and its
 * EnumValueDefinition entries, serialized in an empty XML namespace.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas.DBDesigner.MVM.Model
{
    [Serializable]
    [DataContract(Namespace = "")]
    [KnownType(typeof(EnumValueDefinition))]
    public class EnumDefinition
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Label Label { get; set; }

        [DataMember]
        public List<EnumValueDefinition> EnumValues { get; set; }
    }
}
