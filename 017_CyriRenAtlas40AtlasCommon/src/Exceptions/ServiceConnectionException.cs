using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.Exceptions
{
    /// <summary>
    /// Signals that a service the client needs (the Atlas client service or a data server
    /// service) could not be reached. Also sent as the detail of a FaultException.
    /// </summary>
    [Serializable]
    public class ServiceConnectionException : ApplicationException
    {
        public const string DEFAULT_MESSAGE = "Contact your Administrator to ensure:\n\r\t- The Windows Service is running\n\r\t- Your settings are correct";

        public ServiceConnectionException() : base(DEFAULT_MESSAGE)
        {
        }

        public ServiceConnectionException(string message) : base(message)
        {
        }

        public ServiceConnectionException(string message, Exception inner) : base(message, inner)
        {
        }

        public ServiceConnectionException(Exception inner) : base(DEFAULT_MESSAGE, inner)
        {
        }

        protected ServiceConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
