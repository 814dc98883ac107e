/*
 * Records the outcome of upgrading one source file to a target file: item and formula logs split
 * into upgraded and ignored, drill-down project titles, exceptions and notes. Each list is created
 * with the object and exposed without a setter, so callers fill it through Add on the getter or
 * through the AddException, AddInfo and AddWarning helpers. Every list except the drill-down
 * titles is a data member and goes into the serialized log.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures
{
    [DataContract(Namespace = "")]
    public class UpgradedFileLog
    {
        [DataMember]
        public string SourceFile { get; set; }

        [DataMember]
        public string TargetFile { get; set; }

        [DataMember]
        public List<UpgradedQueryLog> UpgradedFormulas
        {
            get { return _upgradedFormulas; }
        }

        [DataMember]
        public List<UpgradedQueryLog> IgnoredFormulas
        {
            get { return _ignoredFormulas; }
        }

        [DataMember]
        public List<UpgradedQueryLog> UpgradedItems
        {
            get { return _upgradedItems; }
        }

        [DataMember]
        public List<UpgradedQueryLog> IgnoredItems
        {
            get { return _ignoredItems; }
        }

        /// <summary>
        /// Track the formula reference to other projects.
        /// </summary>
        public List<string> FormulaDrillDownProjectTitles { get { return _formulaDrillDownProjectTitles; } }

        [DataMember]
        public List<ExceptionLog> Exceptions
        {
            get { return _exceptions; }
        }

        [DataMember]
        public List<Note> Notes
        {
            get { return _notes; }
        }

        /// <summary>
        /// Wraps the exception in an ExceptionLog, which reads its members at once, so a null
        /// argument throws there.
        /// </summary>
        public void AddException(Exception e) { Exceptions.Add(new ExceptionLog(e)); }

        public void AddInfo(string msg) { Notes.Add(Note.Info(msg)); }

        public void AddWarning(string msg) { Notes.Add(Note.Warning(msg)); }

        /// <summary>
        /// Readonly fields keep each list reference fixed for the object's life, so references
        /// handed out by the getters stay valid.
        /// </summary>
        private readonly List<UpgradedQueryLog> _upgradedItems = new List<UpgradedQueryLog>();
        private readonly List<UpgradedQueryLog> _ignoredItems = new List<UpgradedQueryLog>();

        private readonly List<UpgradedQueryLog> _upgradedFormulas = new List<UpgradedQueryLog>();
        private readonly List<UpgradedQueryLog> _ignoredFormulas = new List<UpgradedQueryLog>();
        private readonly List<string> _formulaDrillDownProjectTitles = new List<string>();
        private readonly List<ExceptionLog> _exceptions = new List<ExceptionLog>();
        private readonly List<Note> _notes = new List<Note>();
    }
}
