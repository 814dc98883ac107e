/*
 * Gives the client one process-wide entry point to the Atlas client service and to the management
 * service. A single static ClientServiceResilientProxy is created lazily by Client or Login,
 * reused by the logon, data-connection and logoff members, and dropped by LogOff or by any failure
 * inside Client, so the next call builds a new one. License and configuration calls work
 * differently: each creates a short-lived management proxy from the caller's credentials, makes
 * one call and closes it in a finally block. Both proxy kinds come from the static Unity
 * Container.
 */
namespace CyriRen.Atlas6.Client.Shared.Proxy
{
    using Common;
    using Common.Client;
    using Common.Config;
    using Common.Exceptions;
    using Common.LicensingUtilities;
    using Common.PCL;
    using Common.PCL.Client;
    using Common.PCL.ServiceType;
    using Contracts.Contract;
    using ManagementServiceLibrary.Shared;
    using ManagementServiceLibrary.Shared.Contract;
    using Unity;
    using Unity.Injection;
    using Unity.Resolution;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading;

    public static class ClientService
    {
        /// <summary>
        /// Shared proxy for every static member. It is null until Client or Login creates it and
        /// null again after LogOff, so the members that use it without a null check need one of
        /// those calls first.
        /// </summary>
        private static ClientServiceResilientProxy _client;

        static ClientService()
        {
            // Maps IAtlasClientService to ClientServiceResilientProxy so CreateClientServiceProxy
            // can resolve it. Container is public, so it can be replaced, or set to null so that
            // the proxy is built directly.
            Container = new UnityContainer();
            Container.RegisterType<IAtlasClientService, ClientServiceResilientProxy>();
        }

        /// <summary>
        /// Always raises LoginRequiredException when logging on is required and the proxy is not
        /// logged on.
        /// </summary>
        public static ClientServiceResilientProxy Client(bool logginRequired = true)
        {
            return Client(true, logginRequired);
        }

        /// <summary>
        /// With raiseException false, the proxy is returned even when it is not logged on, and the
        /// caller must check IsLoggedOn itself.
        /// </summary>
        public static ClientServiceResilientProxy Client(bool raiseException, bool logginRequired = true)
        {
            try
            {
                if (_client == null)
                {
                    _client = CreateClientServiceProxy();
                }

                if (_client != null && logginRequired && !_client.IsLoggedOn() && raiseException)
                {
                    throw new LoginRequiredException();
                }

                return _client;
            }
            catch
            {
                // Any failure, including the LoginRequiredException thrown above, discards the
                // shared proxy so that the following call creates a new one instead of reusing it.
                _client = null;
                throw;
            }
        }

        public static IList<Service> DataConnections()
        {
            return _client.DataConnections();
        }

        public static ClientConfig GetClientConfig()
        {
            return _client.GetClientConfig();
        }

        public static Dictionary<Guid, LogonResult> Login(ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            // Stays null when a proxy already exists and is logged on, so a repeated login returns
            // null rather than the earlier results.
            Dictionary<Guid, LogonResult> logonResults = null;
            if (_client == null)
            {
                _client = CreateClientServiceProxy();
            }

            if (_client != null && !_client.IsLoggedOn())
            {
                // Writes the local Windows account into the caller's clientConfig before the
                // logon, so this call changes the object passed in.
                clientConfig.ServiceLogonDetails.MachineUserName = Environment.UserName;
                clientConfig.ServiceLogonDetails.MachineUserDomainName = MachineInfo.GetDomainName();

                // The current thread's culture is sent along with both configs.
                logonResults = _client.Logon(Thread.CurrentThread.CurrentCulture, applicationConfig, clientConfig);
            }
            return logonResults;
        }

        public static LogonResult IndividualServiceLogin(Service service, ServicesLogonDetails servicelogonDetails)
        {
            // Null both when no proxy exists and when it is not logged on; no proxy is created
            // here.
            LogonResult logonResult = null;

            if (_client != null)
            {
                if (_client.IsLoggedOn())
                {
                    logonResult = _client.LogonService(service, servicelogonDetails);
                }
            }

            return logonResult;
        }

