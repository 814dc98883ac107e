/*
 * Shared base for Atlas service hosts that reads the service configuration and talks to the
 * management service. The three-argument constructor loads the config from the service directory,
 * copies its id, upload flag and cache flag, and builds a Unity container that maps
 * IManagementService to ManagementResilientProxy. GetManagementServiceProxy resolves a new proxy
 * per call, bound to the licensing server name and port set by SetManagementService, and callers
 * close it with CloseMangementServiceProxy. SetManagementService also writes that name and port
 * into Config.xml beside the entry assembly. Event handlers and several operations default to
 * throwing NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.LicensingUtilities;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Contracts.Proxy;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using Unity;
using Unity.Injection;
using Unity.Resolution;

namespace CyriRen.Atlas6.CommonServer
{
    public abstract class ServiceBase : IAdministrativeService, ICommonServerService, IManagementEvents
    {
        protected const string SERVER_CONFIG_FILENAME = "Config.xml";

        protected const string ATLAS_CONFIGURATION_NODE = "AtlasConfiguration";

        protected const string LICENSE_SERVER_NODE = "LicensingServer";

        protected const string LICENSE_SERVER_NAME_ATTRIBUTE = "name";

        protected const string LICENSE_SERVER_PORT_ATTRIBUTE = "port";

        private readonly string _serviceName;
        private readonly string _portNumber;
        private readonly string _serviceDir;

        /// <summary>
        /// Leaves the names, ServiceId and Container unset; Container has to be assigned before
        /// GetManagementServiceProxy is used.
        /// </summary>
        protected ServiceBase()
        {
        }

        protected ServiceBase(string serviceName, string portNumber, string serviceDir)
        {
            _serviceName = serviceName;
            _portNumber = portNumber;
            _serviceDir = serviceDir;
            // Needs _serviceDir assigned first, because GetServerConfig loads from it.
            IServiceConfig config = GetServerConfig();
            ServiceId = config.Id;
            UploadEnable = config.UploadEnabled;               
            SaveCache = config.SaveCache;
            Container = new UnityContainer();
            Container.RegisterType<IManagementService, ManagementResilientProxy>();
        }

        public IUnityContainer Container { get; set; }

        protected string LicensingServerName { get; set; }

        protected string LicensingServerPort { get; set; }

        protected Guid ServiceId { get; set; }

        protected string PortNumber => _portNumber;

        protected string ServiceName => _serviceName;

        /// <summary>
        /// Resolves a fresh proxy on each call, passing this service as proxyReference along with
        /// the current licensing server name and port; the optional credentials default to null.
        /// </summary>
        protected IManagementService GetManagementServiceProxy(string proxyUserName = null,
            string proxyDomain = null, string proxyPassword = null)
        {
            return Container.Resolve<IManagementService>(
                new ParameterOverride("proxyReference", this),
                new ParameterOverride("licensingServerName", LicensingServerName),
                new ParameterOverride("licensingServerPort", LicensingServerPort),
                new ParameterOverride("domain", new InjectionParameter<string>(proxyDomain)),
                new ParameterOverride("userName", new InjectionParameter<string>(proxyUserName)),
                new ParameterOverride("password", new InjectionParameter<string>(proxyPassword)));
        }

        /// <summary>
        /// Casts to ResilientProxy&lt;ManagementClient, IManagementService&gt; to close the proxy,
        /// so any other IManagementService implementation throws InvalidCastException; null is
        /// ignored.
        /// </summary>
        protected void CloseMangementServiceProxy(IManagementService proxy)
        {
            if (proxy != null)
            {
                ((ResilientProxy<ManagementClient, IManagementService>)proxy).CloseProxy();
            }
        }

        public virtual DataPlatform GetDataPlatform()
        {
            throw new NotImplementedException();
        }

        public virtual void MarkUserAsInvalid(Guid clientSessionId)
        {
            throw new NotImplementedException();
        }

        public virtual List<LicenseSession> GetValidUsers()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Updates the licensing server only when it is unset or has changed: the name is compared
        /// ignoring case and the port as an invariant string. With "LICSRV" and "8080" stored,
        /// ("licsrv", 8080) does nothing, while ("licsrv", 8081) updates both values and rewrites
        /// the file.
        /// </summary>
        public void SetManagementService(string serverName, int port)
        {
            if (string.IsNullOrEmpty(LicensingServerName) || string.IsNullOrEmpty(LicensingServerPort) ||
                !LicensingServerName.Equals(serverName, StringComparison.InvariantCultureIgnoreCase) ||
                !LicensingServerPort.Equals(port.ToString(CultureInfo.InvariantCulture)))
            {
                // The in-memory values change before the file is read, so they stay updated even
                // if loading or saving Config.xml throws.
                LicensingServerName = serverName;
                LicensingServerPort = port.ToString(CultureInfo.InvariantCulture);
                string configFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), SERVER_CONFIG_FILENAME);
                XDocument doc = XDocument.Load(configFile);
                // On an XDocument, Element matches only the root, so a root not named
                // AtlasConfiguration leaves the document unchanged, though it is still saved.
                XElement node = doc.Element(ATLAS_CONFIGURATION_NODE);
                if (node != null)
                {
                    XElement licenseServerNode = node.Element(LICENSE_SERVER_NODE);
                    if (licenseServerNode == null)
                    {
                        // if it doesn't exist add it
                        licenseServerNode = new XElement(LICENSE_SERVER_NODE);
                        node.Add(licenseServerNode);
                    }
                    licenseServerNode.SetAttributeValue(LICENSE_SERVER_NAME_ATTRIBUTE, LicensingServerName);
                    licenseServerNode.SetAttributeValue(LICENSE_SERVER_PORT_ATTRIBUTE, LicensingServerPort);
                }
                doc.Save(configFile);
            }
        }

        public virtual void ClearCache()
        {
            throw new NotImplementedException();
        }

        public string GetServiceName()
        {
            return ServiceName;
        }

        /// <summary>
        /// Persists through Config.Save only; ServiceId and the flags already read by the
        /// constructor are not refreshed.
        /// </summary>
        public void UpdateConfig(IServiceConfig config)
        {
            Config.Save(config);
        }

        /// <summary>
        /// Loads from the service directory on each call; the constructor reads it once at startup.
        /// </summary>
        public IServiceConfig GetServerConfig()
        {
            return Config.Load(_serviceDir);
        }

        public bool UploadEnable { get; set; }

        public bool SaveCache { get; set; }

        public virtual void OnOnlineUserListChanged(List<CyriRen.Atlas6.Common.LicensingUtilities.User> onlineUsers)
        {
            throw new NotImplementedException();
        }

        public virtual void OnErrorMsg(string errorMsg)
        {
            throw new NotImplementedException();
        }

        public virtual void OnInfoMsg(string infoMsg)
        {
            throw new NotImplementedException();
        }

        public virtual void OnLicensePoolChange(List<LicensePoolLicense> licensePool)
        {
            throw new NotImplementedException();
        }

        public virtual void OnDesignerConcurrentUserCountChange(int count)
        {
            throw new NotImplementedException();
        }

        public virtual void OnDesignerMaxConcurrentUserLimitChange(int max)
        {
            throw new NotImplementedException();
        }

        public virtual void OnRuntimeConcurrentUserCountChange(int count)
        {
            throw new NotImplementedException();
        }

        public virtual void OnRuntimeMaxConcurrentUserLimitChange(int max)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unlike the neighbouring handlers, this one and the next two are not virtual, so a
        /// derived class cannot override them and they throw whenever called.
        /// </summary>
        public void OnMobileConcurrentUserCountChange(int count)
        {
            throw new NotImplementedException();
        }

        public void OnMobileMaxConcurrentUserLimitChange(int max)
        {
            throw new NotImplementedException();
        }

        public void OnServicesLicenseUpdated(List<Server> services)
        {
            throw new NotImplementedException();
        }

        public virtual void OnForceDisconnectByOtherUser(string clientSessionId, string userName)
        {
            throw new NotImplementedException();
        }
    }
}
