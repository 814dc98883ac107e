/*
 * Holds settings for a server service and controls a Windows service by name through
 * System.ServiceProcess. ServerConfig is a plain settings holder with a few derived values.
 * ServerServiceController wraps one ServiceController, created in the constructor. Each query and
 * start or stop call works on that single instance. When the name is null or empty, no controller
 * exists: the checks return false, the status text is empty and the start and stop calls do
 * nothing.
 */
using System;

using System.ServiceProcess;

namespace CyriRen.Atlas40.ServerServiceResource
{
	/// <summary>
	/// Values are stored as given with no validation, so ports stay strings and are never parsed
	/// here.
	/// </summary>
	public class ServerConfig
	{
	    private string _instanceName;
		
	    /// <summary>
	    /// The backing field is declared further down and starts as an empty string, not null.
	    /// </summary>
	    public string ServerPath
	    {
            get { return _serverPath; }
            set { _serverPath = value; }
	    }

	    public string InstanceName
		{
			get { return _instanceName; }
			set {
                _instanceName = value;
            }
		}

		private string _dataServerName;
		public string DataServerName
		{
			get { return _dataServerName; }
			set {
                _dataServerName = value;
            }
		}

		private string _databaseName;
		public string DatabaseName
		{
			get { return _databaseName; }
			set {
                _databaseName = value;
            }
		}

        private string _axPortNumber;
        public string AXPortNumber
        {
            get { return _axPortNumber; }
            set
            {
                _axPortNumber = value;
            }
        }

        private bool _loggingEnabled;
        public bool LoggingEnabled
        {
            get { return _loggingEnabled; }
            set { _loggingEnabled = value; }
        }

        private string _logPath;
        public string LogPath
        {
            get { return _logPath; }
            set { _logPath = value; }
        }

        private string _labelPath;
        public string LabelPath
        {
            get { return _labelPath; }
            set { _labelPath = value; }
        }
	    
	    private string _servicePort;
	    public string ServicePort
	    {
            get { return _servicePort; }
            set { _servicePort = value; }
	    }

        private bool _webService;
        public bool WebService
        {
            get { return _webService; }
            set { _webService = value; }
        }
        
        private string _dataPlatform = "AX2009";
        public string DataPlatform
        {
            // An empty stored value falls back to "Ax2009", which differs in case from the field's
            // initial "AX2009". Callers comparing the result should allow for either casing.
            get { return (_dataPlatform.Length > 0) ? this._dataPlatform : "Ax2009"; }
            set { _dataPlatform = value; }
        }
        
        private string _servicePath = string.Empty;
        public string ServicePath
        {
            get { return _servicePath; }
            set { _servicePath = value; }
        }
        
        private string _serverPath = string.Empty;

        private string _licensingServerName;
        private string _licensingServerPort;
        private bool _licensingServerEnabled;

        public string LicensingServerName
        {
            get { return _licensingServerName; }
            // Setting either the name or the port recomputes LicensingServerEnabled from that one
            // value alone, so the last setter called wins. For example, name "srv" then port ""
            // leaves it false.
            set { _licensingServerName = value; LicensingServerEnabled = (_licensingServerName.Length > 0); }
        }

        public string LicensingServerPort
        {
            get { return _licensingServerPort; }
            set { _licensingServerPort = value; LicensingServerEnabled = (_licensingServerPort.Length > 0); }
        }

        /// <summary>
        /// Can also be set directly, but a later name or port assignment overwrites it.
        /// </summary>
        public bool LicensingServerEnabled
        {
            get { return _licensingServerEnabled; }
            set { _licensingServerEnabled = value; }
        }
	}
    
    public class ServerServiceController
    {
        /// <summary>
        /// Milliseconds, so each wait is five seconds.
        /// </summary>
        private const int STARTSTOPSDELAY = 5000; // add service startstop delay
        private ServiceController _serviceController;
        private string _serviceName = string.Empty;

