/*
 * Turns an exception into a serializable record of its type name, message and stack trace. Before
 * storing the stack trace, it strips the characters the regex matches, which are unpaired
 * surrogate halves and listed control and non-character code points.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    [DataContract(Namespace = "")]
    public class ErrorLog
    {
        private Regex _invalidXMLChars = new Regex("(?<![\\uD800-\\uDBFF])[\\uDC00-\\uDFFF]|[\\uD800-\\uDBFF](?![\\uDC00-\\uDFFF])|[\\x00-\\x08\\x0B\\x0C\\x0E-\\x1F\\x7F-\\x9F\\uFEFF\\uFFFE\\uFFFF]", RegexOptions.Compiled);
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        [DataMember]
        public string ExceptionType { get; set; }

        public ErrorLog(Exception exception)
        {
            ExceptionType = exception.GetType().Name;
            Message = exception.Message;
            // A null stack trace, as on an exception that was never thrown, becomes an empty
            // string before the regex runs.
            StackTrace = _invalidXMLChars.Replace(exception.StackTrace ?? "", "");
        }
    }
}
