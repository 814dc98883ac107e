/*
 * Where a report group sits: in rows, at the side, or on top.
 */
namespace CyriRen.Atlas6.Common.PCL.Report
{
    public enum GroupType
    {
        Row, Side, Top
    }
}
