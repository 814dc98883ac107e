using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.AxType
{
    /// <summary>
    /// One field pair of an AX table relation: the parent (Pk) field, the child (Fk) field, or a
    /// fixed value in place of one of them.
    /// </summary>
    [Serializable, DataContract]
    public class FieldRelationship
    {
        [DataMember]
        public string PkField { get; set; }

        [DataMember]
        public string FkField { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
