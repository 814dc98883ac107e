/*
 * Writes text and exception details to the Windows event log, registering the event source under
 * the "CyriRen - Atlas" log the first time that source is used. The shorter Write overloads fill
 * in Information as the entry type and "Atlas" as the source, then pass on to the fuller
 * overloads, which check the source before every entry.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;

namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Writes messages and errors to the Windows event log under the "CyriRen - Atlas" log.
    /// </summary>
    [DataContract]
    public class AtlasEventLog
    {
        [DataMember]
        static readonly string _source = "Atlas";
        [DataMember]
        static readonly string LOG = "CyriRen - Atlas";

        public const string ATLAS_SERVER_LICENSING_APP = "Atlas Server Licensing App";

        #region Write Logs

        public static void Write(string message)
        {
            Write(message, EventLogEntryType.Information);
        }

        public static void Write(string message, EventLogEntryType type)
        {
            Write(message, type, _source);
        }

        public static void Write(string message, EventLogEntryType type, string source)
        {
            // The source is registered only when missing, so a source that already exists keeps
            // the log it was first registered with.
            if (!EventLog.SourceExists(source)) EventLog.CreateEventSource(source, LOG);
            EventLog.WriteEntry(source, message, type);
        }

        public static void Write(Exception ex)
        {
            Write(ex, _source);
        }

        public static void Write(Exception ex, string source)
        {
            if (!EventLog.SourceExists(source)) EventLog.CreateEventSource(source, LOG);
            // The entry joins ex.ToString(), ex.Message and ex.StackTrace with "\n\r" and is
            // always written with the Error type.
            EventLog.WriteEntry(source, string.Format("{0}\n\r{1}\n\r{2}", ex, ex.Message, ex.StackTrace), EventLogEntryType.Error);
        }

        public static void Write(string message, Exception ex)
        {
            if (!EventLog.SourceExists(_source)) EventLog.CreateEventSource(_source, LOG);
            // Same layout as Write(Exception, string), but the caller's message fills the first
            // slot in place of ex.ToString(), and the source is always "Atlas".
            EventLog.WriteEntry(_source, string.Format("{0}\n\r{1}\n\r{2}", message, ex.Message, ex.StackTrace), EventLogEntryType.Error);
        }

        #endregion Write Logs
    }
}
