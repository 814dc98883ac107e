/*
 * Pivot layouts, numbered from zero: matrix, pivot or columnar.
 */
namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    public enum PivotType
    {
        Matrix, Pivot,
        Columnar
    }
}
