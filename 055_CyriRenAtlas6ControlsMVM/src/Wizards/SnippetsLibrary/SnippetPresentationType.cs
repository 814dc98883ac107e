using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    /// <summary>
    /// Kind of saved snippet; the comments below group the values by area.
    /// </summary>
    public enum SnippetPresentationType
    {
        // Analysers
        Balance,
        Table,

        // Reporting snippets
        ReportMatrix,
        ReportList,
        ReportPivotTable,
        ReportSummary,

        // Misc snippets
        Lookup,

        // Chart snippets
        ChartBar,
        ChartLine,
        ChartArea,
        ChartPie,
        ChartScatter,

        // Cache Builder
        Cache,

        // Data Migration snippets
        Append,
        Update,
        Replace,

        /// <summary>
        /// Journal and BatchTask have no group comment of their own.
        /// </summary>
        Journal,
        BatchTask
    }
}
