using System.Xml.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    public enum ReportLayout
    {
        /// <summary>
        /// The layout used when a report is written out.
        /// </summary>
        Tabular, Compact, Sparklines,
        // Used by CyriRen.Atlas6.Controls.MVM (055) wizards.
        Portrait,
        // Used by CyriRen.Atlas6.Controls.MVM (055) drill-down.
        Custom,
        // Used by CyriRen.Atlas6.Controls.MVM (055) style inspectors: matrix and report layouts.
        MatrixTable, MatrixCrosstab, MatrixSparkTable, Table, PivotTable,
        // Used by CyriRen.Atlas6.Controls (054) pivot grid: the outline layout.
        Outline,
        // Used by CyriRen.Atlas6.AddIn.Base (039) report output columns.
        LinearWithFilter
    }
}
