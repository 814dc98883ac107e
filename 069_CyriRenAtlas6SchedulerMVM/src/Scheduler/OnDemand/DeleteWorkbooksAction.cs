/*
 * Removes on-demand workbooks from the processor's completed and running collections.
 * OnDeleteWorkbooks is the UI entry point and shows any failure through the view service, while
 * the explicit interface method calls Execute directly and lets exceptions propagate.
 * CanDeleteWorkbooks is the matching guard for a selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Scheduler.MVM.MVM;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.OnDemand
{
  public class DeleteWorkbooksAction : IWorkbookOperations
  {
    public DeleteWorkbooksAction(OnDemandProcessor onDemand)
    {
      OnDemand = onDemand;
    }


    private OnDemandProcessor OnDemand { get; }


    public void OnDeleteWorkbooks(IList<WorkbookViewModel> workbooks)
    {
      try
      {
        Execute(workbooks.ToArray());
      }
      catch (Exception ex)
      {
        OnDemand.ViewService.ShowError("Failed to remove recent workbooks", ex);
      }
    }
    public bool CanDeleteWorkbooks(IList<WorkbookViewModel> workbooks)
    {
      // False for an empty selection, for any workbook that GetWorkbooks does not return, or for
      // any workbook that is still running.
      return workbooks.Any() && workbooks.All(wb => OnDemand.GetWorkbooks().Contains(wb)) && 
        workbooks.All(wb => !wb.IsWorkbookRunning);
    }

    void IWorkbookOperations.DeleteWorkbooks(IList<WorkbookViewModel> workbooks)
    {
      Execute(workbooks);
    }
    public void Execute(IList<WorkbookViewModel> workbooks)
    {
      // The selection is copied to an array before removal, so a caller can pass one of these same
      // collections without modifying it during enumeration.
      foreach (WorkbookViewModel workbook in workbooks.ToArray())
      {
        OnDemand.CompletedWorkbooks.Remove(workbook);
        OnDemand.RunningWorkbooks.Remove(workbook);
      }
    }
  }
}
