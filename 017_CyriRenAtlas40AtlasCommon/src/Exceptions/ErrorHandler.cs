using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace CyriRen.Atlas40.AtlasCommon.Exceptions
{
    /// <summary>
    /// Error handler the Atlas 4.0 service hosts add to every channel dispatcher: an exception
    /// that is not already a fault reaches the client as FaultException&lt;ExceptionDetail&gt;
    /// carrying its message, instead of faulting the channel.
    /// </summary>
    public class ErrorHandler : IErrorHandler
    {
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is FaultException) return;

            FaultException<ExceptionDetail> faultException = new FaultException<ExceptionDetail>(new ExceptionDetail(error), new FaultReason(error.Message));
            MessageFault messageFault = faultException.CreateMessageFault();
            fault = Message.CreateMessage(version, messageFault, faultException.Action);
        }

        public bool HandleError(Exception error)
        {
            return false;
        }
    }
}
