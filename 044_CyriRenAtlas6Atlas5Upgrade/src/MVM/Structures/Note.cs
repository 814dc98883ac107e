/*
 * A serializable message tagged with a NoteType; the Info and Warning factories set both fields in
 * one call, and ToString renders both for log dumps.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures
{
    [DataContract(Namespace = "")]
    public class Note
    {
        [DataMember]
        public string Message { get; set; }

        public static Note Info(string msg) { return new Note { Type = NoteType.Information, Message = msg }; }

        public static Note Warning(string msg) { return new Note() { Type = NoteType.Warning, Message = msg }; }

        [DataMember]
        public NoteType Type { get; set; }

        public override string ToString()
        {
            return "Note: " + Type + " - " + Message;
        }
    }
}
