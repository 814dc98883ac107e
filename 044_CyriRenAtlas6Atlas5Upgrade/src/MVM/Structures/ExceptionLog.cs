/*
 * Captures an exception as three serializable strings so it can be stored in an upgrade log.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures
{
    [DataContract(Namespace = "")]
    public class ExceptionLog
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string ExceptionType { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        public ExceptionLog(){}

        public ExceptionLog(Exception ex)
        {
            Message = ex.Message;
            ExceptionType = ex.GetType().FullName;
            // Exception.ToString also includes the type, the message and any inner exceptions, not
            // only the trace.
            StackTrace = ex.ToString();
        }
    }
}