        public static bool IndividualServiceLogOff(Guid serviceId)
        {
            return _client.LogoffServerServiceConnection(serviceId);
        }

        public static void ExtractUserNameAndDomain(string userNameAndDomain, out string domain, out string username)
        {
            if (userNameAndDomain.Contains(@"\"))
            {
                domain = userNameAndDomain.Split('\\')[0];
                username = userNameAndDomain.Split('\\')[1];
            }
            else
            {
                domain = Environment.UserDomainName;
                username = userNameAndDomain;
            }
        }

        public static bool IsLoggedIn()
        {
            var returnValue = false;
            if (_client != null)
            {
                returnValue = _client.IsLoggedOn();
            }
            return returnValue;
        }

        public static License Activate(License licenseDetails, ClientConfig clientConfig, ApplicationConfig applicationConfig, Guid clientSessionId)
        {
            string userName;
            string domain;
            // The account from clientConfig, split into user and domain, authenticates the
            // management proxy and is passed to the activation together with the local machine
            // user and domain.
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out userName);
            var managementService = CreateMangementServiceProxy(userName, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);
            try
            {
                return managementService.ActivateLicense(licenseDetails, MachineInfo.GetUserName(), MachineInfo.GetDomainName(), userName, domain, clientConfig.ServiceLogonDetails.Password, clientSessionId);
            }
            catch (EndpointNotFoundException)
            {
                // An unreachable management endpoint is reported as a FaultException carrying
                // ServiceConnectionException; Activate, ValidateLicense and LicenseExist all use
                // this shape.
                var exception = new ServiceConnectionException();
                throw new FaultException<ServiceConnectionException>(exception, new FaultReason(exception.Message));
            }
            finally
            {
                ((IResilientProxy)managementService).CloseProxy();
            }
        }

        public static License ValidateLicense(ClientConfig clientConfig, ApplicationConfig applicationConfig, Guid clientSessionId)
        {
            string userName;
            string domain;
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out userName);
            var managementService = CreateMangementServiceProxy(userName, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);
            try
            {
                // An empty License is passed in, so the check depends on the remaining arguments
                // rather than on license data supplied by the caller.
                return managementService.ValidateLicense(new License(), MachineInfo.GetUserName(), MachineInfo.GetDomainName(), userName, domain, clientConfig.ServiceLogonDetails.Password, clientSessionId);
            }
            catch (EndpointNotFoundException)
            {
                var exception = new ServiceConnectionException();
                throw new FaultException<ServiceConnectionException>(exception, new FaultReason(exception.Message));
            }
            finally
            {
                ((IResilientProxy)managementService).CloseProxy();
            }
        }

        public static bool LicenseExist(ClientConfig clientConfig, ApplicationConfig applicationConfig)
        {
            string userName;
            string domain;
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out userName);
            var managementService = CreateMangementServiceProxy(userName, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);
            try
            {
                // Only the local machine user and domain are sent; the configured credentials
                // serve only to authenticate the proxy.
                return managementService.LicenseExist(MachineInfo.GetUserName(), MachineInfo.GetDomainName());
            }
            catch (EndpointNotFoundException)
            {
                var exception = new ServiceConnectionException();
                throw new FaultException<ServiceConnectionException>(exception, new FaultReason(exception.Message));
            }
            finally
            {
                ((IResilientProxy)managementService).CloseProxy();
            }
        }

