/*
 * Serializable data contract for an inherited type: a numeric Id, a Name and a display Label, all
 * written by the serializer.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas.DBDesigner.MVM.Model
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class InheritedType
    {
        [DataMember] public int Id { get; set; }

        [DataMember] public string Name { get; set; }

        [DataMember] public Label Label { get; set; }
    }
}
