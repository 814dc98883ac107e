/*
 * Defines the duplex service contract that management clients call to connect and disconnect a
 * client session, manage services, servers and user groups, read and write the configuration, and
 * back up or restore archive file sets. It also inherits the operations declared in
 * IServerLicensing and IManagementServiceCallbacks, so one channel carries licensing, subscription
 * and management calls. IManagementEvents is the contract the service calls back on.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract
{
    /// <summary>
    /// A callback contract needs a binding that supports duplex sessions, such as the net.tcp
    /// binding the client proxy uses.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IManagementEvents))]
    public interface IManagementService : IServerLicensing, IManagementServiceCallbacks
    {
        #region Connection

        /// <summary>
        /// The out parameter travels back in the reply, so this call is always request-reply;
        /// currentUserName is filled in by the service.
        /// </summary>
        [OperationContract]
        bool ConnectToMgtService(string clientSessionId, string userName, bool forceTakeover, out string currentUserName);

        [OperationContract]
        bool IsCurrentClientSession(string clientSessionId);

        [OperationContract]
        void DisconnectFromMgtService(string clientSessionId);

        #endregion

        #region Configuration

        [OperationContract]
        void KeepConnection();

        #endregion

        #region Service Management

        [OperationContract]
        void AddServices(List<Server> servers);
        
        [OperationContract]
        void UpdateService(Service service);
        
        [OperationContract]
        void RemoveService(Service service);
        
        [OperationContract]
        List<Server> GetServices();

        [OperationContract]
        List<Service> GetAllowedServices(string userName);
        
        [OperationContract]
        bool IsAllowedAccess(string userName, Guid serviceId);

        [OperationContract]
        void AddUserGroupsToService(Service service, List<Guid> userGroupList);

        [OperationContract]
        void AddUpdateUserGroup(List<UserGroup> userGroupsList);
        
        [OperationContract]
        void RemoveUserGroup(UserGroup userGroup);

        [OperationContract]
        List<UserGroup> GetUserGroups();

        /// <summary>
        /// serviceId is a string here, unlike the Guid taken by IsAllowedAccess, so callers must
        /// format the Guid themselves.
        /// </summary>
        [OperationContract]
        List<UserGroup> GetUserGroupsForUser(string userName,string serviceId);

        [OperationContract]
        void RemoveUserGroupsFromService(Service service, List<Guid> userGroupList);

        [OperationContract]
        void RemoveServer(Server server);

        [OperationContract]
        ManagementServiceConfig GetConfig();

        [OperationContract]
        void UpdateConfig(ManagementServiceConfig config);
        #endregion

        #region Service License Management

        [OperationContract]
        ArchiveFileSet[] GetArchiveFiles();

        [OperationContract]
        void BackupFileSet(ArchiveFileSet fileset);

        [OperationContract]
        void RestoreFileSet(ArchiveFileSet fileset);

        #endregion
    }
}
