/*
 * Extends the logon-based ServerSession with one Business Connector Axapta instance, created in
 * the constructor, plus a settable callback, a user id and a per-session lock. Callers reach the
 * Axapta instance through AxObj and hold AxaptaLock while using it, as Reporting.RunQuery does.
 */
using System.Runtime.Serialization;
using CyriRen.Atlas6.CommonServer;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    class AxServerSession : ServerSession
    {
        private readonly Microsoft.Dynamics.BusinessConnectorNet.Axapta _axapta;
        private IServerCallback _callback;

        public AxServerSession(Common.PCL.LogonCredential logonCredential)
			: base(logonCredential)
        {
            _axapta = new Microsoft.Dynamics.BusinessConnectorNet.Axapta();
        }

        internal Microsoft.Dynamics.BusinessConnectorNet.Axapta AxObj
        {
            get { return _axapta; }            
        }

        internal IServerCallback Callback
        {
            get { return _callback; }
            set { _callback = value; }
        }

        internal string UserID { get; set; }
        /// <summary>
        /// Readonly and created once per session, so calls on the same session queue on it while
        /// separate sessions do not block each other.
        /// </summary>
        private readonly object _axaptaLock = new object();

        public object AxaptaLock
        {
            get { return _axaptaLock; }

        }
    }
}
