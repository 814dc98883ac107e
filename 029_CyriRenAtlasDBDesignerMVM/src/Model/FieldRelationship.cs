/*
 * Data contract holding a PkField and an FkField name plus a Value, all plain strings, in an empty
 * XML namespace.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas.DBDesigner.MVM.Model
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class FieldRelationship
    {
        [DataMember]
        public string PkField { get; set; }

        [DataMember]
        public string FkField { get; set; }

        [DataMember]
        public String Value { get; set; }
    }
}
