using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace CyriRen.Atlas6.Common.Exceptions
{
    public class ErrorHandler : IErrorHandler
    {
        #region IErrorHandler Members

        /// <summary>
        /// Handles an error that occurs anywhere on the server during WCF service processing
        /// and needs to be treated as a SOAP fault (or a language-equivalent)
        /// </summary>
        /// <param name="error">The error to handle</param>
        /// <param name="version">The version of the message</param>
        /// <param name="fault">The message to be returned to the caller</param>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // Checked first because FaultException<ServiceNotActivatedFault> is not a
            // FaultException<ExceptionDetail>. Without this branch it would be rewrapped and lose
            // its detail type.
            if (error is FaultException<ServiceNotActivatedFault>)
            {
                FaultException<ServiceNotActivatedFault> faultException = (FaultException<ServiceNotActivatedFault>)error;
                MessageFault messageFault = faultException.CreateMessageFault();
                fault = System.ServiceModel.Channels.Message.CreateMessage(version, messageFault, FaultAction(faultException.Action));
                return;
            }
            else if (!(error is FaultException<ExceptionDetail>))
            {
                // Any other exception is wrapped with its message as the fault reason.
                // ExceptionDetail carries the type, message and stack trace to the caller.
                FaultException<ExceptionDetail> faultException = new FaultException<ExceptionDetail>(new ExceptionDetail(error), new FaultReason(error.Message));
                MessageFault messageFault = faultException.CreateMessageFault();
                fault = System.ServiceModel.Channels.Message.CreateMessage(version, messageFault, FaultAction(faultException.Action));
                return;
            }

            // An existing FaultException<ExceptionDetail> is passed on with its own detail and
            // action.
            FaultException<ExceptionDetail> faultEx = (FaultException<ExceptionDetail>)error;
            MessageFault msgFault = faultEx.CreateMessageFault();
            fault = System.ServiceModel.Channels.Message.CreateMessage(version, msgFault, FaultAction(faultEx.Action));
        }

        /// <summary>
        /// Mono's duplex client (the management service's callers) hands a message to the waiting call only
        /// when its Action is the operation's reply action; a fault under its own action is dropped there and
        /// the call times out. Under Mono the fault goes out under the reply action; .NET keeps the fault's own.
        /// </summary>
        private static string FaultAction(string faultAction)
        {
            OperationContext context = OperationContext.Current;
            if (Type.GetType("Mono.Runtime") == null || context == null || context.EndpointDispatcher == null)
            {
                return faultAction;
            }
            foreach (DispatchOperation operation in context.EndpointDispatcher.DispatchRuntime.Operations)
            {
                if (operation.Action == context.IncomingMessageHeaders.Action && !string.IsNullOrEmpty(operation.ReplyAction))
                {
                    return operation.ReplyAction;
                }
            }
            return faultAction;
        }

        /// <summary>
        /// Returning false leaves WCF's default handling in place, which can abort the session and
        /// instance context.
        /// </summary>
        public bool HandleError(Exception error)
        {
            //Any exceptions left unhandled should be flagged as an Exception that needs to be dealt with internally.
            //This method dealt with trapping all unhandled error.
            return false;
        }
        #endregion

    }
}
