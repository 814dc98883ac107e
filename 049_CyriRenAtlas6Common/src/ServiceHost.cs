using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using CyriRen.Atlas6.Common.CustomWCFAttributes;

namespace CyriRen.Atlas6.Common
{
    /// <summary>
    /// A WCF service host typed by its service. Without an instance the host is configured from the
    /// application configuration for typeof(T) (base addresses, endpoints, behaviours); with an
    /// instance that one object serves every call.
    /// </summary>
    public class ServiceHost<T> : ServiceHost
    {
        public ServiceHost()
            : base(typeof(T))
        {
        }

        public ServiceHost(params Uri[] baseAddresses)
            : base(typeof(T), baseAddresses)
        {
        }

        public ServiceHost(T singletonInstance, params Uri[] baseAddresses)
            : base(singletonInstance, baseAddresses)
        {
        }

        /// <summary>
        /// Endpoints read from config each get their own binding, and two endpoints of one service
        /// share a port under Mono only when they share one Binding instance: endpoints of the same
        /// binding configuration are given the first one's.
        /// </summary>
        protected override void ApplyConfiguration()
        {
            base.ApplyConfiguration();
            foreach (ServiceEndpoint endpoint in Description.Endpoints)
            {
                endpoint.Binding = Description.Endpoints.First(e => e.Binding.GetType() == endpoint.Binding.GetType() && e.Binding.Name == endpoint.Binding.Name).Binding;
            }
        }
    }

    public static class ServiceHostExtensions
    {
        /// <summary>
        /// Adds the error handler to every channel dispatcher of the host when it opens, so it must
        /// be called before Open.
        /// </summary>
        public static void AddErrrHandler(this ServiceHostBase serviceHost, IErrorHandler errorHandler)
        {
            serviceHost.Description.Behaviors.Add(new ErrorHandlerBehavior(errorHandler));
        }
    }
}
