/*
 * Wraps a ServiceController for one Atlas data service whose name is built from the config's
 * instance name and data platform. The constructor attaches to the service on the configured
 * machine, or on the local one, and reads its status once, so a missing or inaccessible service
 * throws there. Start and stop requests poll with growing sleeps until the target status is
 * reached or the retries run out, then throw a service-specific exception. Callers can compare
 * ServiceStatus text against StatusRunning and StatusStopped.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Exceptions;
using CyriRen.Atlas6.Common.ServiceConfig;

namespace CyriRen.Atlas6.ServerServiceLibrary.Resources
{
  public delegate void ServerServiceControllerServiceStatus();
  public delegate void ServerServiceControllerErrorMessage(string message);

  public class ServerServiceController
  {
    public static readonly string StatusRunning = "Running";
    public static readonly string StatusStopped = "Stopped";

    private string _serviceName = string.Empty;
    private ServiceController _serviceController;
    /// <summary>
    /// This is the base wait in milliseconds; poll n sleeps n times this value, so eight polls wait
    /// at most 15 × (1+2+…+8) = 540 seconds.
    /// </summary>
    private const int STARTSTOPSDELAY = 15000;
    private const int STARTSTOPRETRIES = 8;

    public ServerServiceController(IServiceConfig serviceConfig)
    {
      _serviceName = ServiceUtils.DataServiceName(serviceConfig.InstanceName, serviceConfig.DataPlatform);
      try
      {
        // With an empty service name no controller is created, and IsRunning, IsStopped and
        // ServiceStatus then return false or an empty string.
        if (!string.IsNullOrEmpty(ServiceName))
        {
          if (string.IsNullOrEmpty(serviceConfig.ServerName))
            serviceConfig.ServerName = Environment.MachineName;

          AtlasEventLog.Write($"CyriRen.Atlas6.ServerServiceLibrary.Resources.ServerServiceController: attaching to Server =>'{serviceConfig.ServerName}', ServiceName => '{ServiceName}'", EventLogEntryType.Information, AtlasEventLog.EventSource.Atlas6);
          _serviceController = new ServiceController(ServiceName, serviceConfig.ServerName);
          _serviceController.Refresh();

          // test for access to service (or service installed)
          ServiceControllerStatus status = _serviceController.Status;
        }
      }
      catch (Exception)
      {
        _serviceController = null;
        throw;
      }
    }

    #region Properties
    public string ServiceName 
    {
      get { return _serviceName;}
    }
    #endregion

    #region Methods

    /// <summary>
    /// IsRunning and IsStopped read the status cached by the last Refresh, so they do not query the
    /// service again.
    /// </summary>
    public bool IsRunning()
    {
      if (_serviceController != null)
        return _serviceController.Status.Equals(ServiceControllerStatus.Running);
      else
        return false;
    }

    public bool IsStopped()
    {
      if (_serviceController != null)
        return _serviceController.Status.Equals(ServiceControllerStatus.Stopped);
      else
        return false;
    }

    /// <summary>
    /// The status is refreshed and then mapped to text, and an empty string means there is no
    /// controller.
    /// </summary>
    public string ServiceStatus()
    {
      string status = string.Empty;
      if (_serviceController != null)
      {
        _serviceController.Refresh();
        switch (_serviceController.Status)
        {

          case ServiceControllerStatus.ContinuePending:
            status = "Continue Pending";
            break;
          case ServiceControllerStatus.Paused:
            status = "Paused";
            break;
          case ServiceControllerStatus.PausePending:
            status = "Pause Pending";
            break;
          case ServiceControllerStatus.Running:
            status = StatusRunning;
            break;
          case ServiceControllerStatus.StartPending:
            status = "Start Pending";
            break;
          case ServiceControllerStatus.Stopped:
            status = StatusStopped;
            break;
          case ServiceControllerStatus.StopPending:
            status = "Stop Pending";
            break;
        }
      }

      return status;
    }

    public bool StartService()
    {
      _serviceController.Start();
      return WaitForRunning();
    }

    /// <summary>
    /// The loop stops at the first poll that finds Running; with no controller it returns false at
    /// once without waiting.
    /// </summary>
    public bool WaitForRunning()
    {
      bool isRunning = false;
      if (_serviceController != null)
      {
        int attempts = 0;
        while (!isRunning && attempts++ < STARTSTOPRETRIES)
        {
          Thread.Sleep(STARTSTOPSDELAY * attempts);
          _serviceController.Refresh();
          isRunning = IsRunning();
        }
        // Running out of retries throws instead of returning false, so when a controller exists
        // the only normal result is true.
        if (!IsRunning())
        {
          throw new ServiceFailedToStartException(string.Format("CyriRen.Atlas6.ServerServiceLibrary.Resources.ServerServiceController.StopService: failed to start service '{0}' ", ServiceName));
        }
      }

      return isRunning;
    }

    /// <summary>
    /// Nothing happens when there is no controller or when the service reports that it cannot
    /// accept a stop.
    /// </summary>
    public void StopService()
    {
      if ((_serviceController != null) && (_serviceController.CanStop))
      {
        int attempts = 0;
        // Each pass may send Stop and then waits attempts × 15 s before refreshing, so IsStopped
        // in the next test sees the new status.
        while (!IsStopped() && attempts++ < STARTSTOPRETRIES)
        {
          if (!_serviceController.Status.Equals(ServiceControllerStatus.StopPending)) // don't issue another stop request
            if (!_serviceController.Status.Equals(ServiceControllerStatus.StartPending)) // can't stop if starting, wait till we running
              _serviceController.Stop();
          Thread.Sleep(STARTSTOPSDELAY * attempts);
          _serviceController.Refresh();
        }

        if (!IsStopped())
        {
          throw new ServiceFailedToStopException(string.Format("CyriRen.Atlas6.ServerServiceLibrary.Resources.ServerServiceController.StopService: failed to stop service '{0}' ", ServiceName));
        }
      }
    }

    /// <summary>
    /// If StopService throws, no start is attempted.
    /// </summary>
    public void RestartService()
    {
      StopService();
      StartService();
    }
    #endregion
  }
}
