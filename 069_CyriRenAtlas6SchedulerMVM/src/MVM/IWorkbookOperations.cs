/*
 * Deleting workbook view models: the delete action, a follow-up hook, and a permission check.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    public interface IWorkbookOperations
    {
        void DeleteWorkbooks(IList<WorkbookViewModel> workbooks);
        void OnDeleteWorkbooks(IList<WorkbookViewModel> workbooks);
        bool CanDeleteWorkbooks(IList<WorkbookViewModel> workbooks);
    }

    
}
