using System;
using System.ServiceModel;

namespace CyriRen.Atlas40.AtlasContracts.Proxy
{
    public partial class AtlasClientServiceClient
    {
        /// <summary>
        /// Probes the endpoint with the contract's IsEndPointRunning operation. A faulted proxy, or
        /// an endpoint that cannot be reached or does not answer in time, gives false instead of an
        /// exception, so callers can fall back to their offline path.
        /// </summary>
        public bool IsEndPointRunning()
        {
            if (State == CommunicationState.Faulted || State == CommunicationState.Closed)
                return false;

            try
            {
                return Channel.IsEndPointRunning();
            }
            catch (CommunicationException)
            {
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }
    }
}
