/*
 * Exception for a failed server-side login, carrying either a default message or one supplied by
 * the caller, with a serialization constructor so it can be rebuilt after crossing a serialization
 * boundary.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.Exceptions
{
    /// <summary>
    /// Use this exception to signal that the server-side login process failed.
    /// </summary>
    [Serializable]
    public class LoginFailedException : ApplicationException
    {
        public const string DEFAULT_MESSAGE = "Username/password cannot be authenticated. Please ensure the Microsoft Dynamics AX Windows Service has started and try again.";
        public const string AX2012_DEFAULT_MESSAGE = "The server is unavailable. Microsoft Dynamics will try to connect to other servers in your configuration.";

        public LoginFailedException() : base(DEFAULT_MESSAGE)
        {
        }

        public LoginFailedException(string message) : base(message)
        {
        }

        public LoginFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Prefixes the inner message: an inner 'Timeout.' gives 'Timeout. ' followed by
        /// DEFAULT_MESSAGE. A null inner throws before the base constructor runs.
        /// </summary>
        public LoginFailedException(Exception inner) : base(inner.Message + " " + DEFAULT_MESSAGE, inner)
        {
        }

        protected LoginFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
