/*
 * Adds the AOS server name and port, both kept as text, to the common settings. They can be filled
 * from the property dictionary at construction, from an AxService descriptor through the Service
 * setter, or from an ini section. IniWrite saves them back to an ini section.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.ServiceConfig
{
    /// <summary>
    /// Settings for a Dynamics AX service: the AOS server name and port on top of the common fields.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class ServiceConfigAX : ServiceConfigBase, IServiceConfigAX
    {
        public ServiceConfigAX(IDictionary<string, string> properties, DataPlatform dataPlatform) : base(properties, dataPlatform)
        {
            // The base constructor has already run when these properties are read.
            AXServerName = PropertyStringGet("AXServerName");
            AXServerPort = PropertyStringGet("AXServerPort");
        }

        [DataMember]
        public string AXServerName { get; set; }

        [DataMember]
        public string AXServerPort { get; set; }

        public override Service Service
        {
            set
            {
                ServiceBase = value;
                // Any Service that is not an AxService makes this cast throw InvalidCastException.
                AXServerName = ((AxService)value).BackendServerName;
                // The numeric port is stored in its string form.
                AXServerPort = ((AxService)value).BackendPort.ToString();
            }
        }

        public override void IniRead(AtlasSetupIni iniFile, string section)
        {
            // The base class reads the common keys first, then the AX keys are read from the same
            // section.
            base.IniRead(iniFile, section);
            AXServerName = iniFile.IniReadValue(section, "AXServerName");
            AXServerPort = iniFile.IniReadValue(section, "AXServerPort");
        }

        public override void IniWrite(AtlasSetupIni iniFile, string section)
        {
            base.IniWrite(iniFile, section);
            // These key names match the ones IniRead uses, so a write followed by a read restores
            // both values.
            iniFile.IniWriteValue(section, "AXServerName", AXServerName);
            iniFile.IniWriteValue(section, "AXServerPort", AXServerPort);
        }
    }
}
