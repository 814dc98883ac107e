/*
 * Exception whose default message asks for the server to be activated. Unlike the login and
 * connection exceptions, it has no DataContract attribute.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.Exceptions
{
    public class ServiceNotActivatedException : ApplicationException
    {
        public const string DEFAULT_MESSAGE = "Please activate your Atlas server.";

        #region Constructors
        public ServiceNotActivatedException()
            : base(DEFAULT_MESSAGE)
        { }

        public ServiceNotActivatedException(string message) : base(message) { }

        public ServiceNotActivatedException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Builds the message as the inner message, a space, then DEFAULT_MESSAGE. Inner must not
        /// be null.
        /// </summary>
        public ServiceNotActivatedException(Exception inner)
            : base(inner.Message + " " + DEFAULT_MESSAGE, inner)
        { }

        protected ServiceNotActivatedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
