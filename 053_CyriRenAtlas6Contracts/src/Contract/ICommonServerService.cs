/*
 * Server contract with one operation, GetDataPlatform, taking no session; IAtlasServerService
 * inherits it.
 */
using System.ServiceModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Contracts.Contract
{
    [ServiceContract]
    public interface ICommonServerService
    {
        [OperationContract]
        DataPlatform GetDataPlatform();
    }
}
