/*
 * Declares event subscription calls: a client registers an EventType bitmask, drops it again, or
 * asks for an event to be raised with untyped arguments.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract
{
    [ServiceContract]
    public interface IManagementServiceCallbacks
    {
        [OperationContract]
        void Subscribe(EventType mask);

        [OperationContract]
        void Unsubscribe();

        [OperationContract]
        void RaiseEvent(EventType eventToRaise, List<object> arguments);
    }
}
