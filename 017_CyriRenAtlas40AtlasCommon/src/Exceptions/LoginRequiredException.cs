using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.Exceptions
{
    /// <summary>
    /// A custom exception that is thrown when a service method requires a login.
    /// </summary>
    [Serializable()]
    public class LoginRequiredException : ApplicationException
    {
        /// <summary>
        /// This default message is thrown if no other message is provided
        /// </summary>
        public const string DEFAULT_MESSAGE = "A login is required.";

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginRequiredException"/> class.
        /// </summary>
        public LoginRequiredException() : base(DEFAULT_MESSAGE) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginRequiredException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message.</param>
        public LoginRequiredException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginRequiredException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public LoginRequiredException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginRequiredException"/> class with a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public LoginRequiredException(Exception inner) : base(DEFAULT_MESSAGE, inner) { }

        /// <summary>
        /// Initializes a new instance of the LoginRequiredException class with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected LoginRequiredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
