/*
 * Presents the upgrade log of one source/target file pair to the view. It owns a single
 * UpgradedFileLog and forwards its paths, the four entry lists, notes and exceptions straight to
 * it, so edits through either side are seen by both. Summaries such as QueryTypes, HasErrors and
 * QueryNotes are recomputed on every read. The commands run their work through SafeAction.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM
{
    /// <summary>
    /// Log for one file only
    /// </summary>
    public class DocumentLogViewModel : ViewModelBase
    {
        public int Index { get; set; }

        public string SourceFile { get { return Log.SourceFile; } set { Log.SourceFile = value; } }
        public string TargetFile { get { return Log.TargetFile; } set { Log.TargetFile = value; } }
        public string SourceName { get { return System.IO.Path.GetFileName(SourceFile); } }
        public string TargetName { get { return System.IO.Path.GetFileName(TargetFile); } }

        /// <summary>
        /// These return the log's own lists, not copies, so adding to them (as Sample's collection
        /// initializer does) changes the log.
        /// </summary>
        public List<UpgradedQueryLog> UpgradedFormulas { get { return Log.UpgradedFormulas; } }
        public List<UpgradedQueryLog> IgnoredFormulas { get { return Log.IgnoredFormulas; } }
        public List<UpgradedQueryLog> UpgradedItems { get { return Log.UpgradedItems; } }
        public List<UpgradedQueryLog> IgnoredItems { get { return Log.IgnoredItems; } }

        public override string ToString()
        {
            // Writes four sections (upgraded items, ignored items, upgraded formulas, ignored
            // formulas). Each is a count line followed, when not empty, by 1-based numbered
            // entries, so two upgraded items give "Upgraded: 2", "  1 - …", "  2 - …".
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Source: {SourceFile}");
            sb.AppendLine($"Target: {TargetFile}");
            sb.AppendLine($"Upgraded: {UpgradedItems.Count}");
            if (UpgradedItems.Any())
            {
                sb.AppendLine(String.Join("\r\n", UpgradedItems.Select((item, i) => $"  {(i + 1)} - {item}")));
            }
            sb.AppendLine($"Ignored: {IgnoredItems.Count}");
            if (IgnoredItems.Any())
            {
                sb.AppendLine(String.Join("\r\n", IgnoredItems.Select((item, i) => $"  {(i + 1)} - {item}")));
            }
            sb.AppendLine($"Upgraded Formulas: {UpgradedFormulas.Count}");
            if (UpgradedFormulas.Any())
            {
                sb.AppendLine(String.Join("\r\n", UpgradedFormulas.Select((item, i) => $"  {(i + 1)} - {item}")));
            }
            sb.AppendLine($"Ignored Formulas: {IgnoredFormulas.Count}");
            if (IgnoredFormulas.Any())
            {
                sb.AppendLine(String.Join("\r\n", IgnoredFormulas.Select((item, i) => $"  {(i + 1)} - {item}")));
            }

            // Each note becomes "Type: Message". The block is skipped only when Notes is empty,
            // because a note line always contains ": ".
            var notes = String.Join("\r\n", Notes.Select(n => n.Type + ": " + n.Message));
            if (!String.IsNullOrEmpty(notes))
            {
                sb.AppendLine(notes);
            }

            // Exceptions are separated by a "=====" line and omitted when there are none.
            var exceps = String.Join("\r\n=====\r\n", Exceptions.Select(e => e.ToString()));
            if (!String.IsNullOrEmpty(exceps))
            {
                sb.AppendLine(exceps);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Dynamic calculation to get summary of each type processed
        /// </summary>
        public List<string> QueryTypes
        {
            get
            {
                // Counts every logged entry by Type across all four lists, so a "Lookup" upgraded
                // twice and ignored once shows as "Lookup (3)". Groups keep the order in which
                // each type first appears.
                return (from t in (UpgradedItems.Concat(IgnoredItems)).Concat(UpgradedFormulas).Concat(IgnoredFormulas)
                        select t.Type).GroupBy(t => t).Select(g => $"{g.Key} ({g.Count()})").ToList();
            }
        }

        /// <summary>
        /// Dynamic calculation whether the log for the given file has errors
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // Any exception, file-level error note or per-item error note marks the file as
                // failed. QueryNotes is only built when the first two checks find nothing.
                if (!Exceptions.Any())
                {
                    if (!Notes.Any(s => s.Type == NoteType.Error))
                    {
                        return QueryNotes.Any(n => n.Type == NoteType.Error);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Dynamic calculation whether the log for the given file has warnings
        /// </summary>
        public bool HasWarnings
        {
            get
            {
                // Unlike HasErrors, exceptions are not considered here; only file-level and
                // per-item warning notes count.
                if (!Notes.Any(s => s.Type == NoteType.Warning))
                {
                    return QueryNotes.Any(s => s.Type == NoteType.Warning);
                }
                return true;
            }
        }

        public List<ExceptionLog> Exceptions { get { return Log.Exceptions; } }

        public List<Note> Notes { get { return Log.Notes; } }
        
        public List<Note> QueryNotes
        {
            get
            {
                // Flattens the notes attached to every entry of the four lists into a new list on
                // each read, so changing the result does not change the log.
                return (from item in UpgradedFormulas.Concat(UpgradedItems).Concat(IgnoredFormulas).Concat(IgnoredItems)
                        from note in item.Notes
                        select note).ToList();
            }
        }
        
        /// <summary>
        /// A file whose entries were all ignored counts as not upgraded.
        /// </summary>
        public bool IsUpgraded { get { return UpgradedFormulas.Any() || UpgradedItems.Any(); } }

        bool _isVisible = true;
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                // MVVM Light's Set stores the value and raises PropertyChanged only when it
                // differs from the current one.
                Set(() => IsVisible, ref _isVisible, value);
            }
        }

        readonly UpgradedFileLog _log = new UpgradedFileLog();
        public UpgradedFileLog Log { get { return _log; } }

        public static DocumentLogViewModel Sample
        {
            get
            {
                return new DocumentLogViewModel
                {
                    SourceFile = @"c:\test\sourcefile.xlsx",
                    TargetFile = @"c:\test\targetfile.xlsx",
                    UpgradedItems =
                    {
                        new UpgradedQueryLog { Type = "Lookup", Name = "Lookup" }
                    }
                };
            }
        }

        /// <summary>
        /// Catches any exception from a command action and shows its full text in a message box
        /// instead of letting it escape the command.
        /// </summary>
        private void SafeAction(System.Action act)
        {
            try
            {
                act();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show($"Unexpected exception: {ex}");
            }
        }

        #region COMMANDS
        /// <summary>
        /// Each command getter builds a new RelayCommand on every read. The string parameter is the
        /// path to open, copy or reveal, and ShowInExplorer ignores a null path.
        /// </summary>
        public RelayCommand<string> OpenFileCommand { get { return new RelayCommand<string>(str => SafeAction(() => System.Diagnostics.Process.Start(str))); } }
        public RelayCommand<string> CopyPathCommand { get { return new RelayCommand<string>(str => SafeAction(() => Clipboard.SetText(str))); } }
        public RelayCommand<string> ShowInExplorerCommand { get { return new RelayCommand<string>(str => SafeAction(() => 
                    { if (str != null) { System.Diagnostics.Process.Start("explorer", "/select," + str); } })); } }

        public RelayCommand CopyExceptionsCommand { get { return new RelayCommand(()=> SafeAction(
            () => Clipboard.SetText(String.Join("\r\n===\r\n", Exceptions.Select(e => $"{e.Message}\r\n{e.ExceptionType}\r\n{e.StackTrace}"))))); } }
        
        /// <summary>
        /// The XmlWriter is disposed before the stream is rewound to 0, so everything it wrote is
        /// flushed into the MemoryStream before the reader copies it out as text.
        /// </summary>
        public RelayCommand CopyLogCommand { get { return new RelayCommand(() => SafeAction(
            () => { using (var ms = new System.IO.MemoryStream())
                    { using (var writer = System.Xml.XmlWriter.Create(ms, new System.Xml.XmlWriterSettings { Indent = true }))
                        { SerializeLog(writer); } ms.Position = 0;
                        using (var sw = new System.IO.StreamReader(ms))
                        { Clipboard.SetText(sw.ReadToEnd()); } } })); } }

        public void SerializeLog(System.Xml.XmlWriter writer)
        {
            // UpgradedFormulaLog is passed as a known type so the serializer accepts objects of
            // that type when it meets them in the log.
            var serialzer = new System.Runtime.Serialization.DataContractSerializer(
                typeof(UpgradedFileLog), new List<System.Type> { typeof(UpgradedFormulaLog) });
            serialzer.WriteObject(writer, Log);
        }


        #endregion
    }
}
