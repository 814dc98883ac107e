using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Home
{
    /// <summary>
    /// Represents an upcoming job listing for the home screen.
    /// </summary>
    public class UpcomingJobItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Wraps the job itself, so displayed times come from the live job rather than a copy.
        /// </summary>
        public RefreshJobViewModel Job { get; set; }

        public UpcomingJobItemViewModel(RefreshJobViewModel job)
        {
            Job = job;
        }
    }
}
