/*
 * Adapts a refresh job view model to IQuartzJob by forwarding its Id and trigger. The builder
 * targets QuartzRefreshJob and stores the scheduler and the view model in the job data map.
 */
using Quartz;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.QuartzScheduler;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job
{
    public class RefreshJobQuartzJob : IQuartzJob
    {
        public RefreshJobQuartzJob(RefreshJobViewModel job)
        {
            Job = job;
        }

        private RefreshJobViewModel Job { get; }
        public string Id => Job.Id;
        public Trigger GetTrigger()
        {
            return Job.GetTrigger();
        }

        public JobBuilder CreateJobBuilder()
        {
            // Each call makes a new map, so every job detail built carries its own data.
            var jobData = new JobDataMap();
            QuartzRefreshJob.SetJobData(jobData, new QuartzRefreshJobData(Job.Scheduler, Job));
            return JobBuilder.Create<QuartzRefreshJob>()
                .SetJobData(jobData);
        }
    }
}
