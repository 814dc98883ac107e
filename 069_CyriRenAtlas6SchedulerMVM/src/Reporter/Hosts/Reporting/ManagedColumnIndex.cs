/*
 * Records, for one managed report column, its table column position and the formula kept for it.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.Hosts.Reporting
{
    public class ManagedColumnIndex
    {
        public int ColumnIndex { get; set; }
        public string Formula { get; set; }
        public ReportColumn Column { get; set; }
    }
}
