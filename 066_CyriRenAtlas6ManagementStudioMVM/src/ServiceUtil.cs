/*
 * Starts, stops and restarts Windows services on a given machine through ServiceController,
 * waiting for the target state within a timeout. The public entry points supply the default
 * timeouts and delegate to private overloads that take milliseconds. Exceptions raised while
 * starting or stopping are caught, written to the Atlas event log and broadcast on
 * MessageToken.Error with the exception. A restart stops the service only if it is running and
 * starts it only if it is then stopped, with both steps sharing one time budget.
 */
using System;
using System.ServiceProcess;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.ManagementStudio.MVM
{
    public static class ServiceUtil
    {
        /// <summary>
        /// Values are in milliseconds; the restart default of 60000 equals the start and stop
        /// defaults added together, because one budget covers both steps.
        /// </summary>
        private const int DEFAULT_START_TIMEOUT = 30000;
        private const int DEFAULT_STOP_TIMEOUT = 30000;
        private const int DEFAULT_RESTART_TIMEOUT = 60000;

        public static bool StartService(string serviceName, string machineName)
        {
            return StartService(serviceName, machineName, DEFAULT_START_TIMEOUT);
        }

        public static void StopService(string serviceName, string machineName)
        {
            StopService(serviceName, machineName, DEFAULT_STOP_TIMEOUT);
        }

        public static bool RestartService(string serviceName, string machineName)
        {
            return RestartService(serviceName, machineName, DEFAULT_RESTART_TIMEOUT);
        }

        private static bool StartService(string serviceName, string machineName, int timeoutMilliseconds)
        {
            bool toReturn = true;
            ServiceController service = new ServiceController(serviceName, machineName);
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
            try
            {
                // Start and wait are both inside the try, so a timeout from WaitForStatus is
                // handled like a failed start and yields false.
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception ex)
            {
                toReturn = false;
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementStudio);
                Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage<Exception>(ex, Strings.FailedToStartServiceMessage),
                    Constants.MessageToken.Error);
            }
            return toReturn;
        }

        /// <summary>
        /// Returns nothing, so callers learn of a failed stop only through the log, the Error
        /// message or the service status afterwards. RestartService relies on that status through
        /// CanStart.
        /// </summary>
        private static void StopService(string serviceName, string machineName, int timeoutMilliseconds)
        {
            ServiceController service = new ServiceController(serviceName, machineName);
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
            try
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementStudio);
                Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage<Exception>(ex, Strings.FailedToStopServiceMessage),
                    Constants.MessageToken.Error);
            }
        }

        private static bool RestartService(string serviceName, string machineName, int timeoutMilliseconds)
        {
            // Time already spent stopping is taken off the start timeout: with 60000 ms and a stop
            // that takes 15000 ms, the start waits at most 45000 ms.
            int startTickCount = Environment.TickCount;
            if (CanStop(serviceName, machineName))
            {
                StopService(serviceName, machineName, timeoutMilliseconds);
            }

            int resumeTickCount = Environment.TickCount;
            bool toReturn = false;
            // If the service is in any state other than Stopped here, for instance after a failed
            // stop or while a stop is still pending, no start is attempted and the result is
            // false.
            if (CanStart(serviceName, machineName))
            {
                toReturn = StartService(serviceName, machineName, timeoutMilliseconds - (resumeTickCount - startTickCount));
            }
            return toReturn;
        }

        /// <summary>
        /// True only for Stopped. Pending states such as StartPending or StopPending count as
        /// neither startable nor stoppable, and the status is read once from a fresh controller.
        /// </summary>
        public static bool CanStart(string serviceName, string machineName)
        {
            ServiceController service = new ServiceController(serviceName, machineName);
            return service.Status == ServiceControllerStatus.Stopped;
        }

        public static bool CanStop(string serviceName, string machineName)
        {
            ServiceController service = new ServiceController(serviceName, machineName);
            return service.Status == ServiceControllerStatus.Running;
        }
    }
}
