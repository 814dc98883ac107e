/*
 * A total column that outputs the given value column, with ColumnDataIndex left at 0.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public class MatrixTotalColumnDefinition : ColumnDefinition
    {
        public MatrixTotalColumnDefinition(ReportColumn valueColumn)
        {
            OutputColumn = valueColumn;
        }
    }
}
