/*
 * Adds a cube name to the database settings from ServiceConfigData. It is filled after the server
 * and database names in the dictionary, Service and INI paths.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.ServiceConfig
{
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class ServiceConfigOLAP : ServiceConfigData, IServiceConfigOLAP
    {
        public ServiceConfigOLAP(IDictionary<string, string> properties, DataPlatform dataPlatform) : base(properties, dataPlatform)
        {
            CubeName = PropertyStringGet("CubeName");
        }

        [DataMember]
        public string CubeName { get; set; }

        public override Service Service
        {
            set
            {
                ServiceBase = value;
                // The backend server, database and cube names come from the OlapService. A value
                // of another type fails the cast with InvalidCastException.
                DBServerName = ((OlapService)value).BackendServerName;
                DatabaseName  = ((OlapService)value).BackendDatabaseName;
                CubeName = ((OlapService)value).BackendCubeName;
            }
        }

        public override void IniRead(AtlasSetupIni iniFile, string section)
        {
            base.IniRead(iniFile, section);
            // The inherited server and database keys are read by the base call first.
            CubeName = iniFile.IniReadValue(section, "CubeName");
        }

        public override void IniWrite(AtlasSetupIni iniFile, string section)
        {
            base.IniWrite(iniFile, section);
            iniFile.IniWriteValue(section, "CubeName", CubeName);
        }
    }
}
