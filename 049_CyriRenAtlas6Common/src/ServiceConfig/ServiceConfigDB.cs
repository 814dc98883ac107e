/*
 * Adds an Atlas project name to the database settings from ServiceConfigData. It is read after the
 * server and database names in each of the dictionary, Service and INI paths.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.ServiceConfig
{
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class ServiceConfigDB : ServiceConfigData, IServiceConfigDB
    {
        public ServiceConfigDB(IDictionary<string, string> properties, DataPlatform dataPlatform) : base(properties, dataPlatform)
        {
            AtlasProjectName = PropertyStringGet("AtlasProjectName");
        }

        [DataMember]
        public string AtlasProjectName { get; set; }

        public override Service Service
        {
            set
            {
                ServiceBase = value;
                // The backend server and database names fill the inherited DBServerName and
                // DatabaseName. A value that is not a DbService fails the cast with
                // InvalidCastException.
                DBServerName = ((DbService)value).BackendServerName;
                DatabaseName  = ((DbService)value).BackendDatabaseName;
                AtlasProjectName = ((DbService)value).AtlasProjectName;
            }
        }

        public override void IniRead(AtlasSetupIni iniFile, string section)
        {
            base.IniRead(iniFile, section);
            // The inherited keys, including DBServerName and DatabaseName, are read by the base
            // call first.
            AtlasProjectName = iniFile.IniReadValue(section, "AtlasProjectName");
        }

        public override void IniWrite(AtlasSetupIni iniFile, string section)
        {
            base.IniWrite(iniFile, section);
            iniFile.IniWriteValue(section, "AtlasProjectName", AtlasProjectName);
        }
    }
}
