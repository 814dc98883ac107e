/*
 * WCF callback contract with one Signal operation, marked one-way so no reply is awaited.
 */
using System.ServiceModel;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary
{
    public interface IServerCallback
    {
        [OperationContract(IsOneWay = true)]
        void Signal();
    }
}
