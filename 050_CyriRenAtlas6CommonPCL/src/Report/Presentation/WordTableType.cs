/*
 * Kinds of table written to a document: data, subtotal or grand total.
 */
namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public enum WordTableType
    {
        DataTable, SubTotal, GrandTotal
    }
}
