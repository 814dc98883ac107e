/*
 * Log entry for one upgraded or ignored item: name, type, an optional error, and notes added
 * through AddInfo or AddWarning.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures
{
    [DataContract(Namespace = "")]
    public class UpgradedQueryLog
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Type { get; set; }
 
        [DataMember]
        public string Error { get; set; }
 
        [DataMember]
        public List<Note> Notes
        {
            get { return _notes; }
        }
 
        public override string ToString()
        {
            // Each note is rendered by Note.ToString and separated by CRLF; the joined text
            // follows the error, or the type, with no line break before the first note.
            var dump = string.Join("\r\n", Notes);
            return string.Format("{0} ({1}){2}{3}", Name, Type, string.IsNullOrEmpty(Error) ? "" : "\r\nError: " + Error, dump);
        }

        public void AddInfo(string message)
        {
            Notes.Add(Note.Info(message));
        }
        public void AddWarning(string message)
        {
            Notes.Add(Note.Warning(message));
        }
 
        private readonly List<Note> _notes = new List<Note>();
    }
}
