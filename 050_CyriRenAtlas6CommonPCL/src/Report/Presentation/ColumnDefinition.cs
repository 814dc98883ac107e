/*
 * Base for report output columns, pairing the column to output with its data index.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public abstract class ColumnDefinition
    {
        public ReportColumn OutputColumn { get; set; }
        public int ColumnDataIndex { get; set; }
    }
}
