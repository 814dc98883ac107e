/*
 * Holds the timing, messages and error state shared by workbook and query logs. The KnownType
 * attributes let the serializer write those subclasses wherever this base type is declared. Start
 * and Stop stamp local times and Duration subtracts them, so Stop must follow Start for a positive
 * result.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(WorkbookLog))]
    [KnownType(typeof(QueryLog))]
    public class LogEntryBase
    {
        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public System.Collections.Generic.List<string> Messages { get; set; } = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Indicates whether exception has occurred while executing this log
        /// </summary>
        [DataMember]
        public ErrorLog Error { get; set; }

        [DataMember]
        public bool IsError { get; set; }

        public TimeSpan Duration => EndTime - StartTime;

        public void Start()
        {
            StartTime = DateTime.Now;
        }

        public void Stop()
        {
            EndTime = DateTime.Now;
        }

        public void StartStop()
        {
            // Stamping both times back to back gives a near-zero Duration, for an entry that does
            // no timed work.
            Start();
            Stop();
        }

        public void AddException(Exception exception)
        {
            // A second call replaces Error with the newer exception but appends another message,
            // so Messages keeps every failure.
            IsError = true;
            Error = new ErrorLog(exception);
            Messages.Add(exception.Message);
        }
    }
}
