/*
 * Exception with a fixed "login required" default message, marked as a data contract, with the
 * standard set of exception constructors.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace CyriRen.Atlas6.Common.Exceptions
    {
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class LoginRequiredException : ApplicationException
        {
        public const string DEFAULT_MESSAGE = "A login is required.";

        #region Constructors
        public LoginRequiredException() : base(DEFAULT_MESSAGE)
            { }

        public LoginRequiredException(string message) : base(message) { }

        public LoginRequiredException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Unlike LoginFailedException, this does not copy the inner exception's message. Only
        /// DEFAULT_MESSAGE is shown.
        /// </summary>
        public LoginRequiredException(Exception inner) : base(DEFAULT_MESSAGE, inner)
            { }

        protected LoginRequiredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
        }
    }
