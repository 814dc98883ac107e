using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Typed service host of the Atlas 4.0 Windows services. Built with no argument it hosts
    /// the service type T (base addresses and endpoints from the application configuration);
    /// built with an instance it hosts that single instance.
    /// </summary>
    public class ServiceHost<T> : ServiceHost
    {
        public ServiceHost() : base(typeof(T))
        {
        }

        public ServiceHost(params Uri[] baseAddresses) : base(typeof(T), baseAddresses)
        {
        }

        public ServiceHost(T singleton, params Uri[] baseAddresses) : base(singleton, baseAddresses)
        {
        }
    }

    /// <summary>
    /// Extensions of the Atlas 4.0 service hosts.
    /// </summary>
    public static class ServiceHostExtensions
    {
        /// <summary>
        /// Adds an error handler to every channel dispatcher of the host. Call before Open.
        /// </summary>
        public static void AddErrrHandler(this ServiceHostBase host, IErrorHandler errorHandler)
        {
            if (host.State == CommunicationState.Opened)
                throw new InvalidOperationException("Add the error handler before the host is opened.");
            host.Description.Behaviors.Add(new ErrorHandlerBehavior(errorHandler));
        }

        private class ErrorHandlerBehavior : IServiceBehavior
        {
            private readonly IErrorHandler _errorHandler;

            public ErrorHandlerBehavior(IErrorHandler errorHandler)
            {
                _errorHandler = errorHandler;
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
                                             Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
                {
                    ChannelDispatcher dispatcher = dispatcherBase as ChannelDispatcher;
                    if (dispatcher != null) dispatcher.ErrorHandlers.Add(_errorHandler);
                }
            }
        }
    }
}
