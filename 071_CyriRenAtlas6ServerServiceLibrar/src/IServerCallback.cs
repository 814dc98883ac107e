/*
 * Defines a one-way Signal callback, so the caller sends it without waiting for a reply.
 */
namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    using System.ServiceModel;

    public interface IServerCallback
    {
        [OperationContract(IsOneWay = true)]
        void Signal();
    }
}
