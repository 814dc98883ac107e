
/*
 * Holds a report column together with its column index and a formula string.
 */
namespace CyriRen.Atlas6.AddIn.Excel.ReportWriter
{
    public class ManagedColumnIndex
    {
        public int ColumnIndex { get; set; }
        public string Formula { get; set; }
        public CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.ReportColumn Column { get; set; }
    }
}
