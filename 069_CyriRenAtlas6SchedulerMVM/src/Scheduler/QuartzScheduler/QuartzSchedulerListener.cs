using System.ServiceModel;
using System.Windows;
using Quartz;
using Quartz.Listener;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.QuartzScheduler
{
  /// <summary>
  /// Forwards Quartz scheduler events to AtlasScheduler; only the overridden events are passed on.
  /// </summary>
  public class QuartzSchedulerListener : SchedulerListenerSupport
  {
    public AtlasScheduler Scheduler { get; set; }


    public QuartzSchedulerListener(AtlasScheduler scheduler)
    {
      Scheduler = scheduler;
    }


    /// <summary>
    /// Both starting and entering standby change the running state shown by the scheduler.
    /// </summary>
    public override void SchedulerStarted()
    {
      Scheduler.OnScheduleStateChanged();
    }
    public override void SchedulerInStandbyMode()
    {
      Scheduler.OnScheduleStateChanged();
    }


    public override void JobPaused(JobKey jobKey)
    {
      Scheduler.OnJobPaused(jobKey);
    }
    public override void JobResumed(JobKey jobKey)
    {
      Scheduler.OnJobResumed(jobKey);
    }
    public override void JobDeleted(JobKey jobKey)
    {
      Scheduler.OnJobDeleted(jobKey);
    }
  }
}
