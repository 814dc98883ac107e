/*
 * Connection failure exception, marked as a data contract, whose default message is a checklist
 * for the user's administrator.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.Exceptions
{
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class ServiceConnectionException : ApplicationException
    {
        public const string DEFAULT_MESSAGE = "Contact your Administrator to ensure:\n\r\t- The Windows Service is running\n\r\t- Your settings are correct";

        #region Constructors
        public ServiceConnectionException()
            : base(DEFAULT_MESSAGE)
        { }

        public ServiceConnectionException(string message) : base(message) { }

        public ServiceConnectionException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Keeps the inner exception for detail but always shows DEFAULT_MESSAGE, never the inner
        /// message text.
        /// </summary>
        public ServiceConnectionException(Exception inner) : base(DEFAULT_MESSAGE, inner)
        { }

        /// <summary>
        /// Deserialization constructor used by runtime serialization.
        /// </summary>
        protected ServiceConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
