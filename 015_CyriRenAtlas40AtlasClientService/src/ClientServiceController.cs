//
//  ClientServiceController.cs - verify service state and control.
//
//*****************************************************************************
using System;
using System.ServiceProcess;
using CyriRen.Atlas40.AtlasContracts;
using CyriRen.Atlas40.AtlasCommon;
using System.ServiceModel;

namespace CyriRen.Atlas40.AtlasClientServiceApp {
    /// <summary>
    ///  Controller class for the Client Service.
    /// </summary>
    public static class ClientServiceController {
        /// <summary>
        /// Shared by every method in this class; it is created once and is never replaced or
        /// disposed.
        /// </summary>
        private static ServiceController _myServiceController;

        /// <summary>
        /// Service controller initialization.
        /// </summary>
        public static void Initialize() {
            if (_myServiceController == null) { 
                _myServiceController = new ServiceController();
                // set the service properties
                _myServiceController.ServiceName = @"Atlas Client Service";
                // Refresh clears cached status so the first Status read queries the service
                // control manager.
                _myServiceController.Refresh();
            }
        }

        /// <summary>
        /// Determine if service is running.
        /// </summary>
        /// <returns>bool</returns>
        public static bool IsServiceRunning() {
            bool serviceStarted = false;
            if (_myServiceController == null) { Initialize(); }            
            
            // Status is re-read on each call; an uninstalled service raises
            // InvalidOperationException, which is reported as not running.
            try {
                // check the service status
                _myServiceController.Refresh();
                serviceStarted = (_myServiceController.Status.Equals(ServiceControllerStatus.Running));
            }
            catch (InvalidOperationException) {
                // if not found, assume the service is stopped.
                serviceStarted = false;
            }
            catch (Exception ex) {
                // Any other failure is wrapped, so callers see the method name in the outer
                // exception and the cause in InnerException.
                throw new Exception("ClientServiceController.IsServiceRunning", ex);
            }
            return serviceStarted;
        }

        /// <summary>
        /// Start the Atlas Client Service (if not already started)
        /// </summary>
        /// <returns>Instance of the currently executing ServiceController.</returns>
        public static ServiceController StartService() {
            if (_myServiceController == null) { Initialize(); }
            // Start does not wait for the Running state and throws if the service is already
            // running or cannot be found.
            _myServiceController.Start();
            return _myServiceController;
        }

        /// <summary>
        /// Stop the Atlas Client Service if is running.
        /// </summary>
        /// <returns>Instance of the current ServiceController</returns>
        public static ServiceController StopService() {
            // The running check also initializes the controller, so Stop is only called on a
            // running service.
            if (IsServiceRunning()) { _myServiceController.Stop(); }
            return _myServiceController;
        }

        /// <summary>
        /// Determine if the Atlas Server Service is running
        /// </summary>
        /// <returns>Always false</returns>
        public static bool IsServerServiceAlive() {
            bool serviceAlive = false;
            if (_myServiceController == null) { Initialize(); }
            ServiceControllerStatus currentStatus = _myServiceController.Status;

            return serviceAlive;
        }
    }
}
