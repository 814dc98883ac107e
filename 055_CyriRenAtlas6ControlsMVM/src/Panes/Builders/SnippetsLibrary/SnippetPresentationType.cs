/*
 * Kinds of snippet presentation: balance, table, report and chart variants, lookup, cache, append,
 * update, replace, journal and batch tasks.
 */
namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.SnippetsLibrary
{
    public enum SnippetPresentationType
    {
        Balance,
        Table,
        ReportMatrix,
        ReportList,
        ReportPivotTable,
        ReportSummary,
        Lookup,
        ChartBar,
        ChartLine,
        ChartArea,
        ChartPie,
        ChartScatter,
        Cache,
        Append,
        Update,
        Replace,
        Journal,
        BatchTask,
    }
}
