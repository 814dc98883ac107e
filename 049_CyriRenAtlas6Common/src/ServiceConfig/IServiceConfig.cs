/*
 * Defines the contracts for per-platform service settings. IServiceConfig holds the settings that
 * every service shares, and IniRead and IniWrite move them to and from a named section of an
 * AtlasSetupIni. Each platform interface extends it with its own values. IServiceConfigDB and
 * IServiceConfigOLAP go through IServiceConfigData, which adds server and database names and a
 * write-only connection string. Only IServiceConfig and IServiceConfigAX carry the ServiceContract
 * attribute.
 */
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using System;
using System.ServiceModel;

namespace CyriRen.Atlas6.Common.ServiceConfig
{
    [ServiceContract]
    public interface IServiceConfig
    {
        ConnectionSettings ConnectionSettings { get; set; }
        string DataPlatform { get; set; }
        Guid Id { get; set; }

        void IniRead(AtlasSetupIni iniFile, string section);
        void IniWrite(AtlasSetupIni iniFile, string section);

        string InstanceName { get; set; }
        string LabelPath { get; set; }
        string LicensingServerName { get; set; }
        string LicensingServerPort { get; set; }
        bool LoggingEnabled { get; set; }
        string LogPath { get; set; }
        string ServerName { get; set; }
        string ServerPath { get; set; }
        /// <summary>
        /// Write-only, so code holding only this interface can assign the service but cannot read
        /// it back.
        /// </summary>
        Service Service { set; }
        string ServicePath { get; set; }
        string ServicePort { get; set; }
        bool UploadEnabled { get; set; }
        bool AuthenticationRequired { get; set; }
        bool SaveCache { get; set; }
    }
    [ServiceContract]
    public interface IServiceConfigAX : IServiceConfig
    {
        string AXServerName { get; set; }
        string AXServerPort { get; set; }
    }
    public interface IServiceConfigCRM : IServiceConfig
    {
        string DiscoveryUri { get; set; }
        string OrganisationUri { get; set; }
    }

    /// <summary>
    /// Listing IServiceConfig again is redundant, because IServiceConfigData already extends it,
    /// and C# merges both into one base.
    /// </summary>
    public interface IServiceConfigDB : IServiceConfigData, IServiceConfig
    {
        string AtlasProjectName { get; set; }
    }
    public interface IServiceConfigData : IServiceConfig
    {
        /// <summary>
        /// Write-only like Service, so this interface gives no way to read the string back.
        /// </summary>
        string ConnectionString { set; }
        string DBServerName { get; set; }
        string DatabaseName { get; set; }
    }
    public interface IServiceConfigHubSpot : IServiceConfig
    {
        string ApiKey { get; set; }
        string PortalId { get; set; }
        string DailyRefreshTime { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from zero or a default date; the two int?
        /// members below work the same way.
        /// </summary>
        DateTime? LastRefreshTime { get; set; }
        int? LastRefreshDuration { get; set; }
        int? IncrementalRefreshPeriod { get; set; }
        bool ForceDataRefresh { get; set; }
    }
    public interface IServiceConfigOData : IServiceConfig
    {
        string Url { get; set; }
        string ClientId { get; set; }
        string Authority { get; set; }
        string Resource { get; set; }
        int? UploadBatchSize { get; set; }
    }
    public interface IServiceConfigOLAP : IServiceConfigData, IServiceConfig
    {
        string CubeName { get; set; }
    }
}
