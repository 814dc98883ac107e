namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query

{
    public enum ReportType

    {

        /// <summary>
        /// ReportList gives one row per record; ReportSummary gives grouped totals.
        /// </summary>
        ReportList,

        ReportSummary,
        Table,
        Columnar,
        // Used by CyriRen.Atlas6.Controls.MVM (055) wizards.
        List_Totals,
        // Used by CyriRen.Atlas6.Controls.MVM (055) drill-down.
        DataCloud



    }

}
