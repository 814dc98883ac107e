using CyriRen.Atlas6.Scheduler.MVM.MVM;
using System.Linq;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler.Home
{
    /// <summary>
    /// Represents History item of type Workbook. E.g. user refreshed a single workbook from the Excel Add-in.
    /// </summary>
    public class WorkbookHistoryItemViewModel : HistoryItemBaseViewModel
    {
        /// <summary>
        /// A null workbook, or one with no last log, leaves LastUpdated null, so the friendly time
        /// is empty.
        /// </summary>
        public WorkbookHistoryItemViewModel(WorkbookViewModel workbook)
        {
            if(workbook != null)
            {
                Title = workbook.Title;
                // Update is not called here, so LastUpdatedFriendly stays empty until the owner or
                // the timer calls it.
                LastUpdated = workbook.LastLog?.EndTime;                
            }
        }
    }
}
