/*
 * Declares the callbacks the management service sends to a connected client, one per base
 * EventType bit, each carrying the new value or list for that event.
 */
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract
{
    public interface IManagementEvents
    {
        /// <summary>
        /// Every operation here is one-way: it must return void, the service gets no reply and does
        /// not wait for the client, and an exception thrown in the client's handler is not returned
        /// to the service.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnOnlineUserListChanged(List<CyriRen.Atlas6.Common.LicensingUtilities.User> onlineUsers);

        [OperationContract(IsOneWay = true)]
        void OnErrorMsg(string errorMsg);

        [OperationContract(IsOneWay = true)]
        void OnInfoMsg(string infoMsg);

        [OperationContract(IsOneWay = true)]
        void OnLicensePoolChange(List<LicensePoolLicense> licensePool);
        
        [OperationContract(IsOneWay = true)]
        void OnDesignerConcurrentUserCountChange(int count);

        [OperationContract(IsOneWay = true)]
        void OnDesignerMaxConcurrentUserLimitChange(int max);

        [OperationContract(IsOneWay = true)]
        void OnRuntimeConcurrentUserCountChange(int count);

        [OperationContract(IsOneWay = true)]
        void OnRuntimeMaxConcurrentUserLimitChange(int max);

        [OperationContract(IsOneWay = true)]
        void OnMobileConcurrentUserCountChange(int count);

        [OperationContract(IsOneWay = true)]
        void OnMobileMaxConcurrentUserLimitChange(int max);

        [OperationContract(IsOneWay = true)]
        void OnServicesLicenseUpdated(List<Server> services);

        /// <summary>
        /// The session id arrives as a string here, though other operations take it as a Guid.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnForceDisconnectByOtherUser(string clientSessionId, string userName);
    }
}
