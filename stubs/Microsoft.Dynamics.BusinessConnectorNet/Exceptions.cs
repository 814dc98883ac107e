// Stand-in for the exceptions of the Dynamics AX .NET Business Connector that its callers catch.
using System;

namespace Microsoft.Dynamics.BusinessConnectorNet
{
    /// <summary>Base of every Business Connector error.</summary>
    [Serializable]
    public class BusinessConnectorException : Exception
    {
        public BusinessConnectorException() { }
        public BusinessConnectorException(string message) : base(message) { }
        public BusinessConnectorException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>An X++ error raised by the application (the text is also in the infolog).</summary>
    [Serializable]
    public class XppException : BusinessConnectorException
    {
        public XppException() { }
        public XppException(string message) : base(message) { }
    }

    /// <summary>The user could not be logged on (unknown user, wrong password, no company).</summary>
    [Serializable]
    public class LogonFailedException : BusinessConnectorException
    {
        public LogonFailedException() { }
        public LogonFailedException(string message) : base(message) { }
    }

    /// <summary>A logon named another AX system than the one this process is already bound to.</summary>
    [Serializable]
    public class LogonSystemChangedException : BusinessConnectorException
    {
        public LogonSystemChangedException() { }
        public LogonSystemChangedException(string message) : base(message) { }
    }

    /// <summary>The AX object server (here: the data file) can't be reached.</summary>
    [Serializable]
    public class ServerUnavailableException : BusinessConnectorException
    {
        public ServerUnavailableException() { }
        public ServerUnavailableException(string message) : base(message) { }
        public ServerUnavailableException(string message, Exception innerException) : base(message, innerException) { }
    }
}
