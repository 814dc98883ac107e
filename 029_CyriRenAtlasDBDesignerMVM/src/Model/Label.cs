/*
 * Data contract pairing a label's identifier with its display value; both members are serialized.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas.DBDesigner.MVM.Model
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class Label
    {
        [DataMember] public string LabelId { get; set; }

        [DataMember] public string LabelValue { get; set; }
    }
}
