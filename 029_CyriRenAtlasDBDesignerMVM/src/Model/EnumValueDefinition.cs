/*
 * Data contract for one enum member: its name, label and integer value, in an empty XML namespace.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas.DBDesigner.MVM.Model
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class EnumValueDefinition
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Label Label { get; set; }

        [DataMember]
        public int EnumValue { get; set; }
    }
}
