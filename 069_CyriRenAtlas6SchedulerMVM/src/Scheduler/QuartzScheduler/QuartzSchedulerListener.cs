/*
 * Forwards Quartz scheduler events to the AtlasScheduler. Start and standby both trigger the same
 * state-change notification, while pause, resume and delete pass the Quartz job key through. Each
 * handler finishes synchronously and returns a completed task. All other events keep the
 * SchedulerListenerSupport defaults.
 */
using System.ServiceModel;
using System.Windows;
using Quartz;
using Quartz.Listener;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.QuartzScheduler
{
  public class QuartzSchedulerListener : SchedulerListenerSupport
  {
    public AtlasScheduler Scheduler { get; set; }


    public QuartzSchedulerListener(AtlasScheduler scheduler)
    {
      Scheduler = scheduler;
    }


    public override System.Threading.Tasks.Task SchedulerStarted(System.Threading.CancellationToken cancellationToken = default)
    {
      Scheduler.OnScheduleStateChanged();
      return System.Threading.Tasks.Task.CompletedTask;
    }
    /// <summary>
    /// Start and standby share one handler, so AtlasScheduler has to read the current scheduler
    /// state itself rather than being told which event occurred.
    /// </summary>
    public override System.Threading.Tasks.Task SchedulerInStandbyMode(System.Threading.CancellationToken cancellationToken = default)
    {
      Scheduler.OnScheduleStateChanged();
      return System.Threading.Tasks.Task.CompletedTask;
    }


    /// <summary>
    /// Only the Quartz JobKey is passed, so OnJobPaused must resolve it to its own job.
    /// </summary>
    public override System.Threading.Tasks.Task JobPaused(JobKey jobKey, System.Threading.CancellationToken cancellationToken = default)
    {
      Scheduler.OnJobPaused(jobKey);
      return System.Threading.Tasks.Task.CompletedTask;
    }
    public override System.Threading.Tasks.Task JobResumed(JobKey jobKey, System.Threading.CancellationToken cancellationToken = default)
    {
      Scheduler.OnJobResumed(jobKey);
      return System.Threading.Tasks.Task.CompletedTask;
    }
    public override System.Threading.Tasks.Task JobDeleted(JobKey jobKey, System.Threading.CancellationToken cancellationToken = default)
    {
      Scheduler.OnJobDeleted(jobKey);
      return System.Threading.Tasks.Task.CompletedTask;
    }
  }
}