        public static IList<Service> GetAllowedServices(ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            string userName;
            string domain;
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out userName);
            var managementService = CreateMangementServiceProxy(userName, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);
            try
            {
                // The lookup key is the local account in user@domain form, for example user@DOM,
                // and does not depend on the configured logon user.
                return managementService.GetAllowedServices(string.Format("{0}@{1}", Environment.UserName, MachineInfo.GetDomainName()));
            }
            finally
            {
                ((IResilientProxy)managementService).CloseProxy();
            }
        }

        public static IList<UserGroup> GetUserGroups(ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            string userName, domain;
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out userName);
            var managementService = CreateMangementServiceProxy(userName, domain,
                clientConfig.ServiceLogonDetails.Password,
                applicationConfig);
            try
            {
                return managementService.GetUserGroups();
            }
            finally
            {
                ((IResilientProxy)managementService).CloseProxy();
            }
        }

        /// <summary>
        /// Opens and closes a management proxy on every call, so each GetMobilePublishLocation call
        /// makes its own round trip.
        /// </summary>
        private static ManagementServiceConfig GetManagementServiceConfig(ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            string userName;
            string domain;
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out userName);
            var managementService = CreateMangementServiceProxy(userName, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);
            try
            {
                return managementService.GetConfig();
            }
            finally
            {
                ((IResilientProxy)managementService).CloseProxy();
            }
        }

        public static string GetMobilePublishLocation(ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            return GetManagementServiceConfig(applicationConfig, clientConfig).MobilePublishLocation;
        }

        /// <summary>
        /// CreateClientServiceProxy falls back to constructing the proxy directly when this is
        /// null, while CreateMangementServiceProxy needs it set.
        /// </summary>
        public static IUnityContainer Container { get; set; }

        public static IManagementService CreateMangementServiceProxy(string proxyUserName, string proxyDomain, string proxyPassword, ApplicationConfig applicationConfig)
        {
            // Unity matches each override by constructor parameter name, so these strings must
            // follow the parameter names of the resolved type. The events reference is passed as
            // null and the port as text, so 8080 becomes "8080".
            return Container.Resolve<IManagementService>(new ParameterOverride("proxyReference", new InjectionParameter<IManagementEvents>(null)),
                new ParameterOverride("licensingServerName", applicationConfig.ManagementServiceServer),
                new ParameterOverride("licensingServerPort", applicationConfig.ManagementServicePort.ToString()),
                new ParameterOverride("domain", proxyDomain),
                new ParameterOverride("userName", proxyUserName),
                new ParameterOverride("password", proxyPassword)
                );
        }

        public static ClientServiceResilientProxy CreateClientServiceProxy()
        {
            try
            {
                // Because of the as cast, resolution yields null when the registered type is not a
                // ClientServiceResilientProxy.
                return Container == null
                    ? new ClientServiceResilientProxy()
                    : Container.Resolve<IAtlasClientService>() as ClientServiceResilientProxy;
            }
            catch (ResolutionFailedException ex)
            {
                // Unwraps Unity's failure so callers see the exception thrown while the proxy was
                // being built.
                throw ex.InnerException;
            }
        }

        public static NetNamedPipeBinding NamedPipeBinding(ConnectionSettings connectionSettings)
        {
            // Timeouts, buffer sizes and reader quotas come from connectionSettings. Connections
            // are capped at 10, messages are buffered and transactions do not flow.
            return new NetNamedPipeBinding
            {
                CloseTimeout = connectionSettings.CloseTimeout,
                OpenTimeout = connectionSettings.OpenTimeout,
                ReceiveTimeout = connectionSettings.ReceiveTimeout,
                SendTimeout = connectionSettings.SendTimeout,
                TransactionFlow = false,
                TransferMode = TransferMode.Buffered,
                TransactionProtocol = TransactionProtocol.OleTransactions,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = connectionSettings.MaxBufferPoolSize,
                MaxBufferSize = connectionSettings.MaxBufferSize,
                MaxConnections = 10,
                MaxReceivedMessageSize = connectionSettings.MaxReceivedMessageSize,
                ReaderQuotas = {
                    MaxDepth = connectionSettings.ReaderQuotasMaxDepth,
                    MaxStringContentLength = connectionSettings.ReaderQuotasMaxStringContentLength,
                    MaxArrayLength = connectionSettings.ReaderQuotasMaxArrayLength,
                    MaxBytesPerRead = connectionSettings.ReaderQuotasMaxBytesPerRead,
                    MaxNameTableCharCount = connectionSettings.ReaderQuotasMaxNameTableCharCount
                }
            };
        }

        public static void LogOff()
        {
            // Logoff is sent over the proxy before CloseProxy shuts it down. The field is then
            // cleared so that later calls create a fresh proxy.
            if (_client != null)
            {
                _client.Logoff();
                _client.CloseProxy();
                _client = null;
            }
        }
    }
}
