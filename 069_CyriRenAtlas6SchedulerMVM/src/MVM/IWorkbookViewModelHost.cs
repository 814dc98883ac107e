/*
 * What a workbook view model uses from its container: the workbook list and selection, delete
 * operations, a scroll target, status text, and a running-job flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    public interface IWorkbookViewModelHost
    {
        IWorkbookOperations DeleteWorkbooks { get; }
        List<WorkbookViewModel> GetWorkbooks();
        ObservableCollection<WorkbookViewModel> SelectedWorkbooks { get; }
        WorkbookViewModel ScrollToWorkbook { get; set; }
        string InnerStatusText { get; set; }
        bool IsJobRunning { get; set; }
    }
}
