using System;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Common.LicensingUtilities;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CyriRen.Atlas6.Contracts.Proxy;

namespace CyriRen.Atlas6.Contracts.Contract
{
    /// <summary>
    /// Utility class that can be used to setup the various parts of a scheduler service.
    /// </summary>
    public static class SchedulerServiceUtility
    {
        #region Private Fields

        /// <summary>
        /// Cached on first use; it is not locked, so parallel first calls may each generate the
        /// hash.
        /// </summary>
        private static String _machineHash;
        #endregion

        #region Properties

        private static string ServiceURI
        {
            get
            {
                return String.Format("net.pipe://localhost/Atlas6/SchedulerService/_{0}", MachineHash);
            }
        }

        /// <summary>
        /// A Hash ID for the machine used to identifiy a given scheduler service instance.
        /// </summary>
        private static String MachineHash
        {
            get
            {
                return _machineHash ?? (_machineHash = MachineInfo.GenerateHash());
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Create the scheduler service host.
        /// </summary>
        /// <param name="singleton">The single instance of the service.</param>
        public static ServiceHost<ISchedulerService> CreateHost(ISchedulerService singleton)
        {
            // Hosts the one instance that was passed in, so all clients share its state.
            ServiceHost<ISchedulerService> host = new ServiceHost<ISchedulerService>(singleton, new Uri(ServiceURI));

            // The empty relative address puts the endpoint exactly at ServiceURI, which
            // CreateClientProxy uses as well.
            host.AddServiceEndpoint(typeof(ISchedulerService), new NetNamedPipeBinding(), string.Empty);

            return host;
        }

        /// <summary>
        /// The callback receives server-to-client calls over the duplex pipe and must stay alive as
        /// long as the proxy does.
        /// </summary>
        public static SchedulerServiceClient CreateClientProxy(ISchedulerServiceCallback callback)
        {
            return new SchedulerServiceClient(callback, new NetNamedPipeBinding(), new EndpointAddress(ServiceURI));            
        }
        #endregion
    }
}
