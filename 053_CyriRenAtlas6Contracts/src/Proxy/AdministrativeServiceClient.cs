/*
 * Client proxy for the administrative service. Each member passes its arguments unchanged through
 * the WCF channel that ClientBase builds from the chosen constructor's endpoint, and returns the
 * service's reply. It adds no caching, retry or error handling of its own. ResilientProxy can
 * create it by reflection through its binding-and-address constructor.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.Contracts.Proxy
{
    #region AdministrativeServiceClient Class
    /// <summary>
    /// It implements IAdministrativeService as well as deriving from a ClientBase of it, so callers
    /// can hold the proxy as the contract type.
    /// </summary>
    public class AdministrativeServiceClient : ClientBase<IAdministrativeService>, IAdministrativeService
    {
        #region Constructors

        /// <summary>
        /// The parameterless and endpoint-name constructors read binding and address from the
        /// application configuration file.
        /// </summary>
        public AdministrativeServiceClient()
        {
        }

        public AdministrativeServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        public AdministrativeServiceClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        #endregion

        #region AdministrativeService Members

        public void MarkUserAsInvalid(Guid clientSessionId)
        {
            Channel.MarkUserAsInvalid(clientSessionId);
        }

        public List<LicenseSession> GetValidUsers()
        {
            return Channel.GetValidUsers();
        }

        public void SetManagementService(String serverName, Int32 port)
        {
            Channel.SetManagementService(serverName, port);
        }

        public DataPlatform GetDataPlatform()
        {
            return Channel.GetDataPlatform();
        }

        public void ClearCache()
        {
            Channel.ClearCache();
        }

        public String GetServiceName()
        {
            return Channel.GetServiceName();
        }

        public void UpdateConfig(IServiceConfig config)
        {
            Channel.UpdateConfig(config);
        }

        public IServiceConfig GetServerConfig()
        {
            return Channel.GetServerConfig();
        }
        #endregion
    }
    #endregion
}
