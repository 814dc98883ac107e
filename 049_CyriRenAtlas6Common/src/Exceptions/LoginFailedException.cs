/*
 * Login failure exception, marked as a data contract, with two preset message texts.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.Exceptions
{
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class LoginFailedException : ApplicationException
    {
        /// <summary>
        /// The constructors here use only DEFAULT_MESSAGE. The second constant is for callers to
        /// pass through the message constructors.
        /// </summary>
        public const string DEFAULT_MESSAGE = "Username/password cannot be authenticated. Please ensure the Microsoft Dynamics AX Windows Service has started and try again.";
        public const string AX2012_DEFAULT_MESSAGE = "The server is unavailable. Microsoft Dynamics will try to connect to other servers in your configuration.";

        #region Constructors
        public LoginFailedException() : base(DEFAULT_MESSAGE)
        { }

        public LoginFailedException(string message) : base(message) { }

        public LoginFailedException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Builds the message as the inner message, a space, then DEFAULT_MESSAGE. Inner must not
        /// be null, because its Message is read.
        /// </summary>
        public LoginFailedException(Exception inner) : base(inner.Message + " " + DEFAULT_MESSAGE, inner)
        { }

        /// <summary>
        /// Deserialization constructor used by runtime serialization.
        /// </summary>
        protected LoginFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
