/*
 * Extends the shared service settings with HubSpot access and refresh-schedule values. These are
 * an API key, a portal id, a daily refresh time, the last refresh time and duration, an
 * incremental refresh period and a force-refresh flag. Each value can come from the property
 * dictionary, a HubSpotService object or an INI section, always after the base class has set the
 * common fields. IniWrite stores them after the base keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.ServiceConfig
{    
    [DataContract(Namespace = "http://schemas.vendor.example/Atlas6")]
    public class ServiceConfigHubSpot : ServiceConfigBase, IServiceConfigHubSpot
    {
        public ServiceConfigHubSpot(IDictionary<string, string> properties, DataPlatform dataPlatform) : base(properties, dataPlatform)
        {
            ApiKey = PropertyStringGet("ApiKey");
            PortalId = PropertyStringGet("PortalId");
            // Kept as raw text; no parsing is done here.
            DailyRefreshTime = PropertyStringGet("DailyRefreshTime");
            // The typed helpers return null for missing or unparsable text, so the last refresh
            // time, the duration and the period stay unset rather than zero. ForceDataRefresh is
            // false unless its text parses as true.
            LastRefreshTime = PropertyDateTimeNullableGet("LastRefreshTime");
            LastRefreshDuration = PropertyIntNullableGet("LastRefreshDuration");
            IncrementalRefreshPeriod = PropertyIntNullableGet("IncrementalRefreshPeriod");
            ForceDataRefresh = PropertyBoolGet("ForceDataRefresh");
        }

        [DataMember]
        public string ApiKey { get; set; }
        
        [DataMember]
        public string PortalId { get; set; }

        [DataMember]
        public string DailyRefreshTime { get; set; }

        [DataMember]
        public DateTime? LastRefreshTime { get; set; }

        [DataMember]
        public int? LastRefreshDuration { get; set; }

        [DataMember]
        public int? IncrementalRefreshPeriod { get; set; }

        [DataMember]
        public bool ForceDataRefresh { get; set; }

        public override Service Service
        {
            set
            {
                // Common fields come first; each cast below throws InvalidCastException when the
                // value is not a HubSpotService.
                ServiceBase = value;
                ApiKey = ((HubSpotService)value).ApiKey;
                PortalId = ((HubSpotService)value).PortalId;
                DailyRefreshTime = ((HubSpotService)value).DailyRefreshTime;
                LastRefreshTime = ((HubSpotService)value).LastRefreshTime;
                LastRefreshDuration = ((HubSpotService)value).LastRefreshDuration;
                IncrementalRefreshPeriod = ((HubSpotService)value).IncrementalRefreshPeriod;
                ForceDataRefresh = ((HubSpotService)value).ForceDataRefresh;
            }
        }

        public override void IniRead(AtlasSetupIni iniFile, string section)
        {
            base.IniRead(iniFile, section);
            ApiKey = iniFile.IniReadValue(section, "ApiKey");
            PortalId = iniFile.IniReadValue(section, "PortalId");
            DailyRefreshTime = iniFile.IniReadValue(section, "DailyRefreshTime");
            // Nullable readers are used for the time and the two counts, and ForceDataRefresh
            // defaults to false when the key is missing.
            LastRefreshTime = iniFile.IniReadDateTimeNullableValue(section, "LastRefreshTime");
            LastRefreshDuration = iniFile.IniReadIntNullableValue(section, "LastRefreshDuration");
            IncrementalRefreshPeriod = iniFile.IniReadIntNullableValue(section, "IncrementalRefreshPeriod");
            ForceDataRefresh = iniFile.IniReadBoolValue(section, "ForceDataRefresh", false);
        }

        public override void IniWrite(AtlasSetupIni iniFile, string section)
        {
            base.IniWrite(iniFile, section);
            iniFile.IniWriteValue(section, "ApiKey", ApiKey);
            iniFile.IniWriteValue(section, "PortalId", PortalId);
            iniFile.IniWriteValue(section, "DailyRefreshTime", DailyRefreshTime);
            // The nullable and boolean values are passed to IniWriteValue as typed values rather
            // than strings.
            iniFile.IniWriteValue(section, "LastRefreshTime", LastRefreshTime);
            iniFile.IniWriteValue(section, "LastRefreshDuration", LastRefreshDuration);
            iniFile.IniWriteValue(section, "IncrementalRefreshPeriod", IncrementalRefreshPeriod);
            iniFile.IniWriteValue(section, "ForceDataRefresh", ForceDataRefresh);
        }
    }
}
