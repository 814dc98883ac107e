/*
 * Quartz job that runs one scheduled refresh. The job's data map holds a QuartzRefreshJobData
 * under a single key, and SetJobData must store it before the job fires. Execute reads it back and
 * hands the job's workbooks to the AtlasScheduler.
 */
using System.Windows;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;
using Quartz;
using Quartz.Util;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.QuartzScheduler
{
  /// <summary>
  /// Quartz will not run two instances of this job detail at the same time.
  /// </summary>
  [DisallowConcurrentExecution]
  public class QuartzRefreshJob : IJob
  {
    private const string SCHEDULER_KEY = "Scheduler";


    public System.Threading.Tasks.Task Execute(IJobExecutionContext context)
    {
      QuartzRefreshJobData data = GetJobData(context.JobDetail.JobDataMap);
      // The work runs synchronously, so the task returned below is already complete.
      data.Scheduler.ProcessJobWorkbooks(data.Job, data.Job.Workbooks);
      return System.Threading.Tasks.Task.CompletedTask;
    }


    public static void SetJobData(JobDataMap map, QuartzRefreshJobData data)
    {
      map[SCHEDULER_KEY] = data;
    }
    public static QuartzRefreshJobData GetJobData(JobDataMap map)
    {
      // The as cast gives null if the key holds some other type.
      return map[SCHEDULER_KEY] as QuartzRefreshJobData;
    }
  }


  public class QuartzRefreshJobData
  {
    public AtlasScheduler Scheduler { get; }
    public RefreshJobViewModel Job { get; }


    public QuartzRefreshJobData(AtlasScheduler scheduler, RefreshJobViewModel job)
    {
      Scheduler = scheduler;
      Job = job;
    }
  }
}
