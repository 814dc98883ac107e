/*
 * Handles drops on a refresh job view. One command sends each drag, by its channel, either to
 * reordering the scheduler's job list or to moving and reordering workbooks. A workbook dragged in
 * from another job leaves its old host and joins this one, unless a workbook with the same file,
 * compared case-insensitively, is already here. Any other workbook drop reorders this job's
 * workbooks. An exception from either path is shown as an error message.
 */
using System;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job
{
    public class DragAction
    {
        public DragAction(RefreshJobViewModel job)
        {
            Job = job;
        }

        private RefreshJobViewModel Job { get; }

        /// <summary>
        /// Each read of this property builds a new RelayCommand. Channels other than the two keys
        /// are ignored.
        /// </summary>
        public RelayCommand<DragMoveParameter2> Command => new RelayCommand<DragMoveParameter2>(move =>
        {
            try
            {
                switch (move.DragChannel)
                {
                    case DragConstants.DRAG_JOB_KEY:
                        DragMoveJob(move);
                        break;
                    case DragConstants.DRAG_WORKBOOK_KEY:
                        DragMoveWorkbook(move);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Job.ViewService.ShowError("Failed to move workbooks", ex);
            }
        });

        private void DragMoveJob(DragMoveParameter2 move)
        {
            var from = move.From;
            var to = move.To;
            // A negative index marks no valid position, so such a drop leaves the job order as it
            // is.
            if (from >= 0 && to >= 0)
            {
                Job.Scheduler.ScheduledJobs.Move(from, to);
            }
            
        }

        private void DragMoveWorkbook(DragMoveParameter2 move)
        {
            var wb = move.DragSourceDataContext as WorkbookViewModel;
            // A drag within the same job, or from a source that is not a WorkbookViewModel, goes
            // to the reorder branch below.
            if (wb != null && !ReferenceEquals(wb.Host, Job))
            {
                if (Job.Workbooks.Any(other => string.Equals(other.OriginalFile, wb.OriginalFile, StringComparison.InvariantCultureIgnoreCase)))
                {
                    Job.ViewService.ShowInfoMessage($"Workbook '{Path.GetFileName(wb.OriginalFile)}' already exists in '{Job.Title}'.");
                    return;
                }

                // The deletion runs before Host is reassigned, so it acts on the old job's list
                // before the workbook is added here.
                wb.Host.DeleteWorkbooks.DeleteWorkbooks(new[] { wb });
                wb.Host = Job;
                Job.AddWorkbooks(new[] { wb });
            }
            else
            {
                var from = move.From;
                var to = move.To;
                if (from >= 0)
                {
                    // A target of -1 sends the item to the end. For example, with three workbooks,
                    // a drag from index 0 moves to index 2.
                    if (to == -1)
                    {
                        Job.InternalWorkbooks.Move(from, Job.InternalWorkbooks.Count - 1);
                    }
                    else
                    {
                        Job.InternalWorkbooks.Move(from, to);
                    }
                }
            }
        }
    }
}
