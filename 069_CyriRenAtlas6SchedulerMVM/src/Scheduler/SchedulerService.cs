/*
 * WCF service that lets other processes drive the scheduler. Callers can queue a file for refresh
 * under a profile, add a file to a named job, list job and profile titles, read the status, and
 * bring the window forward. The two mutating operations share one lock. Any exception is rethrown
 * as a FaultException that carries only the message text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using CyriRen.Atlas6.Contracts.Contract;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
  /// <summary>
  /// A single instance serves every client, and calls may run on several threads at once, which is
  /// why SyncRoot exists.
  /// </summary>
  [ServiceBehavior(
    InstanceContextMode = InstanceContextMode.Single,
    ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class SchedulerService : ISchedulerService
  {
    /// <summary>
    /// Only RefreshFile and AddFileToJob take this lock. The read-only operations do not.
    /// </summary>
    private readonly object SyncRoot = new object();


    public SchedulerService(AtlasScheduler scheduler)
    {
      Scheduler = scheduler;
    }


    #region Core Service
    private AtlasScheduler Scheduler { get; }


    public bool RefreshFile(string fileName, string profileName)
    {
      try
      {
        bool bSuccess = false;
        // TryEnter with no timeout returns at once. If another call holds the lock, this one
        // returns false instead of waiting.
        if (Monitor.TryEnter(SyncRoot))
        {
          try
          {
            // After shutdown nothing is queued and the call reports false.
            if (!Scheduler.IsShutdown)
            {
              Scheduler.AddWorkbooksToQueue(new[] { fileName }, profileName);
              bSuccess = true;
            }
          }
          finally
          {
            Monitor.Exit(SyncRoot);
          }
        }
        return bSuccess;
      }
      catch (Exception ex)
      {
        // The client receives a fault containing only the exception message.
        throw new FaultException(ex.Message);
      }
    }


    public static ServiceHost CreateHost(AtlasScheduler scheduler)
    {
      return SchedulerServiceUtility.CreateHost(new SchedulerService(scheduler));
    }


    private ISchedulerServiceCallback GetCallback()
    {
      // OperationContext.Current is set only while a service operation is running on this thread.
      return OperationContext.Current.GetCallbackChannel<ISchedulerServiceCallback>();
    }
    #endregion Core Service


    #region ISchedulerService Interface
    /// <summary>
    /// Echoes the message back, so a client can check that the service is reachable.
    /// </summary>
    public string Ping(string message)
    {
      return message;
    }


    public void Show()
    {
      Scheduler.ViewService.ActivateWindow();
    }


    public SchedulerStatus GetStatus()
    {
      return Scheduler.Overlay.Status;
    }


    public List<string> GetJobTitles()
    {
      try
      {
        return Scheduler.ScheduledJobs.Select(job => job.Title).ToList();
      }
      catch (Exception ex)
      {
        throw new FaultException(ex.Message);
      }
    }


    public List<string> GetProfileTitles()
    {
      try
      {
        return Scheduler.Profiles.Select(profile => profile.Title).ToList();
      }
      catch (Exception ex)
      {
        throw new FaultException(ex.Message);
      }
    }


    public bool AddFileToJob(string jobTitle, string fileName)
    {
      try
      {
        bool bSuccess = false;
        if (Monitor.TryEnter(SyncRoot))
        {
          try
          {
            RefreshJobViewModel job = Scheduler.FindJob(jobTitle);
            // An unknown job title returns false with no toast.
            if (job != null)
            {
              AtlasScheduler.AddFilesResult addResult = Scheduler.AddFiles(job, new[] { fileName });
              string fileShortName = System.IO.Path.GetFileName(fileName);
              // Added is 0 when the single file is already in the job. The toast in that branch
              // passes true as its second argument.
              if (addResult.Added == 0)
              {
                Scheduler.ViewService.ShowToast($"Workbook already exists in \"{jobTitle}\"\r\n\"{fileShortName}\"",
                  true,
                  () =>
                  {
                    // Clicking the toast brings the window forward and then selects the job.
                    Show();
                    Scheduler.ActiveView = job;
                  });
              }
              else
              {
                Scheduler.ViewService.ShowToast($"Workbook added to \"{jobTitle}\"\r\n\"{fileShortName}\"",
                  false,
                  () =>
                  {
                    Show();
                    Scheduler.ActiveView = job;
                  });
              }
              // With one file, true means the file was new to the job.
              bSuccess = addResult.Added > 0;
            }
          }
          finally
          {
            Monitor.Exit(SyncRoot);
          }
        }
        return bSuccess;
      }
      catch (Exception ex)
      {
        throw new FaultException(ex.Message);
      }
    }
    #endregion ISchedulerService Interface
  }
}