        public ServerServiceController(string servicename)
        {
            _serviceName = servicename;
            try
            {
                // With a null or empty name the controller stays null, and every member below
                // treats that as "no service".
                if (_serviceName != null)
                    if (_serviceName.Length > 0)
                    {
                        _serviceController = new ServiceController(_serviceName);
                        _serviceController.Refresh();
                        // Reading Status forces the service to be looked up now. An unknown name
                        // therefore fails in the constructor rather than on first use.
                        ServiceControllerStatus status = _serviceController.Status;
                    }
            }
            catch (Exception)
            {
                // The field is cleared before the exception is rethrown to the caller, so the
                // exception still reaches them.
                _serviceController = null;
                throw;
            }
        }
        
        public bool IsRunning()
        {
            // The status is refreshed first, so the result reflects the current state.
            if (_serviceController != null) _serviceController.Refresh();
            return ( (_serviceController != null) ? _serviceController.Status.Equals(ServiceControllerStatus.Running) : false);
        }

        public bool IsStopped()
        {
            // This also refreshes the status first. A pending state counts as neither running nor
            // stopped.
            if (_serviceController != null) _serviceController.Refresh();
            return ( (_serviceController != null) ? _serviceController.Status.Equals(ServiceControllerStatus.Stopped) : false );
        }

        public string ServiceStatus()
        {
            // Stays empty when there is no controller. Each of the seven ServiceControllerStatus
            // values maps to its own text.
            string _sServiceStatus = string.Empty;
            if (_serviceController != null)
            {
                _serviceController.Refresh();
                switch( _serviceController.Status )
                {
                    case ServiceControllerStatus.ContinuePending:
                        _sServiceStatus = @"Continue Pending";
                        break;
                    case ServiceControllerStatus.Paused:
                        _sServiceStatus = @"Paused";
                        break;
                    case ServiceControllerStatus.PausePending:
                        _sServiceStatus = @"Pause Pending";
                        break;
                    case ServiceControllerStatus.Running:
                        _sServiceStatus = @"Running";
                        break;
                    case ServiceControllerStatus.StartPending:
                        _sServiceStatus = @"Start Pending";
                        break;
                    case ServiceControllerStatus.Stopped:
                        _sServiceStatus = @"Stopped";
                        break;
                    case ServiceControllerStatus.StopPending:
                        _sServiceStatus = @"Stop Pending";
                        break;
                }
            }
            return _sServiceStatus;
        }

        public void StartService()
        {
            if (_serviceController != null)
            {
                _serviceController.Start();
                // Start does not wait for Running. The fixed five-second pause is all the settling
                // time callers get, so IsRunning may still be false afterwards.
                System.Threading.Thread.Sleep(STARTSTOPSDELAY);
            }
        }

        public void StopService()
        {
            // A service that reports it cannot stop is left as it is, and the method returns at
            // once.
            if (_serviceController != null && _serviceController.CanStop)
            {
                // The first check uses the status cached by the last Refresh. Later passes see the
                // status refreshed at the end of each pass.
                while (_serviceController.Status != ServiceControllerStatus.Stopped)
                {
                    // Stop is only requested when no transition is under way. While a stop or
                    // start is pending, the loop just waits and checks again.
                    if (_serviceController.Status.Equals(ServiceControllerStatus.StopPending) == false &&
                     _serviceController.Status.Equals(ServiceControllerStatus.StartPending) == false)
                    {
                        _serviceController.Stop();
                    }
                    System.Threading.Thread.Sleep(STARTSTOPSDELAY);
                    // Without this refresh the cached Status would never change, and the loop
                    // could not see the service reach Stopped.
                    _serviceController.Refresh();
                }
            }
        }

        /// <summary>
        /// StopService returns only once the service is Stopped (or cannot be stopped), so Start is
        /// then called on a halted service.
        /// </summary>
        public void RestartService()
        {            
                StopService();
                StartService();
        }
    }
}
