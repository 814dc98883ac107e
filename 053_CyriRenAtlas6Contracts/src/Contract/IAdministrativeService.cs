/*
 * Declares the WCF operations of the administrative service: marking a license session invalid,
 * listing valid sessions, pointing the server at a management service host and port, clearing its
 * cache, and reading or replacing its service configuration.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.ServiceConfig;

namespace CyriRen.Atlas6.Contracts.Contract
{
    /// <summary>
    /// Config values travel as IServiceConfig, so each concrete config type must be listed as a
    /// known type for the serializer to send and receive it.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(ServiceConfigAX))]
    [ServiceKnownType(typeof(ServiceConfigCRM))]
    [ServiceKnownType(typeof(ServiceConfigDB))]
    [ServiceKnownType(typeof(ServiceConfigHubSpot))]
    [ServiceKnownType(typeof(ServiceConfigOData))]
    [ServiceKnownType(typeof(ServiceConfigOLAP))]
    public interface IAdministrativeService : ICommonServerService
    {
        [OperationContract]
        void MarkUserAsInvalid(Guid clientSessionId);

        [OperationContract]
        List<LicenseSession> GetValidUsers();

        [OperationContract]
        void SetManagementService(String serverName, Int32 port);

        [OperationContract]
        void ClearCache();

        [OperationContract]
        String GetServiceName();

        [OperationContract]
        void UpdateConfig(IServiceConfig config);

        [OperationContract]
        IServiceConfig GetServerConfig();
    }
}
