/*
 * Three note severities, serialized as a data contract with an empty XML namespace.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures
{
    [DataContract(Namespace = "")]
    public enum NoteType
    {
        [EnumMember]
        Information,
        [EnumMember]
        Warning,
        [EnumMember]
        Error
    }
}
