/*
 * Kinds of report row. TableColumnHeader and GroupTotal follow ReportTitle, so the earlier values
 * are unchanged.
 */
namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public enum RowType
    {
        Data, ReportColumnHeader, GrandTotal, Blank, DataHeader, ReportTitle,
        // Used by CyriRen.Atlas6.CommonClient (051).
        TableColumnHeader, GroupTotal
    }
}
