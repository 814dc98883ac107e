/*
 * How totals are produced: by formula or by a list object.
 */
namespace CyriRen.Atlas6.Common.PCL.Report
{
    public enum TotalType
    {
        Formula, ListObject
    }
}
