/*
 * Exceptions for a Windows service that fails to stop or start. Creating any of them writes its
 * message to the Atlas6 event log source as an Information entry.
 */
using System;

namespace CyriRen.Atlas6.Common.Exceptions
{
    public abstract class ServerServiceControllerException : ApplicationException
    {
        /// <summary>
        /// Internal, so only this assembly can derive further subclasses.
        /// </summary>
        internal ServerServiceControllerException(string message) : base(message)
        {
            // Logging happens at construction, even if the exception is never thrown.
            AtlasEventLog.Write(message, System.Diagnostics.EventLogEntryType.Information, AtlasEventLog.EventSource.Atlas6);
        }
    }

    public class ServiceFailedToStopException : ServerServiceControllerException
    {
        public ServiceFailedToStopException(string message) : base(message)
        { }
    }

    public class ServiceFailedToStartException : ServerServiceControllerException
    {
        public ServiceFailedToStartException(string message) : base(message) 
        { }
    }
}
