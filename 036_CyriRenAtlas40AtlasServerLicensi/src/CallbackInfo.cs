/*
 * Pairs a licensing-events callback with the event types it subscribed to, keeping both fixed
 * after construction so a holder can read them later.
 */
using CyriRen.Atlas40.AtlasContracts.Contract;

namespace CyriRen.Atlas40.AtlasServerLicensingServiceLibrary
{
    internal class CallbackInfo
    {
        private readonly IAtlasServerLicensingEvents _callback;
        /// <summary>
        /// Set once in the constructor; neither argument is checked for null.
        /// </summary>
        private readonly EventType _subscriptions;

        public CallbackInfo(IAtlasServerLicensingEvents callback, EventType subscriptions)
        {
            _callback = callback;
            _subscriptions = subscriptions;
        }

        public EventType Subscriptions { get { return _subscriptions; } }
        public IAtlasServerLicensingEvents Callback { get { return _callback; } }
    }
}
