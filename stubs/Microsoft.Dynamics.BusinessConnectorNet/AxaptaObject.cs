// Stand-in for AxaptaObject of the Dynamics AX .NET Business Connector: a handle on an X++ object.
using System;

namespace Microsoft.Dynamics.BusinessConnectorNet
{
    public class AxaptaObject : IDisposable
    {
        private readonly Axapta _axapta;
        private bool _disposed;

        internal AxaptaObject(Axapta axapta, XObject target)
        {
            _axapta = axapta;
            Target = target;
        }

        internal XObject Target { get; }

        /// <summary>Calls an instance method of the X++ object (method names ignore case, as in X++).</summary>
        public object Call(string methodName, params object[] paramList)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(AxaptaObject), "The X++ object " + Target.ClassName + " has been disposed.");
            var session = _axapta.Session;
            lock (session.Store.Sync)
            {
                return _axapta.Wrap(Target.Invoke(_axapta, methodName.ToLowerInvariant(), _axapta.Unwrap(paramList)));
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
