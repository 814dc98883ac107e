/*
 * Extends the shared service settings with the organisation and discovery URIs of a CRM service.
 * It fills them from the property dictionary, a CrmService object or an INI section after the base
 * class has handled the common fields, and IniWrite writes them after the base keys.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.ServiceConfig
{    
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class ServiceConfigCRM : ServiceConfigBase, IServiceConfigCRM
    {
        public ServiceConfigCRM(IDictionary<string, string> properties, DataPlatform dataPlatform) : base(properties, dataPlatform)
        {
            OrganisationUri = PropertyStringGet("OrganisationUri");
            DiscoveryUri = PropertyStringGet("DiscoveryUri");
        }

        [DataMember]
        public string OrganisationUri { get; set; }
        
        [DataMember]
        public string DiscoveryUri { get; set; }

        public override Service Service
        {
            set
            {
                // Common fields come first; the casts below throw InvalidCastException if the
                // value is not a CrmService.
                ServiceBase = value;
                OrganisationUri = ((CrmService)value).OrganizationUri;
                DiscoveryUri = ((CrmService)value).DiscoveryUri;
            }
        }

        public override void IniRead(AtlasSetupIni iniFile, string section)
        {
            // Base keys are read first, then the two URIs from the same section.
            base.IniRead(iniFile, section);
            OrganisationUri = iniFile.IniReadValue(section, "OrganisationUri");
            DiscoveryUri = iniFile.IniReadValue(section, "DiscoveryUri");
        }

        public override void IniWrite(AtlasSetupIni iniFile, string section)
        {
            base.IniWrite(iniFile, section);
            iniFile.IniWriteValue(section, "OrganisationUri", OrganisationUri);
            iniFile.IniWriteValue(section, "DiscoveryUri", DiscoveryUri);
        }
    }
}
