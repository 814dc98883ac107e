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
        Columnar



    }

}
