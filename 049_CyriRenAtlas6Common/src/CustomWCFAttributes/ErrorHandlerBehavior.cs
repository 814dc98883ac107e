/*
 * WCF service behavior that registers itself as an error handler on the host's channel dispatchers
 * and forwards each error callback to the IErrorHandler it was built with. WCF calls
 * ApplyDispatchBehavior while the host opens, and that is where the registration happens.
 * ProvideFault and HandleError only delegate.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Collections.ObjectModel;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace CyriRen.Atlas6.Common.CustomWCFAttributes
{
    public class ErrorHandlerBehavior : IServiceBehavior, IErrorHandler
    {
        IErrorHandler _errorHandler;

        /// <summary>
        /// The wrapped handler decides the fault message and whether an error counts as handled.
        /// </summary>
        public ErrorHandlerBehavior(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase cdb in serviceHostBase.ChannelDispatchers)
            {
                // This is an exact type comparison, so a subclass of ChannelDispatcher is not
                // matched and gets no handler.
                if (cdb.GetType().Equals(typeof(ChannelDispatcher)))
                {
                    ((ChannelDispatcher)cdb).ErrorHandlers.Add(this);
                }
            }
        }
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // fault is passed by ref so the wrapped handler can replace the reply message.
            _errorHandler.ProvideFault(error, version, ref fault);
        }
        public bool HandleError(Exception error)
        {
            return _errorHandler.HandleError(error);
        }
    }
}
