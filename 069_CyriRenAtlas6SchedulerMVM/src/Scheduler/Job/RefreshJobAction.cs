using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job
{
    public class RefreshJobAction
    {
        public RefreshJobAction(RefreshJobViewModel job)
        {
            Job = job;
        }

        private RefreshJobViewModel Job { get; }

        /// <summary>
        /// The task is not awaited, so the command returns before processing ends.
        /// </summary>
        public RelayCommand AllCommand => new RelayCommand(() =>
            {
                ExecuteAllAsync();
            }, CanExecute);

        public RelayCommand SelectedCommand => new RelayCommand(ExecuteSelectedAsync, CanExecute);

        /// <summary>
        /// Async void is used because RelayCommand takes a plain Action.
        /// </summary>
        private async void ExecuteSelectedAsync()
        {
            await Job.Scheduler.OnProcessWorkbooksAsync(Job, Job.SelectedWorkbooks);
        }

        public Task ExecuteAllAsync()
        {
            return Job.Scheduler.OnProcessWorkbooksAsync(Job, Job.Workbooks);
        }

        public bool CanExecute()
        {
            // Runs only when the job is idle, has workbooks and a profile, and any scheduler
            // client reports Ready. A null Scheduler fails this check.
            return !Job.IsJobRunning && Job.Workbooks.Any() &&
                   (Job.Scheduler != null && Job.Scheduler.ClientStatus == ServiceStatus.Ready) && 
                   Job.Profile != null;
        }
    }
}
