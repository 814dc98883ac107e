/*
 * A schedulable job: its id, its trigger settings, and a Quartz job builder.
 */
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using Quartz;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job
{
    public interface IQuartzJob
    {
        string Id { get; }

        Trigger GetTrigger();

        JobBuilder CreateJobBuilder();

    }
}
