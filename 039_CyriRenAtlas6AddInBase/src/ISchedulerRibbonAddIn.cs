/*
 * Contract for driving a scheduler from a ribbon: show it, run a profile, list jobs and profiles,
 * add files, read status.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.AddIn.Base
{
    public interface ISchedulerRibbonAddIn
    {
        void ShowScheduler();
        void RunWithProfile(string profileName);
        List<string> GetJobTitles();
        List<string> GetProfileTitles();
        void AddFileToJob(string jobTitle);
        bool IsRunning { get; }
        SchedulerStatusInfo GetStatus();
    }
}
