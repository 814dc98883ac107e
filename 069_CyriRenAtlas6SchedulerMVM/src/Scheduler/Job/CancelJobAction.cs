/*
 * Exposes cancelling a running refresh job as a command whose availability and action both read
 * the wrapped job.
 */
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job
{
    public class CancelJobAction
    {
        public CancelJobAction(RefreshJobViewModel job)
        {
            Job = job;
        }

        private RefreshJobViewModel Job { get; set; }

        public RelayCommand Command
        {
            get
            {
                // Each read builds a new command, so its CanExecute reflects the job's state at
                // that moment.
                return new RelayCommand(Execute, CanExecute);
            }
        }

        private bool CanExecute()
        {
            return Job.IsJobRunning && !Job.IsCancellingRefresh();
        }

        public void Execute()
        {
            if (Job.CancellationTokenSource != null)
            {
                Job.CancellationTokenSource.Cancel();
            }
        }
    }
}
