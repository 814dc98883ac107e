/*
 * Runs the database service library as a Windows service. The constructor builds a display name
 * from the version and two configuration values, and uses that name as the event log source.
 * OnStart builds a first host only to read a port, then hosts a service object created with that
 * port in a second host. The second host swaps the serializer behavior on every operation, adds an
 * error handler and opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.CustomWCFAttributes;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.ServerServiceResource;
using System.Globalization;
using CyriRen.Atlas.DBServiceLibrary;

namespace CyriRen.Atlas.DBWindowsService
{
    public partial class AtlasDBWindowsService : ServiceBase
    {
        private ServiceHost<AtlasDBService> _atlasDBServiceHost;
        private AtlasDBService _atlasDBService;

        public AtlasDBWindowsService()
        {
            InitializeComponent();

            // GetConfigurationValue throws when a key is absent, so construction fails without
            // InstanceName or DataPlatform; for example, instance "main" and platform "sql" give
            // "Atlas <version> SQL MAIN Service".
            string instanceName = ProjectInstaller.GetConfigurationValue("InstanceName").ToUpper(CultureInfo.CurrentCulture);
            string version = AtlasVersion.VersionNumber();
            string dataPlatform = ProjectInstaller.GetConfigurationValue("DataPlatform").ToUpper(CultureInfo.CurrentCulture);
            InstanceName = "Atlas " + version + " " + dataPlatform + " " + instanceName +" Service";
            EventLog.Source = InstanceName;
        }


        protected override void OnStart(string[] args)
        {
            try
            {
                _atlasDBServiceHost = new ServiceHost<AtlasDBService>();
                // The port comes from the first base address of the configured host, so at least
                // one base address must exist.
                _atlasDBService = new AtlasDBService(InstanceName, _atlasDBServiceHost.BaseAddresses[0].Port.ToString());
                // The first host is never opened; it only supplies the port and is closed before
                // the real host is built.
                _atlasDBServiceHost.Close();

                // This host wraps the already created service object, so the object built with the
                // name and port is the one that serves calls.
                _atlasDBServiceHost = new ServiceHost<AtlasDBService>(_atlasDBService);
                foreach (ServiceEndpoint se in _atlasDBServiceHost.Description.Endpoints)
                {
                    foreach (OperationDescription od in se.Contract.Operations)
                    {
                        DataContractSerializerOperationBehavior dcsb = od.Behaviors.Find<DataContractSerializerOperationBehavior>();
                        if (dcsb != null)
                        {
                            // Any default data contract serializer behavior is removed before the
                            // replacement is added, so an operation ends up with only one
                            // serializer behavior.
                            od.Behaviors.Remove(dcsb);
                        }

                        od.Behaviors.Add(new PreserveReferencesOperationBehavior(od));
                    }
                }
                _atlasDBServiceHost.AddErrrHandler(new ErrorHandler());
                _atlasDBServiceHost.Open();
            }
            catch (Exception ex)
            {
                // Rethrowing after logging lets the service controller see the start as failed.
                AtlasEventLog.Write(ex);
                throw;
            }
        }

        protected override void OnStop()
        {
        }


        public string InstanceName { get; set; }
    }
}
