/*
 * Extends the shared service settings with an OData endpoint URL, ClientId, Authority and Resource
 * strings, and an optional upload batch size. The values come from the property dictionary, an
 * ODataService object or an INI section after the base class has set the common fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.ServiceConfig
{    
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class ServiceConfigOData : ServiceConfigBase, IServiceConfigOData
    {
        public ServiceConfigOData(IDictionary<string, string> properties, DataPlatform dataPlatform) : base(properties, dataPlatform)
        {
            Url = PropertyStringGet("Url");
            ClientId = PropertyStringGet("ClientId");
            Authority = PropertyStringGet("Authority");
            Resource = PropertyStringGet("Resource");
            // UploadBatchSize is replaced only when the key parses as an int; a missing or
            // non-numeric value leaves the current value in place.
            var uploadBatchSize = PropertyIntNullableGet("UploadBatchSize");
            UploadBatchSize = uploadBatchSize.HasValue ? uploadBatchSize : UploadBatchSize;
        }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string Authority { get; set; }

        [DataMember]
        public string Resource { get; set; }

        [DataMember]
        public int? UploadBatchSize { get; set; }

        public override Service Service
        {
            set
            {
                // Common fields come first; the casts throw InvalidCastException unless the value
                // is an ODataService.
                ServiceBase = value;
                Url = ((ODataService)value).Url;
                ClientId = ((ODataService)value).ClientId;
                Authority = ((ODataService)value).Authority;
                Resource = ((ODataService)value).Resource;
                UploadBatchSize = ((ODataService)value).UploadBatchSize;
            }
        }

        public override void IniRead(AtlasSetupIni iniFile, string section)
        {
            base.IniRead(iniFile, section);
            Url = iniFile.IniReadValue(section, "Url");
            ClientId = iniFile.IniReadValue(section, "ClientId");
            Authority = iniFile.IniReadValue(section, "Authority");
            Resource = iniFile.IniReadValue(section, "Resource");
            // The current batch size is passed as the fallback, so a section without the key keeps
            // whatever value the object already had.
            UploadBatchSize = iniFile.IniReadIntNullableValue(section, "UploadBatchSize", UploadBatchSize);
        }

        public override void IniWrite(AtlasSetupIni iniFile, string section)
        {
            base.IniWrite(iniFile, section);
            iniFile.IniWriteValue(section, "Url", Url);
            iniFile.IniWriteValue(section, "ClientId", ClientId);
            iniFile.IniWriteValue(section, "Authority", Authority);
            iniFile.IniWriteValue(section, "Resource", Resource);
            // The key is written only when a size is set. A later IniRead of this section then
            // falls back to the existing value instead of reading an empty entry.
            if (UploadBatchSize.HasValue)
            {
                iniFile.IniWriteValue(section, "UploadBatchSize", UploadBatchSize);
            }
        }
    }
}
