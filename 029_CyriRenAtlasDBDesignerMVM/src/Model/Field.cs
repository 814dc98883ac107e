/*
 * Data contract for one entity field; only Name, Label, EnumType and InheritedType are marked
 * DataMember.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas.DBDesigner.MVM.Model
{
    [DataContract(Namespace = "")]
    public class Field
    {
        [DataMember] public string Name { get; set; }

        /// <summary>
        /// Type, MaxLength and IsPrimaryKey lack DataMember, so DataContractSerializer and
        /// Util.DeepClone leave them out.
        /// </summary>
        public string Type { get; set; }

        public int MaxLength { get; set; }

        public bool IsPrimaryKey { get; set; }

        [DataMember] public Label Label { get; set; }

        [DataMember] public string EnumType { get; set; }

        [DataMember] public string InheritedType { get; set; }
    }
}
