/*
 * Removes workbooks from a refresh job, either through a command bound to the job's current
 * selection or through IWorkbookOperations. Both paths remove each workbook from the job's
 * internal list and then resync the job's workbook list; the command is enabled only while the job
 * is not running and something is selected.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Scheduler.MVM.MVM;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job
{
    public class DeleteWorkbooksAction : IWorkbookOperations
    {
        public DeleteWorkbooksAction(RefreshJobViewModel job)
        {
            Job = job;
        }

        private RefreshJobViewModel Job { get; }

        public RelayCommand SelectedCommand => new RelayCommand(() =>
        {
            OnDeleteWorkbooks(Job.SelectedWorkbooks);
        }, () =>
        {
            return CanDeleteWorkbooks(Job.SelectedWorkbooks);
        });

        public bool CanDeleteWorkbooks(IList<WorkbookViewModel> workbooks)
        {
            return !Job.IsJobRunning && workbooks.Count > 0;
        }

        public void OnDeleteWorkbooks(IList<WorkbookViewModel> workbooks)
        {
            try
            {
                // Any exception is shown in an error dialog instead of reaching the command's
                // caller.
                Execute(workbooks.ToArray());
            }
            catch (Exception exception)
            {
                Job.Scheduler.ViewService.ShowError("Failed to delete workbooks", exception);
            }
        }

        private void Execute(IList<WorkbookViewModel> workbooks)
        {
            // ToList iterates a snapshot, so removing from InternalWorkbooks cannot disturb the
            // loop, even if the caller passed that same list.
            foreach (WorkbookViewModel workbook in workbooks.ToList())
            {
                Job.InternalWorkbooks.Remove(workbook);
            }

            Job.SyncWorkbookList();
        }

        /// <summary>
        /// This interface path has no try/catch, so exceptions reach the caller rather than the
        /// error dialog.
        /// </summary>
        void IWorkbookOperations.DeleteWorkbooks(IList<WorkbookViewModel> workbooks)
        {
            Execute(workbooks);
        }
    }
}
