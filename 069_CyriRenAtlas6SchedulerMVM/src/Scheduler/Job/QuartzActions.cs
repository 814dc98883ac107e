/*
 * Turns an IQuartzJob into Quartz scheduling objects. The job key and the trigger key both come
 * from the job's Id, so a job and its trigger share one identity. BuildQuartzTrigger hands the Id
 * and the current local time to the job's own trigger builder.
 */
using System;
using Quartz;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job
{
    public class QuartzActions
    {
        public QuartzActions(IQuartzJob job)
        {
            Job = job;
        }
        private IQuartzJob Job { get; }

        public ITrigger BuildQuartzTrigger()
        {
            return Job.GetTrigger()
                .BuildTrigger(Job.Id, DateTime.Now);
        }

        public IJobDetail BuildQuartzJob()
        {
            return Job
                .CreateJobBuilder()
                .WithIdentity(CreateQuartzJobKey())
                .Build();
        }

        public TriggerKey CreateQuartzTriggerKey()
        {
            return new TriggerKey(Job.Id);
        }

        public JobKey CreateQuartzJobKey()
        {
            return JobKey.Create(Job.Id);
        }
    }
}
