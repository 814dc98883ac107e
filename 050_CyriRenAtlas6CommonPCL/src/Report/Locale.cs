/*
 * Two locale keys, numbered 0 and 1 in declaration order.
 */
namespace CyriRen.Atlas6.Common.PCL.Report
{
    public enum Locale
    {
        xlListSeparator, sys9999
    }
}
