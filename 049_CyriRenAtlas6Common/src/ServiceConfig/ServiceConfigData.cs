/*
 * Base for configurations that point at a database server, adding the server and database names to
 * the shared settings. They can be set from the property dictionary, from an INI section, or by
 * assigning a connection string that a platform-specific builder from ConnectionStringFactory
 * takes apart. ServiceConfigDB and ServiceConfigOLAP build on it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.ConnectionString;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common.ServiceConfig
{
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public abstract class ServiceConfigData : ServiceConfigBase, IServiceConfigData
    {
        protected ServiceConfigData(IDictionary<string, string> properties, DataPlatform dataPlatform) : base(properties, dataPlatform)
        {
            DBServerName                       = PropertyStringGet("DBServerName");
            DatabaseName                     = PropertyStringGet("DatabaseName");
        }

        [DataMember]
        public string DBServerName { get; set; }
        
        [DataMember]
        public string DatabaseName { get; set; }

        public string ConnectionString
        {
            set
            {
                // Write-only: the string is parsed for the current DataPlatform, which must name a
                // DataPlatform enum member or Enum.Parse throws.
                IConnectionString connStrBuilder = ConnectionStringFactory.Create(value, (DataPlatform) Enum.Parse(typeof(DataPlatform), DataPlatform));

                // When the factory returns null, the existing server and database names are left
                // unchanged.
                if (connStrBuilder != null)
                {
                    DBServerName   = connStrBuilder.DBServerName;
                    DatabaseName = connStrBuilder.DatabaseName;
                }
            }
        }

        public override void IniRead(AtlasSetupIni iniFile, string section)
        {
            base.IniRead(iniFile, section);
            // Read from the same section after the common keys.
            DBServerName = iniFile.IniReadValue(section, "DBServerName");
            DatabaseName = iniFile.IniReadValue(section, "DatabaseName");
        }

        public override void IniWrite(AtlasSetupIni iniFile, string section)
        {
            base.IniWrite(iniFile, section);
            iniFile.IniWriteValue(section, "DBServerName", DBServerName);
            iniFile.IniWriteValue(section, "DatabaseName", DatabaseName);
        }
    }
}
