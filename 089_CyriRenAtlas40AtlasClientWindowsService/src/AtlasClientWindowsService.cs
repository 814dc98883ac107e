using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasClientServiceLibrary;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasContracts.Contract;

namespace CyriRen.Atlas40.AtlasClientWindowsService
{
    /// <summary>
    /// The "Atlas Client Service" that the client service application starts and stops: one
    /// AtlasClientService instance on this machine's named pipe, the address and binding the
    /// client service proxy calls, with the connection settings of the active configuration.
    /// </summary>
    public class AtlasClientWindowsService : ServiceBase
    {
        private ServiceHost<AtlasClientService> _atlasClientServiceHost;

        public AtlasClientWindowsService()
        {
            ServiceName = "Atlas Client Service";
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                AtlasConnectionSettings connectionSettings = ClientServiceIO.GetConnectionSettings();
                _atlasClientServiceHost = new ServiceHost<AtlasClientService>(new AtlasClientService(connectionSettings));
                ServiceEndpoint endpoint = _atlasClientServiceHost.AddServiceEndpoint(typeof(IAtlasClientService),
                    ClientService.NamedPipeBinding(connectionSettings), string.Format(AtlasClientService.PIPENAME, MachineInfo.GenerateHash()));
                foreach (OperationDescription od in endpoint.Contract.Operations)
                {
                    // Preserve references as the proxy does, in place of the default serializer.
                    DataContractSerializerOperationBehavior dcsb = od.Behaviors.Find<DataContractSerializerOperationBehavior>();
                    if (dcsb != null)
                    {
                        od.Behaviors.Remove(dcsb);
                    }
                    od.Behaviors.Add(new PreserveReferencesOperationBehavior(od));
                }
                _atlasClientServiceHost.AddErrrHandler(new ErrorHandler());
                _atlasClientServiceHost.Open();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                throw;
            }
        }

        protected override void OnStop()
        {
            if (_atlasClientServiceHost != null)
            {
                _atlasClientServiceHost.Close();
            }
        }
    }
}
