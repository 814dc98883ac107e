using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;

namespace CyriRen.Atlas6.ManagementServiceLibrary
{
    /// <summary>
    ///     Simple class that holds information about a Write subscription for a single connection on the ManagementService
    /// </summary>
    internal class CallbackInfo
    {
        /// <summary>
        /// Neither argument is checked, so a null callback is stored as given.
        /// </summary>
        public CallbackInfo(IManagementEvents callback, EventType subscriptions)
        {
            _callback = callback;
            _subscriptions = subscriptions;
        }

        /// <summary>
        /// Readonly fields fix both values for the instance's lifetime; changing a connection's
        /// subscriptions needs a new CallbackInfo.
        /// </summary>
        private readonly IManagementEvents _callback;

        private readonly EventType _subscriptions;


        public EventType Subscriptions
        {
            get
            {
                return _subscriptions;
            }
        }

        public IManagementEvents Callback
        {
            get
            {
                return _callback;
            }
        }
    }
}
