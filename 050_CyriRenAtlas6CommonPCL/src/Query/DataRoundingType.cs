namespace CyriRen.Atlas6.Common.PCL.Query
{
    public enum DataRoundingType
    {
        /// <summary>
        /// The unit that dates are rounded to when grouping; LedgerPeriod uses fiscal periods, and
        /// None leaves dates unrounded.
        /// </summary>
        Day, Week, Month, Quarter, Year, LedgerPeriod, None, Period,
        // Used by CyriRen.Atlas6.CommonClient (051).
        NoRounding = None,
        // Used by CyriRen.Atlas6.ClientServiceLibrary (048): not rounded in the query, only when the value is evaluated.
        WhenEvaluating = None
    }
}
