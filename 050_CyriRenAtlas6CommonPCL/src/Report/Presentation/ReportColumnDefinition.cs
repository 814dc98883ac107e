/*
 * An output column read from a known data index. It throws at construction when the column is
 * null.
 */
using System;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public class ReportColumnDefinition : ColumnDefinition
    {
        public ReportColumnDefinition(ReportColumn outputColumn, int columnDataIndex)
        {
            ColumnDataIndex = columnDataIndex;
            OutputColumn = outputColumn;

            if (OutputColumn == null)
                throw new NullReferenceException("Output column cannot be null!");
        }
    }
}
