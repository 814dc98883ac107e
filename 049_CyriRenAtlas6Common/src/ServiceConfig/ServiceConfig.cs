/*
 * Picks and builds the settings class for a data platform. Every overload ends in
 * Create(properties, dataPlatform), which switches on the platform's group. Command-line arguments
 * are first parsed into a dictionary whose names match without regard to case. A Service
 * descriptor is applied through the Service setter after the class for its platform has been
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.Common.ServiceConfig
{
    /// <summary>
    /// Builds the settings class of a service from its data platform's family (see
    /// DataPlatforms.DataPlatformGroup).
    /// </summary>
    public static class ServiceConfig
    {
        private const char SettingSeperator = '=';

        public static IServiceConfig Create(DataPlatform dataPlatform)
        {
            // With an empty dictionary, every setting the settings class reads from properties is
            // missing.
            return Create(new Dictionary<string, string>(), dataPlatform);
        }

        public static IServiceConfig Create(IDictionary<string, string> properties, DataPlatform dataPlatform)
        {
            switch (DataPlatforms.DataPlatformGroup(dataPlatform))
            {
                case DataPlatformGroup.AX:
                    return new ServiceConfigAX(properties, dataPlatform);
                case DataPlatformGroup.CRM:
                case DataPlatformGroup.MSDynamicsCRM:
                    return new ServiceConfigCRM(properties, dataPlatform);
                case DataPlatformGroup.DB:
                    return new ServiceConfigDB(properties, dataPlatform);
                case DataPlatformGroup.OLAP:
                    return new ServiceConfigOLAP(properties, dataPlatform);
                case DataPlatformGroup.HubSpot:
                    return new ServiceConfigHubSpot(properties, dataPlatform);
                case DataPlatformGroup.OData:
                    return new ServiceConfigOData(properties, dataPlatform);
                default:
                    // Any group not listed here throws, and the message names the platform.
                    throw new NotSupportedException(string.Format("No service settings for data platform '{0}'", dataPlatform));
            }
        }

        /// <summary>
        /// Command line settings "Name=Value" (names without regard to case); the DataPlatform
        /// setting picks the settings class. Arguments without '=' (commands) are skipped.
        /// </summary>
        public static IServiceConfig Create(IEnumerable<string> arguments)
        {
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // IndexOf > 0 also drops an argument that starts with '=', because it has no name.
            foreach (var argument in arguments.Where(a => a != null && a.IndexOf(SettingSeperator) > 0))
            {
                var index = argument.IndexOf(SettingSeperator);
                // The split happens at the first '=', so "Server=a=b" stores "a=b" under Server.
                // Quotes are trimmed from both ends. A repeated name keeps the last value.
                properties[argument.Substring(0, index)] = argument.Substring(index + 1).Trim('"');
            }

            string dataPlatform;
            // The dictionary ignores case, so "dataplatform=..." is also found.
            if (!properties.TryGetValue("DataPlatform", out dataPlatform))
            {
                throw new ArgumentException("The DataPlatform setting is missing", "arguments");
            }
            // The parse ignores case. An unknown name throws ArgumentException.
            return Create(properties, (DataPlatform)Enum.Parse(typeof(DataPlatform), dataPlatform, true));
        }

        /// <summary>
        /// Settings taken from a service descriptor (the Management Studio's service list).
        /// </summary>
        public static IServiceConfig Create(Service service)
        {
            // The cast needs the built class to derive from ServiceConfigBase, as ServiceConfigAX
            // does.
            var config = (ServiceConfigBase)Create(service.DataPlatform);
            config.Service = service;
            return config;
        }
    }
}
