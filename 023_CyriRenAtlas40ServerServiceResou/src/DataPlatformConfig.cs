namespace CyriRen.Atlas40.ServerServiceResource
{
    /// <summary>
    /// Names that tie a data platform to its Windows service: the service's .exe.config file in the
    /// instance folder, and the WCF service and behavior names inside that file.
    /// </summary>
    public class DataPlatformConfig
    {
        private string _configFilename = string.Empty;
        public string ConfigFilename
        {
            get { return _configFilename; }
            set { _configFilename = value; }
        }

        private string _serviceName = string.Empty;
        public string ServiceName
        {
            get { return _serviceName; }
            set { _serviceName = value; }
        }

        private string _behaviorConfiguration = string.Empty;
        public string BehaviorConfiguration
        {
            get { return _behaviorConfiguration; }
            set { _behaviorConfiguration = value; }
        }
    }
}
